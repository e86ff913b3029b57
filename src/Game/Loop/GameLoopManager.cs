/*
 * Decides which map and match mode are live and keeps that choice in step between server and
 * clients. On the server, one second after start, the map and match type are read from launch
 * properties into two synced values, and every later change comes through ChangeMap. Each change
 * of either value runs EnableMap, which switches the scene objects of the serialized map list and,
 * on clients, opens the blocking wall for the local team. The vote flow uses ShowVoteMap and
 * HideVoteMap to end the current mode, switch map, notify listeners and restart the preparation
 * timer. Spawn points, doors and timers all resolve the current pair through GetCurrentMapInfo and
 * do nothing, or log, when the pair has no entry.
 */
using System;
using System.Linq;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Loop
{
    public class GameLoopManager : NetworkBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static GameLoopManager Instance;

        [SerializeField] private MapList[] _mapList;

        private CustomPropertyReader _customPropertyReader;

        public event Action OnMapTypeChangedEvent;

        /// <summary>
        /// Written only through GetPropertyFromCommand and ChangeMap; the OnChange handlers receive
        /// the previous value, the new value and whether they run as server.
        /// </summary>
        public readonly SyncVar<MatchMapType> _mapType = new SyncVar<MatchMapType>(MatchMapType.None);
        public readonly SyncVar<MatchType> _matchType = new SyncVar<MatchType>(MatchType.None);

        public override void Awake()
        {
            base.Awake();
            Instance = this;

            // Handlers are attached in Awake, before network start, and detached in OnDestroy.
            _mapType.OnChange += OnMapTypeChanged;
            _matchType.OnChange += OnMatchTypeChanged;
        }

        private void OnDestroy()
        {
            _mapType.OnChange -= OnMapTypeChanged;
            _matchType.OnChange -= OnMatchTypeChanged;
        }

        public override void OnStartServer()
        {
            _customPropertyReader =
                new CustomPropertyReader(FindObjectOfType<RoomServerManager>());

            // Until this callback runs, both synced values stay None and GetCurrentMapInfo returns
            // null.
            MstTimer.WaitForSeconds(1f, () =>
            {
                GetPropertyFromCommand();

                var mapInfo = GetCurrentMapInfo();

                if (mapInfo != null)
                {
                    // Starts the preparation countdown of the mode that the launch properties
                    // selected.
                    GameLoop_Timer.Instance.OnMapSwitch(mapInfo.Location.ModesManager.TimePrepare);
                }
                else
                {
                    Debug.LogError("Map not found");
                }
            });
        }

        public override void OnStartClient()
        {
            // Applies a pair that was already set when this client started; while the map is still
            // None, nothing is shown until a change callback arrives.
            if (_mapType.Value != MatchMapType.None)
            {
                EnableMap(_mapType.Value, _matchType.Value);
            }
        }

        [Server]
        public void ShowVoteMap()
        {
            MatchViewVoteManager.Instance.Show();
            // ExcludeServer on the RPC means only remote clients open the rank panel.
            Observer_ShowPlayerRank(true);
        }

        [Server]
        public void HideVoteMap(MatchMapType winnerMap)
        {
            // With no entry for the current map and mode, modesManager is null and only logged.
            var mapInfo = GetCurrentMapInfo();
            var modesManager = mapInfo?.Location.ModesManager;

            if (modesManager != null)
                modesManager.EndGame();
            else
                Debug.LogError("ModesManager is null");

            // Only the map changes here; the match type is written back unchanged, so the new map
            // comes up with the current mode.
            ChangeMap(winnerMap, _matchType.Value);

            MatchViewVoteManager.Instance.Hide();
            Observer_OnVoteEnd();

            // Runs after ChangeMap so that listeners read the new map type.
            OnMapChanged();

            // If the winning map has no entry for the current match type, mapInfoAfter is null and
            // no preparation timer is started.
            var mapInfoAfter = GetCurrentMapInfo();
            var modesManagerAfter = mapInfoAfter?.Location.ModesManager;

            // Uses the preparation time of the newly selected map, not the one just ended.
            if (modesManagerAfter != null)
                GameLoop_Timer.Instance.OnMapSwitch(modesManagerAfter.TimePrepare);
            else
                Debug.LogError("ModesManager is null");
        }

        [ObserversRpc(ExcludeServer = true)]
        public void Observer_OnVoteEnd()
        {
            ShowPlayerRank(false);

            var instance = InterfaceManager.Instance;
            if (instance != null)
            {
                // A player who has no team yet is sent to team selection once voting closes.
                var team = instance.Character.Info.TeamType;
                if (team == TeamType.None)
                {
                    instance.ChoseTeam.Enable();
                    return;
                }
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_ShowPlayerRank(bool enable)
        {
            ShowPlayerRank(enable);
        }

        [Client]
        private void ShowPlayerRank(bool enable)
        {
            // InterfaceManager.Instance is used without a null check, so it must exist on every
            // client that receives this.
            if (enable)
            {
                InterfaceManager.Instance.PlayerRank.OpenPanelInGame();
            }
            else
            {
                InterfaceManager.Instance.PlayerRank.ClosePanelInGame();
            }
        }

        [Server]
        public void OnRoundEnd()
        {
            var mapInfo = GetCurrentMapInfo();
            var modesManager = mapInfo?.Location.ModesManager;

            if (modesManager != null)
            {
                // The round is ended before the preparation timer restarts on the same map.
                GameLoop_Timer.Instance.EndRound();

                GameLoop_Timer.Instance.OnMapSwitch(modesManager.TimePrepare);
            }
            else
                Debug.LogError("ModesManager is null");
        }

        [Server]
        public void OnMapChanged()
        {
            // The server raises the event locally, and the RPC excludes the server, so no listener
            // on the server fires twice.
            GameDataManager.Instance.OnMapTypeChanged();
            OnMapTypeChangedEvent?.Invoke();
            Observer_OnMapTypeChanged();
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnMapTypeChanged()
        {
            OnMapTypeChangedEvent?.Invoke();
        }

        private void GetPropertyFromCommand()
        {
            // GetEnum yields text that is parsed below; an absent argument falls back to "None",
            // which parses to None.
            var mapString = _customPropertyReader.GetEnum<MatchMapType>(Mst.Args.Names.MapName,
                MatchMapType.None.ToString());
            var matchString = _customPropertyReader
                .GetEnum<MatchType>(Mst.Args.Names.MatchType, MatchType.None.ToString());

            // Text that is not a known member also leaves the value at None rather than throwing.
            if (Enum.TryParse(mapString, out MatchMapType mapType))
            {
                _mapType.Value = mapType;
            }
            else
            {
                _mapType.Value = MatchMapType.None;
            }

            if (Enum.TryParse(matchString, out MatchType matchType))
            {
                _matchType.Value = matchType;
            }
            else
            {
                _matchType.Value = MatchType.None;
            }
        }

        private void OnMapTypeChanged(MatchMapType prevValue, MatchMapType newValue, bool asServer)
        {
            Debug.Log($"Map type changed from {prevValue} to {newValue} (asServer: {asServer})");

            // A change to None is only logged, so the map objects shown so far stay active.
            if (newValue != MatchMapType.None)
                EnableMap(newValue, _matchType.Value);
        }

        private void OnMatchTypeChanged(MatchType prevValue, MatchType newValue, bool asServer)
        {
            Debug.Log($"Match type changed from {prevValue} to {newValue} (asServer: {asServer})");

            // Re-enables with the current map so that the mode objects follow the new match type.
            if (newValue != MatchType.None)
                EnableMap(_mapType.Value, newValue);
        }

        /// <summary>
        /// Example: maps A with modes X and Y, and B with X, asked for (A, Y): A's root is on, X
        /// off and Y on; B's root is off and every B mode is off. Entries with no root are skipped,
        /// so their mode objects are left as they are.
        /// </summary>
        private void EnableMap(MatchMapType mapType, MatchType matchType)
        {
            foreach (var map in _mapList)
            {
                if (map.RootObject != null)
                {
                    var isActive = map.Type == mapType;
                    map.RootObject.SetActive(isActive);

                    for (int i = 0; i < map.Modes.Length; i++)
                    {
                        var mode = map.Modes[i];
                        {
                            if (isActive)
                            {
                                var isModeActive = mode.MatchTypeInfo == matchType;
                                mode.Map.SetActive(isModeActive);
                            }
                            else
                            {
                                mode.Map.SetActive(false);
                            }
                        }
                    }

                    // The blocking wall is handled only on clients, and only for the map that was
                    // just activated.
                    if (IsClientInitialized)
                    {
                        if (isActive)
                        {
                            if (InterfaceManager.Instance != null)
                            {
                                // GetCurrentMapInfo reads the SyncVars, not the arguments, so
                                // during a half-applied change it can return null; the wall then
                                // opens on the change that completes the pair.
                                var mapInfo = GetCurrentMapInfo();
                                mapInfo?.Location
                                    .OpenBlockingWall(InterfaceManager.Instance.Character.Info.TeamType);
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarning($"Map GameObject is null for map type: {map.Type}");
                }
            }
        }

        public void ChangeMap(MatchMapType mapType, MatchType matchType)
        {
            _mapType.Value = mapType;
            _matchType.Value = matchType;
        }

        public MapList GetCurrentMap()
        {
            // The map type must match and also carry a mode for the current match type; if several
            // entries qualify, the first in the list wins.
            return _mapList.FirstOrDefault(m => m.Type == _mapType.Value &&
                                                m.Modes.Any(mode => mode.MatchTypeInfo == _matchType.Value));
        }

        public MapInfo GetCurrentMapInfo()
        {
            var mapList = GetCurrentMap();
            // With duplicate match types in one map, the first mode entry is returned.
            return mapList == null ? null : mapList.Modes.FirstOrDefault(mode => mode.MatchTypeInfo == _matchType.Value);
        }

        /// <summary>
        /// Falls back to Vector3.zero, with an error logged, when the pair or the team's spawn
        /// point is missing.
        /// </summary>
        public Vector3 GetSpawnPoint(TeamType teamType)
        {
            var currentMap = GetCurrentMapInfo();
            if (currentMap != null && currentMap.Location != null)
            {
                var spawnPoint = currentMap.Location.GetSpawnPoint(teamType);
                if (spawnPoint != null)
                {
                    return spawnPoint.position;
                }
                else
                {
                    Debug.LogError("Spawn point not found for map: " + currentMap.MatchTypeInfo + " " + teamType);
                }
            }
            else
            {
                Debug.LogError("Spawn point not found for map: " + _mapType.Value + " " + _matchType.Value);
            }

            return Vector3.zero;
        }

        public MapList[] GetMapList()
        {
            // Returns the serialized array itself, so a change by a caller changes every later
            // lookup.
            return _mapList;
        }

        public MatchType GetMatchType()
        {
            return _matchType.Value;
        }

        public void OpenDoor()
        {
            // With no entry for the current pair, the door call is skipped without a log.
            var mapInfo = GetCurrentMapInfo();
            if (mapInfo != null)
            {
                mapInfo.Location.OpenDoor();
            }
        }

        public void CloseDoor()
        {
            var mapInfo = GetCurrentMapInfo();
            if (mapInfo != null)
            {
                mapInfo.Location.CloseDoor();
            }
        }

        [Serializable]
        public class MapList
        {
            [SerializeField] private MatchMapType _mapType;

            [SerializeField] private GameObject _rootObject;
            [SerializeField] private MapInfo[] _mapInfo;

            public GameObject RootObject => _rootObject;
            public MatchMapType Type => _mapType;
            public MapInfo[] Modes => _mapInfo;
        }

        [Serializable]
        public class MapInfo
        {
            [SerializeField] private MatchType _matchTypeInfo;

            [SerializeField] private GameObject _map;
            [SerializeField] private LocationCollector _locationSpawnPoints;

            public MatchType MatchTypeInfo => _matchTypeInfo;
            public GameObject Map => _map;
            public LocationCollector Location => _locationSpawnPoints;
        }
    }
}
