/*
 * Drives the local player's in-match HUD: health, ammo, crosshair with a damage-direction arrow,
 * match-mode tips and ping. Init receives the player's IEnemy and subscribes to its damage and
 * death events. Those handlers pass health values to the nested health widget and hit directions
 * to the crosshair. Each nested serializable class holds its own UI references and is reached
 * through a read-only property. Awake must run OnAwake on the health and tips widgets before they
 * are used. OnDisable detaches the handlers and disables chat, and Update refreshes the ping every
 * two seconds.
 */
using System.Linq;
using FishNet;
using UnityEngine;
using UnityEngine.UI;
using Game.Enemy;
using DG.Tweening;
using Game.Loop;
using Online.Boot;


namespace General.Interface
{
    public class Interface_MainGame : Interface_Base
    {
        [SerializeField] private Interface_Health _health;
        [SerializeField] private Interface_Ammo _ammo;
        [SerializeField] private Image _iconCharacter;
        [SerializeField] private Interface_Crosshair _crosshair;
        [SerializeField] private Interface_TipsForMode _tipsForMode;
        [SerializeField] private Interface_Ping _ping;
        /// <summary>
        /// Ping label driven by FishNet's TimeManager round-trip time.
        /// </summary>
        [System.Serializable]
        public class Interface_Ping
        {
            [SerializeField] private Text _pingText;

            public void UpdatePingDisplay()
            {
                // With no running client or no TimeManager there is nothing to measure, so the
                // label is cleared instead of keeping an old value.
                if (!InstanceFinder.IsClientStarted || InstanceFinder.TimeManager == null)
                {
                    if (_pingText != null) _pingText.text = "";
                    return;
                }
                long currentPing = InstanceFinder.TimeManager.RoundTripTime;
                // A Russian label is used only when YG2.lang is "ru"; any other language gets
                // English.
                _pingText.text = YG.YG2.lang == "ru" ? $"Пинг: {currentPing}мс" : $"Ping: {currentPing}ms";
            }
        }
        /// <summary>
        /// Health widget: the main bar and number, an extra-health image that grows with overheal,
        /// a floating "+N" text, a team-specific panel sprite and a red overlay that fades in below
        /// half health.
        /// </summary>
        [System.Serializable]
        public class Interface_Health
        {
            [SerializeField] private Text _text;
            [SerializeField] private Image _image;
            [SerializeField] private Image _imageExtraHealth;
            [SerializeField] private Text _textAddableHealth;
            [SerializeField] private Color _colorAddableHealth;
            [SerializeField] private Image _healthPanel;
            [SerializeField] private Sprite _spriteBlue, _spriteRed;
            [SerializeField] private Image _healthBloodIndicator;

            public Text Text => _text;
            public Image Image => _image;

            /// <summary>
            /// Hides the "+N" text with zero alpha and forces the stored pop-up colour to full
            /// alpha so EffectAddHealth shows it opaque. It also resets the extra-health scale and
            /// makes the red overlay transparent.
            /// </summary>
            public void OnAwake()
            {
                _textAddableHealth.color = new Color(0, 0, 0, 0);
                _colorAddableHealth.a = 1;
                _imageExtraHealth.transform.localScale = Vector3.one;
                _healthBloodIndicator.color = new Color(1, 0, 0, 0);
            }

