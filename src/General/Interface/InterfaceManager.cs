/*
 * Keeps one persistent UI controller that holds every interface panel and switches between them as
 * the client connects to the master server, reaches the lobby, creates a room and enters a match.
 * Subscribe wires lobby, start-screen, matchmaking and connector events to handlers that show or
 * hide the load screen, the lobby and the error popup. Failure handlers call Subscribe again, and
 * joining a found room runs Unsubscribe first. When a room starts, the game list is fetched and
 * the room whose hash matches the created match is joined. Loading the "Client" scene resets the
 * in-match views.
 */
using System.Linq;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.Networking;
using System.Collections.Generic;
using Game;
using Game.Enemy;
using Game.Loop;
using System;
using UnityEngine.Serialization;
using Boot;

namespace General.Interface
{
    public class InterfaceManager : MonoBehaviour, ISubscribable
    {
        /// <summary>
        /// Backing field for the singleton; it is filled lazily by the Instance getter or by Awake
        /// of the surviving copy.
        /// </summary>
        private static InterfaceManager _instance;

        public static InterfaceManager Instance
        {
            get
            {
                // With nothing cached, a scene lookup fills the field, so reading Instance before
                // this object's Awake has run can still return an object from the scene.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<InterfaceManager>();
                }

                return _instance;
            }
            private set => _instance = value;
        }
        
        [field: SerializeField] public string Version {get; private set;}
        
        [field: SerializeField] public InterfaceLobbyBrowser Lobby { get; set; }
        [field: SerializeField] public Interface_BootLoad BootLoad { get; set; }
        [field: SerializeField] public Interface_Load Load { get; set; }
        [field: SerializeField] public Interface_ChoseCharacter Character { get; set; }
        [field: SerializeField] public Interface_MainGame MainGame { get; set; }
        [field: SerializeField] public Interface_ScopeOverlay ScopeOverlay { get; set; }
        [field: SerializeField] public Interface_Start Start { get; set; }
        [field: SerializeField] public Interface_Setting Setting { get; set; }
        [field: SerializeField] public Interface_CreateMatch CreateMatch { get; set; }
        [field: SerializeField] public Interface_ChoseTeam ChoseTeam { get; set; }
        [field: SerializeField] public Interface_PlayerList PlayerList { get; set; }
        [field: SerializeField] public PlayerViewManager PlayerView { get; set; }
        [field: SerializeField] public Interface_PlayerHover PlayerHover { get; set; }
        [field: SerializeField] public Interface_InfoKill InfoKill { get; set; }
        [field: SerializeField] public Interface_MobileInput MobileInput { get; set; }
        [field: SerializeField] public Interface_Quit Quit { get; set; }
        [field: SerializeField] public Interface_PlayerRank PlayerRank { get; set; }
        [field: SerializeField] public Interface_Tips Tips { get; set; }
        [field: SerializeField] public Interface_KillFeed KillFeed { get; set; }
        [field: SerializeField] public Interface_ErrorPopup ErrorPopup { get; set; }
        [field: SerializeField] public Interface_Chat Chat { get; set; }
        [field: SerializeField] public Interface_Control Control { get; set; }
        
        [field: SerializeField] public MatchTypeInfos MatchTypes { get; set; }
        [field: SerializeField] public MatchMapInfos MatchMaps { get; set; }

        public event Action OnClientSceneLoadedEvent;
        public bool IsSubscribed { get; set; }

