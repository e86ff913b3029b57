using Game.Enemy;
using General;
using General.Interface;
using KinematicCharacterControllerNetworked.Examples;
using System.Collections;
using UnityEngine;

namespace Game.Weapons.Shooting.Raycast
{
    /// <summary>
    /// Owner-side sniper rifle: aiming zooms both cameras and builds ScopeProgress from 0 to 1, and
    /// each shot's damage is interpolated from that progress.
    /// </summary>
    public class RaycastGun_Scope : RaycastGun
    {
        [Header("Scope Settings")]
        [SerializeField] private float _scopeFOV;
        private float _defaultFOV;
        private Camera _mainCamera;
        private Camera _renderWeaponCamera;
        private Coroutine _scopeProgressCoroutine;
        private Coroutine _scopeReenableCoroutine;

        [Header("Scope Progress Settings")]
        [SerializeField] private float _scopeProgressTime = 2f; // Время полного набора силы
        [SerializeField] private int _minDamage = 50; // Минимальный урон
        [SerializeField] private int _maxDamage = 250; // Максимальный урон
        [SerializeField] private bool _showProgressUI = true; // Показывать прогресс на экране
        [SerializeField] private bool _resetProgressOnRelease = true; // Сбрасывать прогресс при отпускании
        [SerializeField] private bool _temporarilyDisableScopeOnShot = true; // Временно отключать ПСО при выстреле

        [Header("Mobile Scope Settings")]
        [SerializeField] private bool _mobileScopeEnabled = true; // Показывать кнопку ПСО на мобильных устройствах

        // Состояние входа в прицел
        public bool InScope { get; private set; }

        // Процент готовности прицела (0-1)
        public float ScopeProgress { get; private set; }

        // Текущий урон с учетом прогресса
        public int CurrentCalculatedDamage => CalculateScopeDamage();

        // Флаг для отслеживания, был ли прицел активен во время выстрела
        private bool _wasInScopeBeforeShot = false;

        /// <summary>
        /// Must run before any scope call; it captures the main camera's current FOV as the value
        /// restored when the scope closes.
        /// </summary>
        public void Init(Camera mainCamera, Camera renderWeaponCamera)
        {
            _mainCamera = mainCamera;
            _defaultFOV = _mainCamera.fieldOfView;
            _renderWeaponCamera = renderWeaponCamera;
        }

        private void OnEnable()
        {
            // Deferred so that network ownership is set before the mobile aim button is shown;
            // only the owning client touches its own UI.
            MasterServerToolkit.Networking.MstTimer.WaitForSeconds(0.2f, () =>
            {
                if (IsClientInitialized && IsOwner)
                {
                    General.Interface.InterfaceManager.Instance.MobileInput.ButtonRightMouse.SetActive(true);
                }
            });
        }
        private void OnDisable()
        {
            // Same ownership check; the timer callback runs after the component is already
            // disabled.
            MasterServerToolkit.Networking.MstTimer.WaitForSeconds(0.1f, () =>
            {
                if (IsClientInitialized && IsOwner)
                {
                    General.Interface.InterfaceManager.Instance.MobileInput.ButtonRightMouse.SetActive(false);
                }
            });
        }

        // Override метод для работы с правой кнопкой мыши/ПСО для мобильных устройств
        public override void RightMouseDown()
        {
            InScope = true;
            EnableScope();

            // Начинаем прогресс-бар поражения
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
            }

            // The movement component sits elsewhere in the player's hierarchy, so it is found from
            // the root each time rather than cached.
            ExamplePlayerNetworked playerMovement = gameObject.transform.root.GetComponentInChildren<ExamplePlayerNetworked>();
            if (playerMovement != null)
            {
                playerMovement.SetInScope(true);
            }

            // Any earlier progress run is stopped first, so only one coroutine ever writes
            // ScopeProgress.
            _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
        }

        public override void RightMouseUp()
        {
            ResetRightMouse();
        }

        /// <summary>
        /// Also stops a pending re-enable, so a scope that was closed after a shot does not reopen
        /// once the player has let go.
        /// </summary>
        public override void ResetRightMouse()
        {
            InScope = false;
            DisableScope();

            // Останавливаем прогресс-бар поражения
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
                _scopeProgressCoroutine = null;
            }

            // Останавливаем корутину повторного включения прицела
            if (_scopeReenableCoroutine != null)
            {
                StopCoroutine(_scopeReenableCoroutine);
                _scopeReenableCoroutine = null;
            }

            // Сбрасываем прогресс при отпускании
            if (_resetProgressOnRelease)
            {
                // With this off, progress survives a release, but the next RightMouseDown still
                // restarts it from 0 in ScopeProgressCoroutine.
                ScopeProgress = 0f;
            }

