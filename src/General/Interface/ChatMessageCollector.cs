/*
 * Fills one chat line's UI either from a ChatBroadcast or from a plain system string, skipping any
 * text or image reference left unassigned. For player messages the sender's name is coloured blue
 * for the Blue team and red for any other team. System messages get a language-dependent tag and
 * the system colour, and are shown with an empty name. The parameterless Init reads the stored
 * broadcast, so it depends on an earlier Init(ChatBroadcast) call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class ChatMessageCollector : MonoBehaviour
    {
        [Header("UI Components")]
        [SerializeField] private Text _messageText;
        [SerializeField] private Text _usernameText;
        [SerializeField] private Image _typeIcon;
            
        [Header("Settings")]
        [SerializeField] private Color _globalColor = Color.white;
        [SerializeField] private Color _systemColor = Color.red;
            
        private ChatBroadcast _chatMsg;
            
        public void Init(ChatBroadcast chatMsg)
        {
            _chatMsg = chatMsg;
            Init();
        }
            
        public void Init()
        {
            // Установка сообщения
            if (_messageText != null)
            {
                _messageText.text = _chatMsg.Message;
            }
            
            // Установка имени
            if (_usernameText != null)
            {
                string prefix = GetUsernamePrefix(_chatMsg.MessageType);
                _usernameText.text = $"{prefix}{_chatMsg.Username}:";
                _usernameText.color = _chatMsg.TeamType == TeamType.Blue ? GeneralFunc.Instance.Const.ColorBlueTeam : GeneralFunc.Instance.Const.ColorRedTeam;
            }
            
            // Установка иконки
            if (_typeIcon != null)
            {
                _typeIcon.color =GetIconColor(_chatMsg.MessageType);
            }
        }
        
        public void InitSystemMessage(string message)
        {
            // Установка сообщения
            if (_messageText != null)
            {
                // With lang "ru" the message "Hi" becomes "[СИСТЕМА] Hi", and any other language
                // gives "[SYSTEM] Hi".
                _messageText.text = YG.YG2.lang == "ru" ? $"[СИСТЕМА] {message}" : $"[SYSTEM] {message}";
                _messageText.color = _systemColor;
            }
            
            // Установка имени
            if (_usernameText != null)
                _usernameText.text = "";
        }
            
        private string GetUsernamePrefix(ChatMessageType messageType)
        {
            return "";
        }
            
        private Color GetIconColor(ChatMessageType messageType)
        {
            return _globalColor;
        }
            
        // Методы обновления
        public void SetMessage(string message)
        {
            if (_messageText != null)
                _messageText.text = message;
        }
            
        /// <summary>
        /// Changes only the message colour; the username keeps the team colour set by Init.
        /// </summary>
        public void SetTextColor(Color color)
        {
            if (_messageText != null)
                _messageText.color = color;
        }
            
        public void SetUsername(string username)
        {
            if (_usernameText != null)
                _usernameText.text = username;
        }
    }
}
