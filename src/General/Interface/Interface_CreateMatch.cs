/*
 * Collects the settings for a new room into MatchInfo and asks the matchmaking behaviour to create
 * the room. The room name comes from the input field, the match type and map from buttons spawned
 * by Init, and the maximum player count from a fixed set of count buttons. Init must run first,
 * because it spawns the type and map buttons and wires the count buttons. OnEnable and OnDisable
 * attach and detach the input-field and create-button listeners. On create, the choices are
 * checked in a fixed order and then sent as MstProperties.
 */
using System;
using System.Collections.Generic;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace General.Interface
{
    public class Interface_CreateMatch : Interface_Base
    {
        /// <summary>
        /// Applied to the input field as its character limit each time the panel is enabled.
        /// </summary>
        [SerializeField] private int _maxLengthRoomName = 20;
        [SerializeField] private InputField _inputFieldNameRoom;
        [SerializeField] private MatchViewInfo _prefabMatchType;
        [SerializeField] private Transform _parentMatchType;
        [SerializeField] private Transform _parentMatchMap;
        [SerializeField] private Button _buttonCreateMatch;
        [SerializeField] private Button[] _buttonsCountPlayer;

        /// <summary>
        /// Spawned views are tracked per group so that selecting a type resets outlines only among
        /// type buttons, and selecting a map only among map buttons.
        /// </summary>
        private List<MatchViewInfo> _matchSpawnedType = new List<MatchViewInfo>();
        private List<MatchViewInfo> _matchSpawnedMap = new List<MatchViewInfo>();

        private void Awake()
        {
            // Starts hidden; the panel appears only when something calls the base Enable.
            Disable();
        }

        // Генератор случайного имени комнаты
        private string GenerateRandomRoomName()
        {
            // Проверяем язык и возвращаем соответствующее имя
            return YG.YG2.lang == "ru" 
                ? $"Комната_{Random.Range(1000, 10000)}" 
                : $"Room_{Random.Range(1000, 10000)}";
        }

        /// <summary>
        /// Shared selection state: the input and click handlers fill it, and
        /// OnClickButtonCreateMatch reads and checks it.
        /// </summary>
        public Match MatchInfo = new Match();

        public void Init()
        {
            // Спавн
            SpawnButtons(_parentMatchType, InterfaceManager.Instance.MatchTypes.Types);
            // Map buttons reuse the same prefab as type buttons; SpawnButtons sorts them into a
            // list by comparing the parent transform.
            SpawnButtons(_parentMatchMap, InterfaceManager.Instance.MatchMaps.Types);

            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer buttonCountPlayer = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();
                // Count buttons offer even sizes starting at 6: index 0 gives (3+0)*2 = 6, index 1
                // gives 8, index 2 gives 10.
                buttonCountPlayer.SetCountPlayerMax((3+i)*2);
                buttonCountPlayer.OnClickEvent += OnClickButtonCountPlayer;
            }
        }

        void OnEnable()
        {
            _inputFieldNameRoom.onValueChanged.AddListener(OnInputFieldNameRoom);
            _buttonCreateMatch.onClick.AddListener(OnClickButtonCreateMatch);

            _inputFieldNameRoom.characterLimit = _maxLengthRoomName;
        }

        private void OnDisable()
        {
            _inputFieldNameRoom.onValueChanged.RemoveAllListeners();
            _buttonCreateMatch.onClick.RemoveAllListeners();

            for (int i = 0; i < _matchSpawnedType.Count; i++)
            {
                if (_matchSpawnedType[i] == null)
                {
                    continue;
                }

                _matchSpawnedType[i].OnClickEvent -= OnClickButton;
            }

            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer buttonCountPlayer = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();
                buttonCountPlayer.OnClickEvent -= OnClickButtonCountPlayer;
            }
        }

        private void OnClickButtonCreateMatch()
        {
            // An empty name is filled with a generated one such as "Room_4821", using a number
            // from 1000 to 9999 because the int Random.Range excludes its upper bound. This
            // happens before validation, so the generated name is kept even if a later check
            // fails.
            if (string.IsNullOrEmpty(MatchInfo.Name))
            {
                // Генерируем случайное имя вместо ошибки
                MatchInfo.Name = GenerateRandomRoomName();
                Debug.LogWarning("Auto create room name");
            }

            // The checks run in order and the first failure shows its popup and returns, so a
            // missing map is reported only once a type has been chosen.
            if (MatchInfo.Type == null || MatchInfo.Type.Type == MatchType.None)
            {
                Debug.LogError("Тип матча не выбран");
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.MatchTypeNotSelected);
                return;
            }

            if (MatchInfo.Map == null || MatchInfo.Map.Type == MatchMapType.None)
            {
                Debug.LogError("Карта не выбрана");
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.MapNotSelected);
                return;
            }

            // MaxPlayers stays at its default until a count button is clicked, so with no click
            // this check fails.
            if (MatchInfo.MaxPlayers <= 0)
            {
                Debug.LogError("Количество игроков должно быть больше 0");
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.PlayersCountNotSelected);
                return;
            }

            // A fresh GUID on every attempt, so two creations never share a hash even with
            // identical settings.
            MatchInfo.Hash = Guid.NewGuid().ToString();

            Debug.Log("Start create match");

            MstProperties properties = new MstProperties();

            properties.Add(Mst.Args.Names.RoomMaxConnections,
                            MatchInfo.MaxPlayers);

            properties.Add(Mst.Args.Names.RoomName,
                            MatchInfo.Name);

            // The password property is added only when non-empty, so rooms without one carry no
            // password key.
            if (!string.IsNullOrEmpty(MatchInfo.Password))
                properties.Add(Mst.Args.Names.RoomPassword, 
                                MatchInfo.Password);

            // Map and match type are sent as their enum member names, not as numbers.
            properties.Add(Mst.Args.Names.MapName,
                           MatchInfo.Map.Type.ToString());

            properties.Add(Mst.Args.Names.MatchType,
                           MatchInfo.Type.Type.ToString());

            string version = InterfaceManager.Instance.Version;

            // Strips one leading "v" or "V", so "v1.4.2" is sent as "1.4.2" and "1.4.2" is sent
            // unchanged.
            if (version.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                version = version.Substring(1);
            }

            properties.Add(Mst.Args.Names.Version,
                           version);

            properties.Add(Mst.Args.Names.Hash,
                           MatchInfo.Hash);

            // The loading screen is shown before the request; the callback passed here shows
            // RoomStartFailed and hides the loading screen again.
            InterfaceManager.Instance.Load.Enable();
            MatchmakingBehaviour.Instance.CreateNewRoom("", properties, () =>
            {
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.RoomStartFailed);
                InterfaceManager.Instance.Load.Disable();
            });
        }

        private void OnInputFieldNameRoom(string name)
        {
            MatchInfo.Name = name;
        }

        private void OnClickButtonCountPlayer(ButtonCountPlayer buttonCountPlayer)
        {
            // The stored count is the value given to the button in Init (6, 8, 10, …), not its
            // index.
            MatchInfo.MaxPlayers = buttonCountPlayer.CountPlayerMax;

            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer button = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();

                // Exactly one count button keeps its outline: the clicked one.
                if (button == buttonCountPlayer)
                {
                    button.ImageOutline.enabled = true;
                }
                else
                {
                    button.ImageOutline.enabled = false;
                }
            }
        }

        /// <summary>
        /// T only needs to be a MatchInfo; the parent decides which tracking list a view joins, and
        /// any parent other than _parentMatchType counts as the map group.
        /// </summary>
        private void SpawnButtons<T>(Transform parent, List<T> matchInfos) where T : MatchInfo
        {
            for (int i = 0; i < matchInfos.Count; i++)
            {
                T info = matchInfos[i];

                MatchViewInfo infoType = Instantiate(_prefabMatchType, parent);
                
                if (parent == _parentMatchType)
                {
                    _matchSpawnedType.Add(infoType);
                }
                else
                {
                    _matchSpawnedMap.Add(infoType);
                }

                infoType.Init(info);
                infoType.OnClickEvent += OnClickButton;
            }
        }

        /// <summary>
        /// The type test decides which group is updated; a MatchInfo that is neither a
        /// MatchTypeInfo nor a MatchMapInfo changes nothing. Outlines of every button in the
        /// matching group are cleared. The method always returns true.
        /// </summary>
        private bool OnClickButton(MatchInfo matchInfo)
        {
            if (matchInfo is MatchTypeInfo matchTypeInfo)
            {
                MatchInfo.Type = matchTypeInfo;
                
                for (int i = 0; i < _matchSpawnedType.Count; i++)
                {
                    _matchSpawnedType[i].ImageOutline.enabled = false;
                }
            }
            
            if (matchInfo is MatchMapInfo matchMapInfo)
            {
                MatchInfo.Map = matchMapInfo;

                for (int i = 0; i < _matchSpawnedMap.Count; i++)
                {
                    _matchSpawnedMap[i].ImageOutline.enabled = false;
                }
            }

            return true;
        }
    }
}