            var player = gameObject.transform.root.GetComponentInChildren<ExamplePlayerNetworked>();
            player?.SetInScope(false);
        }

        private void EnableScope()
        {
            InterfaceManager.Instance.ScopeOverlay.EnableScopeOverlay();
            InterfaceManager.Instance.MainGame.Disable();

            _mainCamera.fieldOfView = _scopeFOV;
            _renderWeaponCamera.fieldOfView = _scopeFOV;
        }

        private void DisableScope()
        {
            InterfaceManager.Instance.ScopeOverlay.DisableScopeOverlay();
            InterfaceManager.Instance.MainGame.Enable();

            _mainCamera.fieldOfView = _defaultFOV;
            _renderWeaponCamera.fieldOfView = _defaultFOV;
        }

        private IEnumerator ScopeProgressCoroutine()
        {
            float elapsedTime = 0f;
            ScopeProgress = 0f;

            // Exits early once InScope turns false, leaving progress at its last partial value.
            while (elapsedTime < _scopeProgressTime && InScope)
            {
                elapsedTime += Time.deltaTime;
                // Example: with a 2 s progress time, 0.5 s of aiming gives 0.25.
                ScopeProgress = Mathf.Clamp01(elapsedTime / _scopeProgressTime);

                // Обновляем UI, если включено
                if (_showProgressUI)
                {
                    InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress, _minDamage, _maxDamage);
                }

                yield return null;
            }

            // Фиксируем полную готовность
            if (InScope)
            {
                // Snaps to exactly 1 because the last frame's step can stop just short of the full
                // value.
                ScopeProgress = 1f;
                if (_showProgressUI)
                {
                    InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress, _minDamage, _maxDamage);
                }
            }
        }

        /// <summary>
        /// Waits out the fire-rate cooldown set in PerfomeAttack, then restores the scope only if
        /// the button is still held.
        /// </summary>
        private IEnumerator ReenableScopeAfterReload()
        {
            while (Time.time < _nextFireTime)
            {
                yield return null;
            }

            // Повторно включаем прицел если игрок все еще целится (держит ПСО)
            if (InScope)
            {
                EnableScope();

                // Перезапускаем прогресс прицеливания
                if (_scopeProgressCoroutine != null)
                {
                    StopCoroutine(_scopeProgressCoroutine);
                }

                _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
            }

            _scopeReenableCoroutine = null;
        }

        // Метод вычисления урона основан на прогрессе ПСО
        protected int CalculateScopeDamage()
        {
            // Интерполируем урон между минимальным и максимальным основываясь на прогрессе ПСО
            float calculatedDamage = Mathf.Lerp(_minDamage, _maxDamage, ScopeProgress);
            // Example: with 50 and 250, a progress of 0.5 gives 150 and 0.333 gives 117 (116.6
            // rounded).
            return Mathf.RoundToInt(calculatedDamage);
        }

        // A shot's damage comes from the charge, between the minimum and the maximum
        protected override Vector2Int GetDamageRange()
        {
            return new Vector2Int(_minDamage / _shotCount, _maxDamage / _shotCount);
        }

        // PerfomeAttack для обработки урона с учетом ПСО
        public override void PerfomeAttack()
        {
            if (IsOwner)
            {
                // CanAttack is checked before anything else, so a rejected shot keeps the current
                // progress.
                if (!CanAttack()) return;

                // Сохраняем состояние входа в прицел ДО того как сбросим его
                _wasInScopeBeforeShot = InScope;

                var damage = CalculateScopeDamage();

                OnSpawnMuzzleParticle();
                // Integer division drops the remainder; for example, 250 damage over 3 pellets
                // deals 83 each, 249 in total.
                int damagePerShot = damage / _shotCount;

                for (int i = 0; i < _shotCount; i++)
                {
                    Attack(damagePerShot);
                }

                UseAmmo();
                PlayFireAudio();
                // Cooldown end time; ReenableScopeAfterReload waits until this point.
                _nextFireTime = Time.time + _fireRate;

                // Сбрасываем прогресс прицеливания после выстрела
                ResetScopeProgressAfterShot();
            }
        }

        /// <summary>
        /// After each shot the next one starts again at minimum damage.
        /// </summary>
        private void ResetScopeProgressAfterShot()
        {
            // Сбрасываем прогресс в 0
            ScopeProgress = 0f;

            // Останавливаем корутину прогресса
            if (_scopeProgressCoroutine != null)
            {
                StopCoroutine(_scopeProgressCoroutine);
                _scopeProgressCoroutine = null;
            }

            // Сбрасываем UI прогресса
            if (_showProgressUI)
            {
                InterfaceManager.Instance.ScopeOverlay.ResetScopeProgress();
            }

            // Временно отключаем ПСО после выстрела (как при перезагрузке)
            // Используем сохраненное состояние _wasInScopeBeforeShot вместо InScope
            // потому что RightMouseUp() уже мог сбросить InScope на этот момент
            if (_temporarilyDisableScopeOnShot && _wasInScopeBeforeShot)
            {
                // Временно выключаем прицел
                DisableScope();

                // Запускаем корутину для переподключения прицела после RateOfFire
                if (_scopeReenableCoroutine != null)
                {
                    StopCoroutine(_scopeReenableCoroutine);
                }
                _scopeReenableCoroutine = StartCoroutine(ReenableScopeAfterReload());
            }
            else if (InScope)
            {
                // Если прицел НЕ выключать, перезапускаем прогресс
                _scopeProgressCoroutine = StartCoroutine(ScopeProgressCoroutine());
            }
        }

        /// <summary>
        /// Example: 0.456 is returned as 46.
        /// </summary>
        public int GetScopeProgressPercentage()
        {
            return Mathf.RoundToInt(ScopeProgress * 100f);
        }

        /// <summary>
        /// Out-of-range input is clamped into 0..1.
        /// </summary>
        public void SetScopeProgress(float progress)
        {
            ScopeProgress = Mathf.Clamp01(progress);
            if (_showProgressUI)
            {
                InterfaceManager.Instance.ScopeOverlay.UpdateScopeProgress(ScopeProgress, _minDamage, _maxDamage);
            }
        }

        // Метод для переключения ПСО на мобильных устройствах
        public void ToggleMobileScope()
        {
            // When this is off, the mobile toggle does nothing.
            if (!_mobileScopeEnabled) return;

            if (InScope)
            {
                ResetRightMouse();
            }
            else
            {
                RightMouseDown();
            }
        }

        // Проверка доступности ПСО на мобильных устройствах
        public bool IsMobileScopeEnabled()
        {
            return _mobileScopeEnabled;
        }
    }
}
