/*
 * Shows a hover panel with another player's nickname and health. ShowPlayerInfo rewrites the texts
 * and bar on every call, but changes visibility only when the panel is hidden. HidePlayerInfo does
 * the reverse, and _isVisible tracks the state between calls. Visibility comes from CanvasGroup
 * alpha and raycast blocking, so the GameObject stays active. Each UI reference is null-checked,
 * and a missing one is skipped.
 */
using UnityEngine;
using UnityEngine.UI;


namespace General.Interface
{
    public class Interface_PlayerHover : MonoBehaviour
    {
        [System.Serializable]
        public class PlayerInfo
        {
            [SerializeField] private Text _nicknameText;
            [SerializeField] private Text _healthText;
            [SerializeField] private Image _healthBar;
            [SerializeField] private GameObject _healthContainer;
            
            public Text NicknameText => _nicknameText;
            public Text HealthText => _healthText;
            public Image HealthBar => _healthBar;
            public GameObject HealthContainer => _healthContainer;

            public void SetNickname(string nickname)
            {
                if (_nicknameText != null)
                {
                    _nicknameText.text = nickname;
                }
            }

            /// <summary>
            /// Text reads "current/max" and the bar fill is their ratio, for example 30 and 120
            /// give "30/120" and 0.25.
            /// </summary>
            public void SetHealth(int currentHealth, int maxHealth)
            {
                if (_healthText != null)
                {
                    _healthText.text = $"{currentHealth}/{maxHealth}";
                }
                
                if (_healthBar != null)
                {
                    _healthBar.fillAmount = (float)currentHealth / (float)maxHealth;
                }
            }

            /// <summary>
            /// Toggles only the health part, leaving the nickname visible.
            /// </summary>
            public void ShowHealth(bool show)
            {
                if (_healthContainer != null)
                {
                    _healthContainer.SetActive(show);
                }
            }
        }
        
        [SerializeField] private PlayerInfo _playerInfo;
        [SerializeField] private CanvasGroup _panel;

        public PlayerInfo PlayerInfoComponent => _playerInfo;
        
        /// <summary>
        /// Mirrors the panel state so repeated show or hide calls skip redundant writes.
        /// </summary>
        private bool _isVisible = false;
        
        /// <summary>
        /// Starts invisible and not blocking raycasts, matching _isVisible false.
        /// </summary>
        private void Awake()
        {
            // Инициализация состояния
            if (_panel != null)
            {
                _panel.alpha = 0f;
                _panel.blocksRaycasts = false;
            }
        }
        
        /// <summary>
        /// Info is refreshed even when the panel is already visible, so calling this every frame
        /// keeps health current.
        /// </summary>
        public void ShowPlayerInfo(string nickname, int currentHealth, int maxHealth)
        {
            // Обновляем информацию
            if (_playerInfo != null)
            {
                _playerInfo.SetNickname(nickname);
                _playerInfo.SetHealth(currentHealth, maxHealth);
            }
            
            if (!_isVisible)
            {
                ShowPanel();
            }
        }
        
        public void HidePlayerInfo()
        {
            if (_isVisible)
            {
                HidePanel();
            }
        }
        
        private void ShowPanel()
        {
            // Показываем сразу без задержки
            if (_panel != null)
            {
                _panel.alpha = 1f;
                _panel.blocksRaycasts = true;
            }
            _isVisible = true;
        }
        
        private void HidePanel()
        {
            // Скрываем сразу без задержки
            if (_panel != null)
            {
                _panel.alpha = 0f;
                _panel.blocksRaycasts = false;
            }
            _isVisible = false;
        }
    }
}