        private void Awake()
        {
            // The lazy lookup may already resolve to this object, and then it counts as the
            // surviving copy; any other live instance makes this one destroy itself.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                
                // Only the copy that survives and persists across scene loads initializes
                // CreateMatch.
                CreateMatch.Init();
            }
        }

        /// <summary>
        /// Passes the local player's enemy object and weapon handler to the character panel and the
        /// main-game panel.
        /// </summary>
        public void Init(IEnemy enemy, WeaponHandler weaponHandler)
        {
            Character.Init(enemy);
            MainGame.Init(enemy, weaponHandler);
        }
        
        private void OnEnable()
        {
            // The cursor is enabled even on a copy about to be destroyed, because this runs before
            // the instance check.
            CursorHandler.Enable();
            
            // A later copy destroys itself in Awake and must leave no handlers behind.
            if (Instance != this)
                return;
            
            Subscribe();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            
            // On a copy that never subscribed, the IsSubscribed guard turns this into a no-op, so
            // it cannot strip the surviving instance's handlers.
            Unsubscribe();
        }

        public void Subscribe()
        {
            // The flag makes repeated calls harmless, since the failure handlers call Subscribe
            // again while handlers may still be attached.
            if (IsSubscribed)
                return;
            
            IsSubscribed = true;
            

            // The lobby and the start screen both show the load screen through the same handler.
            Lobby.OnNeedStartLoadEvent += OnStartConnect;
            Start.OnConnectionStartEvent += OnStartConnect;
            
            // Both searches are retried for up to 4 seconds, so an object created in that time is
            // found; after that nothing is hooked up.
            MatchmakingBehaviour matchmaking = FindObjectOfType<MatchmakingBehaviour>();
            // The search result is assigned inside the predicate, so the callback uses the object
            // that was found.
            MstTimer.WaitUntil(() => (matchmaking = FindObjectOfType<MatchmakingBehaviour>()) != null, timer =>
            {
                if (!timer) return;
                matchmaking.OnRoomStartedEvent.AddListener(OnRoomStarted);
                matchmaking.OnRoomStartFailedEvent.AddListener(OnRoomStartFailed);
                // Removing before adding keeps a single access-denied handler, because Unsubscribe
                // leaves it attached and Subscribe runs again after later failures.
                matchmaking.OnAccessDeniedEvent.RemoveListener(OnAccessDenied);
                matchmaking.OnAccessDeniedEvent.AddListener(OnAccessDenied);
            }, 4f);
            
            ClientToMasterConnector connector = FindObjectOfType<ClientToMasterConnector>();
            MstTimer.WaitUntil(() => (connector = FindObjectOfType<ClientToMasterConnector>()) != null, timer =>
            {
                if (!timer) return;
                connector.OnConnectedEvent.AddListener(OnConnectedToMaster);
                connector.OnFailedConnectEvent.AddListener(OnFailedConnect);
            },4f);
            
            Start.Subscribe();
        }
        
        public void Unsubscribe()
        {
            if (!IsSubscribed)
                return;
            
            IsSubscribed = false;
            
            Lobby.OnNeedStartLoadEvent -= OnStartConnect;
            Start.OnConnectionStartEvent -= OnStartConnect;

            // Only the room-start events are detached here; a matchmaking object that is not found
            // is skipped.
            MatchmakingBehaviour matchmaking = FindObjectOfType<MatchmakingBehaviour>();
            if (matchmaking != null)
            {
                matchmaking.OnRoomStartedEvent.RemoveListener(OnRoomStarted);
                matchmaking.OnRoomStartFailedEvent.RemoveListener(OnRoomStartFailed);
            }

            ClientToMasterConnector connector = null;
            if (connector != null)
            {
                connector = ClientToMasterConnector.Instance;
            }
            else
            {
                connector = FindObjectOfType<ClientToMasterConnector>();
            }

            if (connector != null)
            {
                connector.OnConnectedEvent.RemoveListener(OnConnectedToMaster);
                connector.OnFailedConnectEvent.RemoveListener(OnFailedConnect);
            }

            // The player view and player list handlers are detached as well, the same as when the
            // Client scene loads.
            PlayerView.Unsubscribe();
            PlayerList.Unsubscribe();
            
            Start.Unsubscribe();
        }

        
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only the "Client" scene triggers work; loads of any other scene are ignored.
            switch (scene.name)
            {
                case "Client":
                    // Listeners are notified before the in-match views are torn down.
                    OnClientSceneLoadedEvent?.Invoke();
                    
                    PlayerView.Unsubscribe();
                    PlayerList.Unsubscribe();

                    // MobileInput and KillFeed are skipped when missing, while Chat is disposed
                    // without a check.
                    if (MobileInput != null)
                    {
                        MobileInput.Disable();
                    }
                    
                    if(KillFeed != null && KillFeed.gameObject != null)
                        KillFeed.Disable();
                    
                    Chat.Dispose();
                    
                    break;
            }
        }
        
        /// <summary>
        /// A successful connection to the master server moves the user from the load and start
        /// screens to the lobby.
        /// </summary>
        private void OnConnectedToMaster()
        {
            Load.Disable();
            Lobby.Enable();
            Start.Disable();
        }
        
        private void OnFailedConnect()
        {
            // Re-subscribing restores the handlers dropped before joining a room; it does nothing
            // when they are still attached.
            Subscribe();
            
            ErrorPopup.ShowError(ErrorPopupData.ErrorType.UnknownError);
        }
        
        private void OnAccessDenied()
        {
            Subscribe();
            
            ErrorPopup.ShowError(ErrorPopupData.ErrorType.UnknownError);
        }

        private void OnRoomStartFailed()
        {
            Subscribe();
            
            ErrorPopup.ShowError(ErrorPopupData.ErrorType.UnknownError);
        }

        /// <summary>
        /// Shows the lobby, closes match creation, then requests the game list after 2 seconds and
        /// tries to join the room just created.
        /// </summary>
        private void OnRoomStarted()
        {
            Lobby.Enable();
            CreateMatch.Disable();
            
            MstTimer.WaitForSeconds(2, () =>
            {
                Mst.Client.Matchmaker.FindGames(games =>
                {
                    FindAndAutoConnectToRoom(games);
                });
            });
        }

        public void FindAndAutoConnectToRoom(IEnumerable<GameInfoPacket> gamess, string hash = "")
        {
            // Copies the sequence so it is enumerated once and can be counted.
            List<GameInfoPacket> games = new List<GameInfoPacket>(gamess);
            
            if (games.Count > 0)
            {
                // Picks the first room whose Hash property equals the given hash or, when hash is
                // empty, the hash of the match built in CreateMatch. Rooms without the property
                // compare as an empty string. Example: with hash "" and a CreateMatch hash of
                // "abc", the room reporting "abc" is selected.
                var hashRoom = games.FirstOrDefault(x => (x.Properties.AsString(Mst.Args.Names.Hash, "") ==
                                (hash.Length > 0 ? hash : CreateMatch.MatchInfo.Hash)));

                // If creator create game, finder must to found the game
                if (hashRoom != null)
                {
                    Debug.LogWarning("Found created game: " + hashRoom.Name);

                    // Event handlers are dropped once a room is being joined; the access-denied
                    // handler stays and re-adds them, also when access is denied at once.
                    Unsubscribe();
                    MatchmakingBehaviour.Instance.StartMatch(hashRoom);
                }
                else
                {
                    Debug.LogWarning("Created game not found, using first available game");
                    
                    // When no room matches, only the load screen is hidden and no room is joined.
                    Load.Disable();
                }
            }
            else
            {
                Debug.Log("No games found");
                
                // An empty game list shows the generic error and hides the load screen.
                ErrorPopup.ShowError(ErrorPopupData.ErrorType.UnknownError);
                
                Load.Disable();
            }
        }
        
        private void OnStartConnect()
        {
            Load.Enable();
        }

        /// <summary>
        /// Called once a room has been joined. It hides the load screen and the lobby, and when a
        /// GameLoopManager exists it opens team choice and hides character choice. Without a
        /// GameLoopManager it only logs an error.
        /// </summary>
        public void OnJoinRoom()
        {
            Load.Disable();
            Lobby.Disable();
            
            var gameLoopManager = GameLoopManager.Instance;
            if (gameLoopManager != null)
            {
                ChoseTeam.Enable();
                Character.Disable();
            }
            else
            {
                Debug.LogError("GameLoopManager.Instance is null");
            }
        }
    }
}
