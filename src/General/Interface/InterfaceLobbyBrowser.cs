/*
 * Lobby screen that lists matchmaker games as room buttons and offers either creating a room or
 * joining one. While enabled through Enable, it polls the matchmaker every half second and
 * reconciles its room buttons with the result, sorted by player count. While fewer than
 * _maxCountRoom rooms are listed, the create button opens the match creation screen. Otherwise it
 * joins the first open room on the same version and shows the loading screen. A client scene load
 * destroys all room buttons.
 */
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class InterfaceLobbyBrowser : Interface_Base
    {
        [SerializeField] private GameObject _prefabButtonRoom; // Префаб кнопки для комнаты
        [SerializeField] private Transform _parentSetNewRoom;  // Родительский объект для новой комнаты
        [SerializeField] private Text _textVersion;            // Текст версии
        [SerializeField] private Button _buttonCreateRoom;     // Кнопка создания комнаты
        [SerializeField] private Text _textCreateRoom;     // Текст кнопки создания комнаты
        [SerializeField] private int _maxCountRoom = 5;        // Максимальное количество комнат
        public bool IsSwitchRegion; // Переключение региона

        private List<RoomCollector> _listRoom = new List<RoomCollector>(); // Список комнат

        public event Action OnNeedStartLoadEvent;

        // Включение и подключение к событиям
        private void OnEnable()
        {
            // Подключение к событию загрузки сцены клиента
            InterfaceManager.Instance.OnClientSceneLoadedEvent += OnClientSceneLoaded;

            // Установка версии игры
            _textVersion.text = InterfaceManager.Instance.Version ?? "";

            // Подписка на нажатие на кнопку создания комнаты
            _buttonCreateRoom.onClick.AddListener(OnClickCreateRoom);
        }

        // Отключение и отписка от событий
        private void OnDisable()
        {
            // Отключение от события загрузки сцены клиента
            if (InterfaceManager.Instance != null)
            {
                // Skips unsubscribing when Instance is null rather than dereferencing it.
                InterfaceManager.Instance.OnClientSceneLoadedEvent -= OnClientSceneLoaded;
            }

            // Отключение от события нажатия на кнопку создания комнаты
            _buttonCreateRoom.onClick.RemoveListener(OnClickCreateRoom);
        }

        private void OnClickCreateRoom()
        {
            // Если не достигнуто максимальное количество комнат
            if (_listRoom.Count < _maxCountRoom)
            {
                // Below the limit (5 by default) the player creates a room; at or above it the
                // button acts as find-game, matching the label set in Update.
                InterfaceManager.Instance.CreateMatch.Enable();
            }
            else
            {
                FindAndConnectToAvailableRoom();
            }
        }

        private void FindAndConnectToAvailableRoom()
        {
            // Searches _listRoom in its own order, where new rooms are appended, not in the
            // on-screen sorted order. A room qualifies when it has info, a free seat (for example
            // 3 of 4 players) and a version property equal to Application.version.
            RoomCollector availableRoom = _listRoom.FirstOrDefault(room =>
                room != null &&
                room.GameInfo != null &&
                room.GameInfo.OnlinePlayers < room.GameInfo.MaxPlayers &&
                Application.version == room.GameInfo.Properties.AsString(Mst.Args.Names.Version)
            );

            if (availableRoom != null)
            {
                Debug.Log($"Автоматическое подключение к комнате: {availableRoom.GameInfo.Name}");
                MatchmakingBehaviour.Instance.StartMatch(availableRoom.GameInfo);

                InterfaceManager.Instance.Load.Enable();
            }
            else
            {
                Debug.Log("Нет доступных комнат для подключения");
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.ThereAreNoFreeRooms);
            }
        }

        private void Update()
        {
            // Recomputed every frame so the label follows the room count as polling adds or
            // removes rooms; the text is Russian when YG2.lang is "ru" and English otherwise.
            bool isCreateRoom = _listRoom.Count < _maxCountRoom;

            if (isCreateRoom)
            {
                _buttonCreateRoom.interactable = true;
                _textCreateRoom.text = YG2.lang == "ru" ? "Создать комнату" : "Create Room";
            }
            else
            {
                _buttonCreateRoom.interactable = true;
                _textCreateRoom.text = YG2.lang == "ru" ? "Найти Игру" : "Find Game";
            }
        }

        // Обработчик события загрузки сцены клиента
        private void OnClientSceneLoaded()
        {
            // Уничтожение всех кнопок для комнат
            foreach (var room in _listRoom)
            {
                if (room != null)
                {
                    // Room buttons are destroyed and the list emptied, so the next poll rebuilds
                    // them from scratch.
                    Destroy(room.gameObject);
                }
            }
            _listRoom.Clear();
        }

        private void Awake()
        {
            // Starting disabled keeps the screen hidden and polling off until Enable is called.
            Disable();
        }

        public override void Enable()
        {
            base.Enable();

            // Запуск регулярного поиска игр
            CancelInvoke(nameof(FindGames));
            // Cancelling first keeps repeated Enable calls from stacking polling schedules; the
            // first search runs immediately, then every 0.5 seconds.
            InvokeRepeating(nameof(FindGames), 0.0f, 0.5f);
        }

        public override void Disable()
        {
            base.Disable();

            // Остановка регулярного поиска игр
            CancelInvoke(nameof(FindGames));
        }

        public void FindGames()
        {
            // Results are applied in the callback, when the matchmaker answers.
            Mst.Client.Matchmaker.FindGames(games =>
            {
                UpdateGamesList(games);
            });
        }

        private void UpdateGamesList(IEnumerable<GameInfoPacket> games)
        {
            List<GameInfoPacket> sortedGames = new List<GameInfoPacket>(games);
            // Sorts by online players, highest first; games with 1, 4 and 2 players end up ordered
            // 4, 2, 1.
            sortedGames.Sort((a, b) => b.OnlinePlayers.CompareTo(a.OnlinePlayers));

            // Indexes current buttons by game Id so each game can be matched to its button; a
            // duplicate Id keeps the later button.
            Dictionary<int, RoomCollector> existingRooms = new Dictionary<int, RoomCollector>();
            foreach (var room in _listRoom)
            {
                if (room != null && room.GameInfo != null)
                {
                    existingRooms[room.GameInfo.Id] = room;
                }
            }

            // Удаление комнат, которых больше нет в списке
            List<RoomCollector> roomsToDelete = new List<RoomCollector>();
            // Any button whose game Id no longer appears in the result is destroyed; buttons
            // without game info are neither indexed nor removed here.
            foreach (var room in _listRoom)
            {
                if (room != null && room.GameInfo != null)
                {
                    bool exists = false;
                    foreach (var game in sortedGames)
                    {
                        if (game.Id == room.GameInfo.Id)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        roomsToDelete.Add(room);
                    }
                }
            }

            foreach (var room in roomsToDelete)
            {
                if (room != null)
                {
                    _listRoom.Remove(room);
                    Destroy(room.gameObject);
                }
            }

            // Обновление/создание комнат в отсортированном порядке
            for (int i = 0; i < sortedGames.Count; i++)
            {
                var game = sortedGames[i];

                // Known games refresh their button in place and new games get a new button. In
                // both cases sibling index i places the button at the game's sorted position, so
                // the 4-player game goes to the top.
                if (existingRooms.TryGetValue(game.Id, out RoomCollector existingRoom))
                {
                    existingRoom.UpdateGameInfo(game);
                    existingRoom.transform.SetSiblingIndex(i);
                }
                else
                {
                    GameObject roomGO = Instantiate(_prefabButtonRoom, _parentSetNewRoom);

                    if (roomGO.TryGetComponent<RoomCollector>(out RoomCollector room))
                    {
                        room.Init(game);
                    }

                    _listRoom.Add(room);
                    roomGO.transform.SetSiblingIndex(i);
                }
            }
        }

        public void OnStartConnectToLobby()
        {
            HighlightSelectedRegion();
            OnNeedStartLoadEvent?.Invoke();
        }

        public void OnClickRegion(string region)
        {
            IsSwitchRegion = true;
            HighlightSelectedRegion();
        }

        private void HighlightSelectedRegion()
        {
        }
    }
}
