/*
 * Runs the in-game text chat. Keys and buttons open or close it, typed lines go out as a FishNet
 * client broadcast, and each received broadcast is shown twice: once in a scrollable history and
 * once in a short feed that stays visible while the chat is closed. Init registers the receive
 * handler, and OnDestroy, Dispose and UnregisterBroadcasts remove it behind a flag, so repeated
 * calls do nothing. Opening and closing go through InterfaceManager and CursorHandler, and a
 * warning icon marks messages that arrived since the last close.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FishNet;
using System.Collections.Generic;
using UnityEngine.Events;

namespace General.Interface
{
    public class Interface_Chat : Interface_Base, System.IDisposable
    {
        [Header("UI Components")]
        [SerializeField] private Button _chatButton;
        [SerializeField] private Button _closeChatButton;
        [SerializeField] private InputField _messageInput;
        [SerializeField] private Button _sendButton;
        [SerializeField] private Transform _messageContainer;
        [SerializeField] private Transform _messageContainer_Fade;
        [SerializeField] private GameObject _messagePrefab;
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Canvas of the short feed. Disable turns it on and Enable turns it off, so the feed shows
        /// while the main panel is hidden.
        /// </summary>
        [SerializeField] private Canvas _chatPanelFade;
        /// <summary>
        /// Shown when a message arrives and hidden again only when ToggleChat closes the chat.
        /// </summary>
        [SerializeField] private GameObject _warningIcon;
        
        [Header("Chat Types")]
        [SerializeField] private Button _globalChatButton;
        
        [Header("Chat Settings")]
        [SerializeField] private int _maxMessages = 50;
        [SerializeField] private int _maxMessages_Fade = 4;
        [SerializeField] private KeyCode _toggleKey = KeyCode.T;
        [SerializeField] private KeyCode _sendKey = KeyCode.Return;
        
        /// <summary>
        /// Changed only through SetChatType, and the one type button wired in SetupUI selects
        /// Global.
        /// </summary>
        private ChatMessageType _currentChatType = ChatMessageType.Global;
        public bool IsChatOpen;
        private List<GameObject> _messageObjects = new List<GameObject>();
        private List<GameObject> _messageObjects_Fade = new List<GameObject>();
        /// <summary>
        /// Set only after a handler was actually registered with a non-null ClientManager, so
        /// registration and unregistration each run at most once per cycle.
        /// </summary>
        private bool _isRegistered;
        
        private void Awake()
        {
            // Starts closed, which also turns the feed canvas on, before any button gets its
            // listener.
            Disable();
            
            SetupUI();
        }
      
        private void OnDestroy()
        {
            UnregisterBroadcasts();
        }
      
        /// <summary>
        /// OnDestroy and Dispose call the same guarded method, so the second call returns at the
        /// flag check.
        /// </summary>
        public void Dispose()
        {
            UnregisterBroadcasts();
        }
      
        public void Init()
        {
            // Registration succeeds only once InstanceFinder.ClientManager exists; if it does not
            // yet, nothing is recorded and Init can be called again later.
            RegisterBroadcasts();
        }

        private void Update()
        {
            HandleInput();
        }
        
        public override void Disable()
        {
            base.Disable();
            // The feed canvas is turned on while the main panel is hidden, so the latest lines
            // stay visible during play.
            if (_chatPanelFade != null)
            {
                _chatPanelFade.enabled = true;
            }
            else
            {
                Debug.LogWarning("Panel null");
            }
        }

        public override void Enable()
        {
            base.Enable();
            
            // Unlike Disable, this step has no null check, so _chatPanelFade must be assigned.
            _chatPanelFade.enabled = false;
        }

        private void HandleInput()
        {
            // No chat keys are read while the active scene is named Client.
            if (SceneManager.GetActiveScene().name == "Client")
                return;
            // Открытие чата по клавише T
            if (Input.GetKeyDown(_toggleKey))
            {
                // The toggle key only opens the chat; closing goes through the close button, which
                // also calls ToggleChat.
                if (IsChatOpen == false) 
                    ToggleChat();
            }
            
            // Отправка сообщения по Enter
            if (IsChatOpen && Input.GetKeyDown(_sendKey))
            {
                SendMessage();
            }
        }
        
        private void SetupUI()
        {
            // Кнопка открытия чата
            if (_chatButton != null)
                _chatButton.onClick.AddListener(ToggleChat);
            
            // Кнопка закрытия чата
            if (_closeChatButton != null)
                _closeChatButton.onClick.AddListener(ToggleChat);
                
            // Кнопка отправки сообщения
            if (_sendButton != null)
                _sendButton.onClick.AddListener(SendMessage);
                
            // Кнопки типов чата
            if (_globalChatButton != null)
                _globalChatButton.onClick.AddListener(() => SetChatType(ChatMessageType.Global));
        }
        
        /// <summary>
        /// Flips IsChatOpen, then sets the input field, the manager's chat interface, the cursor
        /// and the open/close button pair to match. Closing also clears the warning icon, and
        /// opening selects and activates the input so the player can type at once.
        /// </summary>
        private void ToggleChat()
        {
            IsChatOpen = !IsChatOpen;
            
            if (IsChatOpen == true)
            {
                _messageInput.interactable = true;
                InterfaceManager.Instance.Chat.Enable();
                CursorHandler.Enable();
                _chatButton.gameObject.SetActive(false);
                _closeChatButton.gameObject.SetActive(true);
            }
            else
            {
                _messageInput.interactable = false;
                InterfaceManager.Instance.Chat.Disable();
                CursorHandler.Disable();
                _chatButton.gameObject.SetActive(true);
                _closeChatButton.gameObject.SetActive(false);
                _warningIcon.SetActive(false);
            }
            
            if (IsChatOpen == true)
            {
                _messageInput.Select();
                _messageInput.ActivateInputField();
            }
        }
        
        private void SendMessage()
        {
            // Empty text is only logged and nothing is sent.
            if (string.IsNullOrEmpty(_messageInput.text)) Debug.Log("Сообщение пустое");
            else
            {
                // The nickname comes from the YG2 saves and the team from the manager's
                // Character.Info, so the message carries whatever TeamType that holds when it is
                // sent.
                ChatBroadcast message = new ChatBroadcast()
                {
                    Username = YG.YG2.saves.nickname,
                    Message = _messageInput.text,
                    MessageType = _currentChatType,
                    TeamType = InterfaceManager.Instance.Character.Info.TeamType
                };
                
                // Without a ClientManager the message is not sent, but the field is still cleared
                // below.
                if (InstanceFinder.ClientManager != null)
                {
                    InstanceFinder.ClientManager.Broadcast(message);
                }
                
                _messageInput.text = "";
                // Focus returns to the field after clearing, so the next line can be typed without
                // a click.
                _messageInput.Select();
                _messageInput.ActivateInputField();
            }
        }
        
        private void SetChatType(ChatMessageType chatType)
        {
            _currentChatType = chatType;
            UpdateChatTypeUI();
        }
        
        private void UpdateChatTypeUI()
        {
            // Изменяем интерактивность кнопок в зависимости от текущего типа чата
            if (_globalChatButton != null)
                _globalChatButton.interactable = _currentChatType != ChatMessageType.Global;
        }
        
        private void RegisterBroadcasts()
        {
            // Keeps the same handler from being subscribed twice when Init runs more than once.
            if (_isRegistered == true) return;
            
            // Регистрация обработчика полученных сообщений
            if (InstanceFinder.ClientManager != null)
            {
                _isRegistered = true;
                InstanceFinder.ClientManager.RegisterBroadcast<ChatBroadcast>(OnChatBroadcastReceived);
            }
        }
        
        public void UnregisterBroadcasts()
        {
            // Returns before touching the feed canvas when no registration is recorded, so the
            // canvas is disabled only after one was.
            if (_isRegistered == false) return;
            
            // Отмена регистрации при отключении от сервера
            if (InstanceFinder.ClientManager != null)
            {
                // The flag is cleared only while ClientManager is present; otherwise it stays
                // true.
                _isRegistered = false;
                InstanceFinder.ClientManager.UnregisterBroadcast<ChatBroadcast>(OnChatBroadcastReceived);
            }

            if (_chatPanelFade != null)
            {
                _chatPanelFade.enabled = false;
            }
        }
        
        /// <summary>
        /// The warning icon is raised even while the chat is open and stays on until the next
        /// close.
        /// </summary>
        private void OnChatBroadcastReceived(ChatBroadcast chatMsg, FishNet.Transporting.Channel channel)
        {
            if (_warningIcon.activeSelf == false)
            {
                _warningIcon.SetActive(true);
            }
            // Отображаем полученное сообщение
            DisplayMessage(chatMsg);
        }
        
        private void DisplayMessage(ChatBroadcast chatMsg)
        {
            if (_messagePrefab == null || _messageContainer == null)
            {
                Debug.LogError("Interface_Chat: Message prefab or container is not assigned!");
                return;
            }
            
            // Each message is instantiated twice from the same prefab, one copy per container, and
            // each copy is tracked in its own list for trimming.
            GameObject msgObj = Instantiate(_messagePrefab, _messageContainer);
            _messageObjects.Add(msgObj);
            
            GameObject chatMessageFadeObject = Instantiate(_messagePrefab, _messageContainer_Fade);
            _messageObjects_Fade.Add(chatMessageFadeObject);
            
            ChatMessageCollector collector = msgObj.GetComponent<ChatMessageCollector>();
            ChatMessageCollector collectorFade = chatMessageFadeObject.GetComponent<ChatMessageCollector>();
            
            // A copy without ChatMessageCollector is still added and counted; it just gets no
            // text.
            if (collector != null)
                collector.Init(chatMsg);
            if (collectorFade != null)
                collectorFade.Init(chatMsg);
            
            // Удаляем старые сообщения, если превышен лимит
            if (_messageObjects.Count > _maxMessages)
            {
                // The lists are in arrival order, so index 0 is the oldest. Each call adds exactly
                // one item per list, so removing one per list keeps each at its cap.
                GameObject oldestMessage = _messageObjects[0];
                _messageObjects.RemoveAt(0);
                Destroy(oldestMessage);
            }
            
            if (_messageObjects_Fade.Count > _maxMessages_Fade)
            {
                GameObject oldestMessage_Fade = _messageObjects_Fade[0];
                _messageObjects_Fade.RemoveAt(0);
                Destroy(oldestMessage_Fade);
            }
            
            // Прокручиваем вниз
            if (_scrollRect != null)
            {
                // The layout is rebuilt first so the new entry's height counts before the jump; 0
                // is the bottom of a vertical ScrollRect.
                Canvas.ForceUpdateCanvases();
                _scrollRect.verticalNormalizedPosition = 0f;
            }
        }
    }
}
