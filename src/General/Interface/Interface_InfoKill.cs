/*
 * Shows a character's name and health on a team-coloured background, and on each left click while
 * CanSwitch is on, moves to the next view. SetCanSwitch(true) collects the scene characters whose
 * Enemy team matches the local character's team. It then shows the first of them, or moves the
 * orbital camera to the first camera point of the current map when none exist. GoNextPoint walks
 * the teammates in a loop, then the camera points, then back to the teammates, tracked by
 * _isViewingPlayers and two indexes. Enable hides the main game interface and disables the cursor
 * handler; Disable restores the main interface and turns switching off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Enemy;
using Game.Loop;
using KinematicCharacterControllerNetworked;
using UnityEngine;
using UnityEngine.UI;
using KinematicCharacterSystemNetworked = KinematicCharacterControllerNetworked.KinematicCharacterSystemNetworked;

namespace General.Interface
{
    public class Interface_InfoKill : Interface_Base
    {
        [SerializeField] private Image _imageBackground;
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textHealth;

        /// <summary>
        /// Set only through SetCanSwitch, which also rebuilds the teammate list.
        /// </summary>
        public bool CanSwitch { get; private set; }

        private List<KinematicCharacterSystemNetworked> _players = new List<KinematicCharacterSystemNetworked>();
        private int _currentPlayerIndex = 0;
        private int _currentPointIndex = 0; // Добавляем индекс для переключения между точками камеры
        /// <summary>
        /// True while clicks cycle through teammates, false while they cycle through camera points.
        /// </summary>
        private bool _isViewingPlayers = true; // Флаг для отслеживания, какие игроки сейчас просматриваются

        private void Awake()
        {
        }

        private void Update()
        {
            // One view step per left-button press, checked each frame.
            if (CanSwitch && Input.GetMouseButtonDown(0))
            {
                GoNextPoint();
            }
        }

        public override void Enable()
        {
            base.Enable();

            // Null-conditional calls let this run when the manager or main interface is absent.
            InterfaceManager.Instance?.MainGame?.Disable();

            CursorHandler.Disable();
        }

        public override void Disable()
        {
            base.Disable();

            InterfaceManager.Instance?.MainGame?.Enable();

            SetCanSwitch(false);
        }

        public void Set(string name, int health)
        {
            GeneralFunc.Constants c = GeneralFunc.Instance.Const;
            // The colour comes from the local character's team, not from the character passed in.
            _imageBackground.color = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue
                ? c.ColorBlueTeam
                : c.ColorRedTeam;
            _textName.text = name;
            _textHealth.text = health.ToString();
        }

        public void SetCanSwitch(bool value)
        {
            CanSwitch = value;

            if (value)
            {
                // Находим всех игроков, которые относятся к той же команде, что и текущий игрок
                _players.Clear();

                // Получаем все активные экземпляры KinematicCharacterSystemNetworked на сцене
                var allPlayers = FindObjectsOfType<KinematicCharacterSystemNetworked>().ToList();
                foreach (var kinematicCharacter in allPlayers)
                {
                    Enemy enemy = kinematicCharacter.GetComponentInChildren<Enemy>();
                    // Проверяем, есть ли у персонажа компонент Enemy и совпадает ли его команда
                    if (enemy != null && enemy.GetTeam() ==
                        InterfaceManager.Instance?.Character?.Info?.TeamType)
                    {
                        _players.Add(kinematicCharacter);
                    }
                }

                List<Transform> cameraPoints = LoadCameraPoints();

                _currentPlayerIndex = 0;
                _currentPointIndex = 0;
                // With no teammates, clicks start in camera-point mode.
                _isViewingPlayers = _players.Count > 0;

                if (_players.Count > 0)
                {
                    UpdatePlayerInfo(_players[0]);
                }
                else if (cameraPoints.Count > 0)
                {
                    SwitchToCameraPoint(0);
                }
            }
            else
            {
                _players.Clear();
                _isViewingPlayers = true;
            }
        }

        private void GoNextPoint()
        {
            List<Transform> cameraPoints = LoadCameraPoints();

            if (_isViewingPlayers)
            {
                // Если текущий режим — просмотр игроков
                if (_players.Count > 0)
                {
                    // Переключаемся на следующего игрока по кругу
                    _currentPlayerIndex = (_currentPlayerIndex + 1) % _players.Count;
                    if (_currentPlayerIndex == 0 && cameraPoints.Count > 0)
                    {
                        // Круг игроков пройден, переходим к точкам камеры
                        SwitchToCameraPoints();
                    }
                    else
                    {
                        var player = _players[_currentPlayerIndex];
                        // A character destroyed since the list was built compares equal to null
                        // under Unity's overload, so this click does nothing.
                        if (player == null)
                            return;
                        UpdatePlayerInfo(player);
                    }
                }
                else
                {
                    // Если игроков нет, сразу переходим к камерам
                    SwitchToCameraPoints();
                }
            }
            else
            {
                // Если текущий режим — просмотр камер
                if (cameraPoints.Count > 0)
                {
                    // Переключаемся на следующую точку камеры по кругу
                    _currentPointIndex = (_currentPointIndex + 1) % cameraPoints.Count;
                    if (_currentPointIndex == 0 && _players.Count > 0)
                    {
                        SwitchToPlayers(); // Пройдены все камеры, переходим к игрокам
                        return;
                    }

                    SwitchToCameraPoint(_currentPointIndex);
                }
            }
        }

        private void UpdatePlayerInfo(KinematicCharacterSystemNetworked player)
        {
            if(player == null)return;
            // Обновляем информацию о выбранном игроке
            string playerName = player.GetComponentInChildren<NicknameView>().Nickname.Value;
            int playerHealth = player.GetComponentInChildren<Enemy>().GetCurrentHealth();
            Set(playerName, playerHealth);
        }

        private List<Transform> LoadCameraPoints()
        {
            // Points are re-read from the current map on each call, so a map change is seen on the
            // next click.
            GameLoopManager.MapInfo mapInfo = GameLoopManager.Instance.GetCurrentMapInfo();

            if (mapInfo != null && mapInfo.Location != null)
            {
                
                Transform[] points = mapInfo.Location.CameraPoints;
                return points.ToList();
            }

            return new List<Transform>();
        }

        private void SwitchToCameraPoints()
        {
            // Проверяем, есть ли точки камеры
            List<Transform> cameraPoints = LoadCameraPoints();

            // With no points, the mode stays on teammates and nothing changes.
            if (cameraPoints.Count > 0)
            {
                _isViewingPlayers = false;
                _currentPointIndex = 0; // Начинаем с первой камеры
                SwitchToCameraPoint(0); // Переходим к первой камере
            }
        }

        private void SwitchToPlayers()
        {
            if (_players.Count > 0)
            {
                _isViewingPlayers = true;
                _currentPlayerIndex = 0; // Начинаем с первого игрока
                UpdatePlayerInfo(_players[0]); // Отображаем первого игрока
            }
        }

        private void SwitchToCameraPoint(int index)
        {
            List<Transform> cameraPoints = LoadCameraPoints();

            // Out-of-range indexes are ignored, since the point list is re-read and may have
            // shrunk.
            if (index >= 0 && index < cameraPoints.Count)
            {
                // Переключаемся на нужную точку камеры
                OrbitalCamera.Instance.SetOrbital(true, cameraPoints[index]);
            }
        }
    }
}
