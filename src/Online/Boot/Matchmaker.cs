using UnityEngine;
using System;
using System.Collections;
using General.Interface;
using General;
using UnityEngine.SceneManagement;

namespace Online.Boot
{
    public class Matchmaker : MonoBehaviour
    {
        public static Matchmaker Instance { get; private set; }
        public event Action<bool> OnGameStateChangedEvent;
        public event Action OnConnectToLobbyEvent;

        [SerializeField] private string _sceneBoot;
        [SerializeField] private GameObject _spawnerOfflinePrefab;
        [SerializeField] private string _sceneOfflineGame;
        [SerializeField] private InterfaceManager _interfaceManager;

        private string _roomCode = "";
        private int _countPlayerMax = 16;
        private bool _isInLobby = false;

        private const string _lobbyName = "Main";
        private struct GameArg
        {
            public readonly string SessionName;
            public readonly bool IsOpen;
            public readonly bool IsVisible;

            public GameArg(string nameRoom, bool isLobby)
            {
                SessionName = isLobby ? _lobbyName : nameRoom;
                IsOpen = true;
                IsVisible = true;
            }
        }

        private IEnumerator TryLoadSceneOfflineAsync(string nameScene, Action OnLoadSuccess)
        {
            if (!string.IsNullOrEmpty(nameScene))
            {
                AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(nameScene);
                while (!asyncLoad.isDone)
                {
                    float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
                    Debug.Log("Loading progress: " + (progress * 100) + "%");

                    yield return null;
                }
                OnLoadSuccess?.Invoke();
            }
            else
            {
                Debug.LogError("SceneAsset is not assigned.");
            }
        }

        private IEnumerator ConnectSessionRoutine(GameArg gameArg, Action onConnect = null)
        {
            _interfaceManager.Load.Enable();
            yield return null;
        }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void Start()
        {

        }

        public void TryConnectOnline(bool isLobby)
        {
            string nameRoom = GetRoomCodeOrGenerate();
            var arg = new GameArg(nameRoom, isLobby);
            StartCoroutine(ConnectSessionRoutine(arg, () =>
            {
                ShowInviteButton(nameRoom);
            }
            ));
        }

        public void TryConnectOnline(bool isLobby, string name)
        {
            _roomCode = name;
            var arg = new GameArg(name, isLobby);
            StartCoroutine(ConnectSessionRoutine(arg, () =>
            {
                ShowInviteButton(name);
            }
            ));
        }

        private static void ShowInviteButton(string roomName, string roomPassword = "")
        {

        }


        private string GetRoomCodeOrGenerate()
        {
#if UNITY_EDITOR || UNITY_SERVER
            return "test";
#else
            return _roomCode;
#endif
        }

        private void HandleStartGameResult(GameArg arg, Action onConnect = null)
        {
            _interfaceManager.Load.Disable();
        }

        public void QuitOnline()
        {
            StartCoroutine(TryLoadSceneOfflineAsync(_sceneBoot, () =>
            {
                Debug.Log("Back to main scene");
                OnGameStateChangedEvent?.Invoke(false);
            }));
        }

        public void TryConnectToLobby(bool isLobby, string region, Action onConnect = null)
        {
            Debug.Log("Попытка подключения к лобби");
        }

        private void TryConnnectInstance(string region, string nameRoom)
        {
            Debug.Log("Попытка подключения к лобби");
        }

        private IEnumerator JoinLobbyCoroutine(string region, Action onConnect = null)
        {
            Debug.Log("Начинаем подключение к лобби в регионе " + region);
            yield return null;
        }

        private object BuildCustomAppSetting(string region, string customAppID = null, string appVersion = "1.0.0")
        {
            return null;
        }

        public void OnSessionListUpdated()
        {

        }

        public void OnShutdown()
        {
            OnGameStateChangedEvent?.Invoke(false);
            if (_interfaceManager.Lobby.IsSwitchRegion)
            {

            }
            else
            {
                SceneManager.LoadScene(_sceneBoot);
            }
        }

        private void LogShutdown()
        {
        }

        public void SetNameRoom(string name)
        {
            _roomCode = name;
        }

        public void OnPlayerJoined()
        {

        }

        public void OnPlayerLeft()
        {
        }

        public void OnConnectedToServer()
        {

        }

        public void OnConnectFailed()
        {

        }

        public void OnConnectRequest()
        {
        }

        public void OnCustomAuthenticationResponse()
        {
        }

        public void OnDisconnectedFromServer()
        {

        }



        public void OnHostMigration()
        {
        }

        public void OnInput()
        {
        }

        public void OnInputMissing()
        {
        }

        public void OnObjectEnterAOI()
        {
        }

        public void OnObjectExitAOI()
        {
        }

        public void OnReliableDataProgress()
        {
        }

        public void OnReliableDataReceived()
        {
        }

        public void OnSceneLoadDone()
        {
        }

        public void OnSceneLoadStart()
        {
        }

        public void OnUserSimulationMessage()
        {
        }
    }
}