            /// <summary>
            /// Scale of the extra-health image when overheal reaches its cap; with no overheal the
            /// scale is Vector3.one.
            /// </summary>
            private Vector3 _maxScaleAddableHealth = new Vector3(1.6f, 1.6f, 1);
            /// <summary>
            /// health is current HP, maxHealth the normal cap and extraHealth the absolute cap
            /// including overheal.
            /// </summary>
            public void SetHealth(int health, int maxHealth, int extraHealth)
            {
                // A zero maxHealth would divide by zero below; using current health as the maximum
                // gives a full bar and hides the extra image.
                if (maxHealth == 0)
                {
                    _imageExtraHealth.gameObject.SetActive(false);
                    maxHealth = health;
                }

                // Unity clamps fillAmount to 0..1, so any overheal shows as a full main bar.
                Image.fillAmount = (float)health / (float)maxHealth;
                Text.text = health.ToString();
                // The overlay uses health before the overheal clamp below.
                UpdateBloodIndicator(health, maxHealth);
                if (health > maxHealth)
                {
                    // Caps displayed overheal at extraHealth, for example 180 with extraHealth 150
                    // becomes 150 and takes the maximum-scale branch.
                    health = Mathf.Clamp(health, 0, extraHealth);
                    _imageExtraHealth.gameObject.SetActive(true);

                    if (health == extraHealth) _imageExtraHealth.transform.localScale = _maxScaleAddableHealth;
                    else
                    {
                        // Example: maxHealth 100, extraHealth 150, health 125 gives 25 / 50 = 0.5,
                        // so X and Y scale to 1 + 0.6 * 0.5 = 1.3.
                        int currentExtraHealth = health - maxHealth;
                        int maxExtraHealth = extraHealth - maxHealth;

                        float healthPercentage = extraHealth > 0 ? (float)currentExtraHealth / (float)maxExtraHealth : 0f;

                        float scaleX = 1f + (_maxScaleAddableHealth.x - 1f) * healthPercentage;
                        float scaleY = 1f + (_maxScaleAddableHealth.y - 1f) * healthPercentage;
                        
                        _imageExtraHealth.transform.localScale = new Vector3(scaleX, scaleY, 1f);
                    }
                }
                else
                {
                    // At or below the normal cap the image is hidden and its scale reset, so the
                    // next overheal grows from 1.
                    _imageExtraHealth.gameObject.SetActive(false);
                    _imageExtraHealth.transform.localScale = Vector3.one;
                }
            }
            /// <summary>
            /// Overlay alpha is 0 above half health and rises linearly to 0.5 at zero health. For
            /// example, 20 of 100 gives 0.5 - 0.2 = 0.3. Clamp01 caps the alpha at 1 when health is
            /// negative.
            /// </summary>
            private void UpdateBloodIndicator(int health, int maxHealth)
            {
                float healthPercentage = (float)health / (float)maxHealth;
                if (healthPercentage > 0.5f)
                {
                    _healthBloodIndicator.color = new Color(1, 0, 0, 0);
                }
                else
                {
                    float opacity = (0.5f - healthPercentage);
                    opacity = Mathf.Clamp01(opacity);
                    _healthBloodIndicator.color = new Color(1, 0, 0, opacity);
                }
            }
            /// <summary>
            /// Only Blue and Red change the sprite; any other team keeps the current one.
            /// </summary>
            public void SetTeam(TeamType team)
            {
                if (team == TeamType.Blue)
                {
                    _healthPanel.sprite = _spriteBlue;
                }
                else if (team == TeamType.Red)
                {
                    _healthPanel.sprite = _spriteRed;
                }
            }
            /// <summary>
            /// Shows "+N" only when health rose; damage or no change returns early. The text fades
            /// in from 0 over 0.75 s, then the fade-out over 0.5 s starts in OnComplete, after the
            /// fade-in ends.
            /// </summary>
            public void EffectAddHealth(int newHealth, int currentHealth)
            {
                int addableHealth = newHealth - currentHealth;
                if (addableHealth <= 0) return;
                _textAddableHealth.text = "+" + addableHealth.ToString();
                _textAddableHealth.color = _colorAddableHealth;
                float timeShow = 0.75f;
                float timeHide = 0.5f;
                _textAddableHealth.DOFade(1f, timeShow).From(0).OnComplete(() =>
                {
                    _textAddableHealth.DOFade(0f, timeHide).From(1);
                });
            }
        }
        /// <summary>
        /// Ammo widget with a team-specific panel sprite and three display modes chosen by
        /// overload.
        /// </summary>
        [System.Serializable]
        public class Interface_Ammo
        {
            [SerializeField] private Text _text;
            [SerializeField] private GameObject _objectAmmo;
            [SerializeField] private Image _imageAmmoPanel;
            [SerializeField] private Sprite _spriteBlue, _spriteRed;

            public Text Text => _text;

            /// <summary>
            /// Shows the count as "ammo / maxAmmo", e.g. "12 / 30".
            /// </summary>
            public void Set(int ammo, int maxAmmo)
            {
                _objectAmmo.SetActive(true);
                Text.text = ammo.ToString() + " / " + maxAmmo.ToString();
            }
            public void SetTeam(TeamType team)
            {
                if (team == TeamType.Blue)
                {
                    _imageAmmoPanel.sprite = _spriteBlue;
                }
                else if (team == TeamType.Red)
                {
                    _imageAmmoPanel.sprite = _spriteRed;
                }
            }
            /// <summary>
            /// The overload with no arguments hides the whole ammo block.
            /// </summary>
            public void Set()
            {
                _objectAmmo.SetActive(false);
            }

