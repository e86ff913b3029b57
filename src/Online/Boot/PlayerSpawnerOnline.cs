/*
 * Spawns a networked player character for each client, with the client asking and the server doing
 * the spawn. The client stores its own connection once its start scenes load, and later sends a
 * server RPC with its team and player data. The server despawns the connection's previous object
 * and weapons, then spawns a new prefab at once or after a delay. It then tells every observer,
 * and the owning client clears its respawn flag and hands the view back from the scene camera.
 * IsRespawnProcessing blocks a second request until that notice arrives, and map changes trigger a
 * new request.
 */
using Game.Enemy;
using General;
using UnityEngine;
using FishNet.Object;
using General.Interface;
using FishNet.Connection;
using FishNet.Managing.Scened;
using Game.Loop;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;

namespace Online.Boot
{
    public class PlayerSpawnerOnline : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one reachable here.
        /// </summary>
        public static PlayerSpawnerOnline Instance;

        /// <summary>
        /// When true, each spawned player object is added to its owner's default scene through the
        /// scene manager.
        /// </summary>
        [SerializeField] private bool _addToDefaultScene = true;

        [SerializeField] private NetworkObject _playerPrefab;
        [SerializeField] private OrbitalCamera _cameraPrefab;

        /// <summary>
        /// Created once from _cameraPrefab in InitializeOnce and used as a spectator view between
        /// lives; EnableCamera and DisableCamera toggle it.
        /// </summary>
        public OrbitalCamera CameraScene { get; private set; }

        private FishNet.Managing.NetworkManager _networkManager;

        /// <summary>
        /// The local client's own connection, set when its start scenes finish loading; spawn
        /// requests need it, and Observers_OnPlayerSpawned compares spawned owners to it to spot
        /// the local player.
        /// </summary>
        private NetworkConnection _pendingConnection;
        /// <summary>
        /// Once non-empty, later start-scene loads reuse this value instead of reading the room
        /// access options again.
        /// </summary>
        private string _currentRoomHash = "";

        /// <summary>
        /// True from the moment a spawn request is sent until the observers RPC for this client's
        /// own object arrives; any request made meanwhile is dropped.
        /// </summary>
        public bool IsRespawnProcessing { get; private set; }

        /// <summary>
        /// Raised on each observer for every spawned player, not only the local one.
        /// </summary>
        public event System.Action<NetworkObject> OnSpawned;

        /// <summary>
        /// base.Awake runs first so the network behaviour is set up before handlers are attached in
        /// InitializeOnce.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            Instance = this;

