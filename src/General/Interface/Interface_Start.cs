/*
 * Controls the start screen, which is enabled in Awake. Its Start button raises
 * OnConnectionStartEvent, connects to the master server and swaps the Load and Start panels for
 * the Lobby. Subscribe and Unsubscribe attach guest sign-in to the connector's connected event.
 * The community button gives a one-time experience reward and then opens an external page.
 */
using System;
using FishNet;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class Interface_Start : Interface_Base, ISubscribable
    {
        [SerializeField] private Buttons _buttons;

        public event System.Action OnConnectionStartEvent;

        /// <summary>
        /// Guards Subscribe and Unsubscribe so the handler is not added twice or removed when
        /// absent.
        /// </summary>
        public bool IsSubscribed { get; set; }

        private void Awake()
        {
            // Enabled in Awake so this screen is the first one visible.
            Enable();
            _buttons.ButtonStart.onClick.AddListener(OnButtonStartClick);
            _buttons.ButtonBack.onClick.AddListener(OnButtonBackClick);
            _buttons.ButtonTelegram.onClick.AddListener(OnButtonTelegramClick);
        }

        private void OnDestroy()
        {
            _buttons.ButtonStart.onClick.RemoveListener(OnButtonStartClick);
            _buttons.ButtonBack.onClick.RemoveListener(OnButtonBackClick);
            _buttons.ButtonTelegram.onClick.RemoveListener(OnButtonTelegramClick);
        }

        [Serializable]
        private class Buttons
        {
            [SerializeField] private Button _buttonStart;
            [SerializeField] private Button _buttonBack;
            [SerializeField] private Button _buttonTelegram;

            public Button ButtonStart => _buttonStart;
            public Button ButtonBack => _buttonBack;
            public Button ButtonTelegram => _buttonTelegram;
        }

        public void Subscribe()
        {
            if (IsSubscribed) return;
            IsSubscribed = true;
            // The connector is found by searching the scene. If none exists, nothing is
            // registered, but IsSubscribed still becomes true.
            ClientToMasterConnector connector = FindObjectOfType<ClientToMasterConnector>();
            if (connector != null)
            {
                connector.OnConnectedEvent.AddListener(SignInAsGuest);
            }
        }

        public void Unsubscribe()
        {
            if (!IsSubscribed) return;
            IsSubscribed = false;
            ClientToMasterConnector connector = FindObjectOfType<ClientToMasterConnector>();
            if (connector != null)
            {
                connector.OnConnectedEvent.RemoveListener(SignInAsGuest);
            }
        }

        private void OnButtonStartClick()
        {
            OnConnectionStartEvent?.Invoke();
            // Connect goes through the connector's Instance, while Subscribe locates the connector
            // with FindObjectOfType.
            ClientToMasterConnector.Instance.Connect();
            InterfaceManager.Instance.Load.Disable();
            InterfaceManager.Instance.Lobby.Enable();
            InterfaceManager.Instance.Start.Disable();
            // InterfaceManager subscribes only after the panels have been switched.
            InterfaceManager.Instance.Subscribe();
        }

        private void OnButtonBackClick()
        {
        }

        public void SignInAsGuest()
        {
            if (AuthBehaviour.Instance)
            {
                // Signs in only when not already signed in, so a repeated connected event does not
                // start another guest sign-in.
                if (!MasterServerToolkit.MasterServer.Mst.Client.Auth.IsSignedIn)
                {
                    AuthBehaviour.Instance.SignInAsGuest();
                }
            }
        }

        private void OnButtonTelegramClick()
        {
            // The reward is granted once: the saved TelegramClicked flag is set, 1000 experience
            // is added and progress is saved. Later clicks only open the page.
            if (!YG2.saves.TelegramClicked)
            {
                if (YG2.saves != null)
                {
                    YG2.saves.TelegramClicked = true;
                    InterfaceManager.Instance.PlayerRank.AddExperience(1000);
                    YG2.SaveProgress();
                }
            }

            // The page opens on every click, whether or not the reward was granted.
            Application.OpenURL("https://community.example/invite");
        }
    }
}