            /// <summary>
            /// The one-argument overload shows a single number with no slash.
            /// </summary>
            public void Set(int maxAmmo)
            {
                _objectAmmo.SetActive(true);
                Text.text = maxAmmo.ToString();
            }
        }
        /// <summary>
        /// Crosshair sprite plus a red arrow that points toward the last hit and fades out.
        /// </summary>
        [System.Serializable]
        public class Interface_Crosshair
        {
            [SerializeField] private Image _crosshair;
            [SerializeField] private Image _damageIndicator;
            [SerializeField] private RectTransform _damageIndicatorRect;
            /// <summary>
            /// Holds the running fade so a new hit can kill it. While _isShowingDamageIndicator is
            /// set, _lastDamageDirection is re-read on every tween update.
            /// </summary>
            private Tween _currentDamageTween;
            private Vector3 _lastDamageDirection;
            private bool _isShowingDamageIndicator = false;

            public void SetCrosshair(Sprite crosshair)
            {
                _crosshair.sprite = crosshair;
            }

            /// <summary>
            /// Killing the previous tween skips its OnComplete, so a new hit restarts the
            /// two-second fade without the old one hiding the arrow.
            /// </summary>
            public void ShowDamageIndicator(Vector3 damageDirection)
            {
                if (_damageIndicator == null) return;
                _lastDamageDirection = damageDirection;
                _isShowingDamageIndicator = true;

                if (_currentDamageTween != null && _currentDamageTween.IsActive())
                {
                    _currentDamageTween.Kill();
                }
                // The rotation is set before the arrow is shown, so its first visible frame
                // already points the right way.
                UpdateDamageIndicatorDirection();
                _damageIndicator.gameObject.SetActive(true);
                _damageIndicator.color = new Color(1f, 0f, 0f, 0.8f);
                // The sequence recomputes the rotation on each update so the arrow follows camera
                // turns while alpha fades from 0.8 to 0 over 2 s. On completion it hides the arrow
                // and clears the state.
                _currentDamageTween = DOTween.Sequence()
                    .OnUpdate(() => UpdateDamageIndicatorDirection())
                    .Join(_damageIndicator.DOFade(0f, 2f).From(0.8f))
                    .OnComplete(() =>
                    {
                        _damageIndicator.gameObject.SetActive(false);
                        _currentDamageTween = null;
                        _isShowingDamageIndicator = false;
                    });
            }

            /// <summary>
            /// Projects the hit direction onto the plane perpendicular to camera up and negates it.
            /// It then takes the signed angle from camera forward around camera up, adds 180 and
            /// negates the result for the UI Z rotation. For example, a signed angle of 0 becomes
            /// -180 and 90 becomes -270.
            /// </summary>
            public void UpdateDamageIndicatorDirection()
            {
                if (!_isShowingDamageIndicator || _damageIndicator == null) return;
                Vector3 cameraForward = Camera.main.transform.forward;
                Vector3 dir = Vector3.ProjectOnPlane(_lastDamageDirection, Camera.main.transform.up);
                dir = -dir;
                float angle = Vector3.SignedAngle(cameraForward, dir, Camera.main.transform.up);
                angle += 180f;
                angle = -angle;
                _damageIndicatorRect.rotation = Quaternion.Euler(0, 0, angle);
            }
        }
        /// <summary>
        /// Panel that describes the current match mode, coloured by the local player's team.
        /// </summary>
        [System.Serializable]
        public class Interface_TipsForMode
        {
            [SerializeField] private Text _textMain;
            [SerializeField] private Image _objectMain;
            [SerializeField] private GameObject _main;
            public void OnAwake()
            {
                _main.SetActive(false);
            }
            public void Show()
            {
                SetText();
                _main.SetActive(true);
            }
            public void Hide()
            {
                _main.SetActive(false);
            }
            /// <summary>
            /// Finds the MatchTypeInfo whose Type equals the current map's match type. If none
            /// matches, the colour is still set but the old text stays. "ru" gets the Russian
            /// description and every other language the English one.
            /// </summary>
            private void SetText()
            {
                TeamType team = InterfaceManager.Instance.Character.Info.TeamType;
                _objectMain.color = (team == TeamType.Blue) ? GeneralFunc.Instance.Const.ColorBlueTeam : GeneralFunc.Instance.Const.ColorRedTeam;
                MatchType matchType = Game.Loop.GameLoopManager.Instance.GetCurrentMapInfo().MatchTypeInfo;
                MatchTypeInfo matchTypeInfo = InterfaceManager.Instance.MatchTypes.Types.FirstOrDefault(x => x.Type == matchType);
                string lang = YG.YG2.lang;
                if (matchTypeInfo == null) return;
                switch (lang)
                {
                    case "ru":
                        _textMain.text = matchTypeInfo.DescriptionRu;
                        break;
                    case "en":
                        _textMain.text = matchTypeInfo.DescriptionEn;
                        break;
                    default:
                        _textMain.text = matchTypeInfo.DescriptionEn;
                        break;
                }
            }
        }
        public Interface_Health Health => _health;
        public Interface_Ammo Ammo => _ammo;
        public Interface_Crosshair Crosshair => _crosshair;
        public Interface_TipsForMode TipsForMode => _tipsForMode;
        public Interface_Ping Ping => _ping;
        /// <summary>
        /// Set by Init and null before it, which is why Unsubscribe checks it.
        /// </summary>
        private IEnemy _enemy;
        private IWeaponHandler _weaponHandler;