            InitializeOnce();
        }

        /// <summary>
        /// Detaches the handlers attached in InitializeOnce; removing a GameLoopManager handler
        /// that was never added is a no-op for C# events.
        /// </summary>
        private void OnDestroy()
        {
            if (_networkManager != null)
            {
                _networkManager.SceneManager.OnClientLoadedStartScenes -= SceneManager_OnClientLoadedStartScenes;
                _networkManager.ServerManager.OnRemoteConnectionState -= ServerManager_OnRemoteConnectionState;
            }

            GameLoopManager.Instance.OnMapTypeChangedEvent -= OnMapTypeChangedEvent;
            _pendingConnection = null;
            IsRespawnProcessing = false;
        }

        public override void OnStopNetwork()
        {
            if (base.IsClientInitialized)
            {
            }
        }

        /// <summary>
        /// Turns on the scene camera and its audio listener and, when a current map exists, moves
        /// it to that map's first camera point, so CameraPoints must hold at least one entry.
        /// </summary>
        public void EnableCamera()
        {
            if (CameraScene == null)
            {
                return;
            }

            CameraScene.GetComponent<Camera>().enabled = true;
            GameLoopManager.MapInfo mapInfo = GameLoopManager.Instance.GetCurrentMapInfo();
            if (mapInfo != null)
            {
                Vector3 newPostiton = mapInfo.Location.CameraPoints[0].position;
                Quaternion newRotation = mapInfo.Location.CameraPoints[0].rotation;
                CameraScene.transform.SetPositionAndRotation(newPostiton, newRotation);
            }

            if (CameraScene.TryGetComponent(out AudioListener listener))
            {
                listener.enabled = true;
            }
        }

        public void DisableCamera()
        {
            if (CameraScene == null)
            {
                return;
            }

            CameraScene.GetComponent<Camera>().enabled = false;

            if (CameraScene.TryGetComponent(out AudioListener listener))
            {
                listener.enabled = false;
            }
        }

        /// <summary>
        /// Looks for the NetworkManager on this object or a parent, then falls back to the global
        /// instance; without one, no camera is made and no handler is attached, so nothing ever
        /// sets _pendingConnection.
        /// </summary>
        private void InitializeOnce()
        {
            _networkManager = GetComponentInParent<FishNet.Managing.NetworkManager>();
            if (_networkManager == null)
            {
                _networkManager = FishNet.InstanceFinder.NetworkManager;
            }

            if (_networkManager == null)
            {
                FishNet.Managing.NetworkManagerExtensions.LogWarning($"PlayerSpawner on {gameObject.name} cannot work as NetworkManager wasn't found on this object or within parent objects.");
            }
            else
            {
                if (CameraScene == null)
                {
                    CameraScene = Instantiate(_cameraPrefab);
                }

                _networkManager.SceneManager.OnClientLoadedStartScenes += SceneManager_OnClientLoadedStartScenes;
                _networkManager.ServerManager.OnRemoteConnectionState += ServerManager_OnRemoteConnectionState;
                GameLoopManager.Instance.OnMapTypeChangedEvent += OnMapTypeChangedEvent;
            }
        }
        
        /// <summary>
        /// Rebuilds player data from the selected character and requests a spawn for its team; it
        /// stops with an error if the interface or character is missing.
        /// </summary>
        [Client]
        private void OnMapTypeChangedEvent()
        {
            InterfaceManager interfaceManager = InterfaceManager.Instance;
            
            if (interfaceManager == null)
            {
                Debug.LogError("InterfaceManager.Instance is null in OnMapTypeChangedEvent");
                return;
            }

            if (interfaceManager.Character == null)
            {
                Debug.LogError("InterfaceManager.Instance.Character is null in OnMapTypeChangedEvent");
                return;
            }

            GamePlayerData gameData = interfaceManager.Character.GeneratePlayerData();
            TeamType teamType = interfaceManager.Character.Info.TeamType;
            
            RequestPlayerSpawn(teamType, gameData);
        }

        /// <summary>
        /// Only the Stopped state does work: on the server it drops the stored data of the client
        /// that left.
        /// </summary>
        private void ServerManager_OnRemoteConnectionState(NetworkConnection connection, FishNet.Transporting.RemoteConnectionStateArgs args)
        {
            switch (args.ConnectionState)
            {
                case FishNet.Transporting.RemoteConnectionState.Started:
                    break;
                case FishNet.Transporting.RemoteConnectionState.Stopped:
                    if (IsServerInitialized)
                    {
                        Debug.Log($"Player {connection.ClientId} disconnected");
                        GameDataManager.Instance.RemovePlayerData(connection);
                    }

                    if (IsClientInitialized)
                    {
                    }

                    break;
            }
        }

        /// <summary>
        /// Ignores the server-side call, so only the client side records its connection. The room
        /// hash comes from the cache or, failing that, from the MST room access custom options
        /// under the hash key, and is cached once read.
        /// </summary>
        private void SceneManager_OnClientLoadedStartScenes(NetworkConnection conn, bool asServer)
        {
            if (asServer) return;

            string roomHash = _currentRoomHash;
            if (string.IsNullOrEmpty(roomHash))
            {
                // Пытаемся получить из последней подключенной комнаты
                if (Mst.Client.Rooms.HasAccess)
                {
                    if (Mst.Client.Rooms.ReceivedAccess.CustomOptions != null)
                    {
                        roomHash = Mst.Client.Rooms.ReceivedAccess.CustomOptions.AsString(Mst.Args.Names.Hash);
                        _currentRoomHash = roomHash;
                        Debug.Log($"Room Hash получен успешно: {roomHash}");
                        Debug.Log($"Все кастомные опции комнаты: {Mst.Client.Rooms.ReceivedAccess.CustomOptions.ToReadableString(";", ":")}");
                    }
                    else
                    {
                        Debug.LogWarning("CustomOptions равны null, но доступ к комнате есть");
                    }
                }
                else
                {
                    Debug.LogWarning("Нет доступа к комнате или ReceivedAccess равен null");
                }
            }
            else
            {
                Debug.Log($"Используется сохраненный Room Hash: {roomHash}");
            }

            // Stored whether or not a room hash was found, which enables later spawn requests.
            _pendingConnection = conn;
            if (InterfaceManager.Instance != null && InterfaceManager.Instance.Character != null)
            {
                InterfaceManager.Instance.Character.InitBeforeChose();
            }

            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.Subscribe();
            }
        }


        /// <summary>
        /// Guards run in order: a spawn already in progress, an invalid connection, a client id of
        /// -1, then team None. On success it opens the team's blocking wall, hides the scope
        /// overlay and sends the RPC. If a killer object is given, it shows the killer's nickname
        /// and health, orbits the camera around the killer, and three seconds later calls the YG2
        /// interstitial and allows switching.
        /// </summary>
        [Client]
        public void RequestPlayerSpawn(TeamType teamType, GamePlayerData playerData, bool needWait = false, float spawnDelay = 0, NetworkObject enemyObject = null)
        {
            if (IsRespawnProcessing)
            {
                Debug.LogWarning("Blocking spawn");
                return;
            }

            if (_pendingConnection.IsValid() != true)
            {
                Debug.LogError($"[PlayerSpawnOnline] Pending connection is not valid for {_pendingConnection?.ClientId}");
                return;
            }
            
            if (_pendingConnection.ClientId == -1)
            {
                Debug.LogError($"[PlayerSpawnOnline] Pending connection is not valid for {_pendingConnection.ClientId}");
                return;
            }
            
            if (teamType == TeamType.None)
            {
                Debug.LogWarning("[PlayerSpawnOnline] TeamType is None");
                return;
            }

            if (_pendingConnection != null)
            {
                // Set before the RPC is sent, so a second call in the same frame is refused by the
                // first guard.
                IsRespawnProcessing = true;
                GameLoopManager.Instance.GetCurrentMapInfo()?.Location.OpenBlockingWall(teamType);
                
                if (InterfaceManager.Instance != null)
                {
                    InterfaceManager.Instance.ScopeOverlay.Disable();
                }

                // No connection is passed; FishNet fills a ServerRpc's trailing NetworkConnection
                // parameter with the calling client's connection.
                Server_SpawnPlayer(teamType, playerData, needWait: needWait, spawnDelay: spawnDelay);
                                    
                if (enemyObject != null)
                {
                    InterfaceManager.Instance.InfoKill.Enable();
                    InterfaceManager.Instance.MainGame.Disable();

                    Enemy enemy = enemyObject.GetComponent<Enemy>();
                    if (enemy != null)
                    {
                        // Fallback nickname shown when the killer has no NicknameView child.
                        string nickname = "-1-";
                        NicknameView nicknameView = enemyObject.transform.GetComponentInChildren<NicknameView>();
                        if (nicknameView != null)
                        {
                            nickname = nicknameView.Nickname.Value;
                        }

                        InterfaceManager.Instance.InfoKill.Set(nickname, enemy.GetCurrentHealth());
                        
                        if (CameraScene != null)
                        {
                            CameraScene.SetOrbital(true, followTransform: enemyObject.transform);
                            MstTimer.WaitForSeconds(3, () =>
                            {
                                YG.YG2.InterstitialAdvShow();
                                InterfaceManager.Instance.InfoKill.SetCanSwitch(true);
                            });
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Pending connection is null");
            }
        }


        /// <summary>
        /// Runs on the server for the sender's connection. The delay is the shared constant when
        /// spawnDelay is 0, so 0 gives TimeDelaySpawnPlayer while 2.5 gives 2.5. Any previous first
        /// object is despawned first. With needWait false the new player spawns at once; otherwise
        /// the player is marked dead and spawns after the delay.
        /// </summary>
        [Client]
        [ServerRpc(RequireOwnership = false)]
        private void Server_SpawnPlayer(TeamType teamType, GamePlayerData playerData, bool needWait = false, float spawnDelay = 0, NetworkConnection conn = null)
        {
            if (conn.IsValid() != true)
            {
                Debug.LogError($"Pending connection is not valid for {conn.ClientId}");
                return;
            }

            if (conn.ClientId == -1)
            {
                Debug.LogError($"Pending connection is not valid for {conn.ClientId}");
                return;
            }

            if (teamType == TeamType.None)
            {
                Debug.LogError("[Server]TeamType is None");
                return;
            }

            bool needDespawnPreObject = false;
            float delay = spawnDelay == 0 ? GeneralFunc.Instance.Const.TimeDelaySpawnPlayer : spawnDelay;
            
            if (conn.FirstObject != null)
            {
                needDespawnPreObject = true;
                
                WeaponHandler weaponHandler = conn.FirstObject.GetComponentInChildren<WeaponHandler>();
                if (weaponHandler != null)
                {
                    Transform weaponHandle = weaponHandler.Parent.transform;
                    // The true argument includes inactive weapons, so hidden ones are despawned
                    // too before their holder.
                    Game.Weapons.Weapon[] weapons = weaponHandle.GetComponentsInChildren<Game.Weapons.Weapon>(true);
                    foreach (Game.Weapons.Weapon weapon in weapons)
                    {
                        Despawn(weapon.gameObject, DespawnType.Destroy);
                    }
                }

                Despawn(conn.FirstObject, DespawnType.Destroy);
            }

            if (needWait == false)
            {
                Spawn(teamType, playerData, conn);
            }
            else
            {
                if (needWait == true || needDespawnPreObject == true)
                {
                    GameDataManager.Instance.Observer_OnPlayerDeath(conn, isDead: true);
                    // The IsActive check skips the spawn if the client disconnected during the
                    // wait.
                    MstTimer.WaitForSeconds(delay, () => { if (conn.IsActive) Spawn(teamType, playerData, conn); });
                }
            }
        }

        /// <summary>
        /// Places the prefab at the team's spawn point with no rotation and spawns it owned by
        /// conn. Player data is added if none exists, or only the character index is updated if it
        /// changed; null data is logged but the spawn still goes ahead.
        /// </summary>
        [Server]
        private void Spawn(TeamType teamType, GamePlayerData playerData, NetworkConnection conn)
        {
            if (teamType == TeamType.None)
            {
                Debug.LogError("[Server]TeamType is None");
                return;
            }

            Vector3 spawnPosition = GameLoopManager.Instance.GetSpawnPoint(teamType);
            Quaternion spawnRotation = Quaternion.identity;

            NetworkObject networkObject = Instantiate(_playerPrefab, spawnPosition, spawnRotation);
            base.Spawn(networkObject, conn);

            if (_addToDefaultScene)
            {
                _networkManager.SceneManager.AddOwnerToDefaultScene(networkObject);
            }

            // Recording the object as the connection's first object lets the next
            // Server_SpawnPlayer find and despawn it.
            conn.SetFirstObject(networkObject);

            if (playerData != null)
            {
                GamePlayerData curPlayerData = GameDataManager.Instance.GetPlayerData(conn);
                if (curPlayerData == null)
                {
                    GameDataManager.Instance.AddPlayerData(conn, playerData, teamType);
                }
                else
                {
                    if (curPlayerData.IndexCharacter != playerData.IndexCharacter)
                    {
                        GameDataManager.Instance.ChangeIndexCharacter(conn, playerData.IndexCharacter);
                    }
                }
            }
            else
            {
                Debug.LogWarning("[DATA] playerData is null");
            }

            Observers_OnPlayerSpawned(networkObject, conn, false);
        }

        /// <summary>
        /// RunLocally makes the server run this body too. Every receiver marks the player alive;
        /// only the client whose stored connection owns the object clears the respawn flag, leaves
        /// the scene camera and orbit mode, and swaps the kill screen back to the main game UI.
        /// </summary>
        [ObserversRpc(RunLocally = true)]
        private void Observers_OnPlayerSpawned(NetworkObject spawnedPlayer, NetworkConnection conn, bool isDead)
        {
            GameDataManager.Instance.OnPlayerDeath(conn, isDead);

            if (spawnedPlayer == null)
            {
                Debug.LogError("Spawned player is null");
                return;
            }

            if (spawnedPlayer.Owner == _pendingConnection)
            {
                IsRespawnProcessing = false;
                DisableCamera();
                CameraScene.SetOrbital(false, null);

                InterfaceManager.Instance.InfoKill.Disable();
                InterfaceManager.Instance.MainGame.Enable();
            }

            OnSpawned?.Invoke(spawnedPlayer);
        }
    }
}