        /// <summary>
        /// Disable hides the HUD at start until Enable is called, for example on death.
        /// </summary>
        public void Awake()
        {
            _health.OnAwake();
            Disable();
            _tipsForMode.OnAwake();
            _ping.UpdatePingDisplay();
        }
        /// <summary>
        /// Besides this panel, enabling also turns on the shared tips and kill-feed panels.
        /// </summary>
        public override void Enable()
        {
            base.Enable();
            InterfaceManager.Instance.Tips.Enable();
            InterfaceManager.Instance.KillFeed.Enable();
            _ping.UpdatePingDisplay();
        }
        public override void Disable()
        {
            base.Disable();
            InterfaceManager.Instance.Tips.Disable();
        }
        /// <summary>
        /// Requires a non-null enemy and an InterfaceManager with a current Character. Each call
        /// adds the event handlers again, so it is paired with OnDisable.
        /// </summary>
        public void Init(IEnemy enemy, WeaponHandler weaponHandler)
        {
            _enemy = enemy;
            _weaponHandler = weaponHandler;
            Subscribe();
            // Draws full health by passing the maximum as both current and cap.
            _health.SetHealth(_enemy.GetMaxHealth(), _enemy.GetMaxHealth(), _enemy.GetMaxHealthWithExtraHeal());
            _health.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            _ammo.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            _ping.UpdatePingDisplay();
            InterfaceManager.Instance.PlayerView.SetTeam(InterfaceManager.Instance.Character.Info.TeamType);
            InterfaceManager.Instance.Chat.Init();
            SetIconCharacter(InterfaceManager.Instance.Character.Hero.CurrentHeroConfig.IconFullEnable);
        }
        /// <summary>
        /// Unity calls this when the component is disabled; it detaches the event handlers and
        /// disables chat.
        /// </summary>
        private void OnDisable()
        {
            Unsubscribe();
            InterfaceManager.Instance.Chat.Disable();
        }
        private void Subscribe()
        {
            _enemy.OnEnemyDamageEvent += OnEnemyGetDamage;
            _enemy.OnEnemyDamageWithDirectionEvent += OnEnemyGetDamageWithDirection;
            _enemy.OnEnemyDeathEvent += OnEnemyDeath;
        }
        private void Unsubscribe()
        {
            if (_enemy != null)
            {
                _enemy.OnEnemyDamageEvent -= OnEnemyGetDamage;
                _enemy.OnEnemyDamageWithDirectionEvent -= OnEnemyGetDamageWithDirection;
                _enemy.OnEnemyDeathEvent -= OnEnemyDeath;
            }
        }
        public void SetIconCharacter(UnityEngine.Sprite icon)
        {
            _iconCharacter.sprite = icon;
        }
        /// <summary>
        /// The pop-up compares the event's new value with the enemy's reported current health, so
        /// only a rise shows "+N".
        /// </summary>
        private void OnEnemyGetDamage(int newHealth)
        {
            _health.EffectAddHealth(newHealth, _enemy.GetCurrentHealth());
            _health.SetHealth(newHealth, _enemy.GetMaxHealth(), _enemy.GetMaxHealthWithExtraHeal());
        }
        private void OnEnemyGetDamageWithDirection(int newHealth, UnityEngine.Vector3 damageDirection)
        {
            _health.EffectAddHealth(newHealth, _enemy.GetCurrentHealth());
            _health.SetHealth(newHealth, _enemy.GetMaxHealth(), _enemy.GetMaxHealthWithExtraHeal());
            _crosshair.ShowDamageIndicator(damageDirection);
        }
        /// <summary>
        /// On death the cursor is shown, the spawner's camera is enabled and the HUD is shown
        /// again.
        /// </summary>
        public void OnEnemyDeath(bool isDead)
        {
            CursorHandler.Enable();
            PlayerSpawnerOnline.Instance.EnableCamera();
            Enable();
        }
        /// <summary>
        /// Time of the last ping refresh; starting at 0 means the first refresh comes two seconds
        /// into the run.
        /// </summary>
        private float _lastPingUpdateTime;
        private void Update()
        {
            // Limits ping updates to once every 2 seconds of scaled game time.
            if (Time.time - _lastPingUpdateTime >= 2f)
            {
                _ping.UpdatePingDisplay();
                _lastPingUpdateTime = Time.time;
            }
        }
    }
}
