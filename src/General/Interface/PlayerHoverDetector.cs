using Game.Enemy;
using FishNet.Object;
using UnityEngine;

namespace General.Interface
{
    /// <summary>
    /// Runs on the owning client only: it casts a ray from the screen centre and shows info on the
    /// teammate being looked at.
    /// </summary>
    public class PlayerHoverDetector : NetworkBehaviour
    {
        [SerializeField] private Enemy _enemy;
        [SerializeField] private float _maxDistance = 50f;
        [SerializeField] private LayerMask _playerLayerMask = -1;

        private Enemy _currentHoveredPlayer;
        private Interface_PlayerHover _playerHoverInterface;
        private Collider _myCollider;
        private Camera _mainCamera;

        // Предварительно выделенный массив для Raycast
        private RaycastHit[] _hits = new RaycastHit[2];

        public override void OnStartClient()
        {
            // Включаем этот компонент только для владельца
            enabled = IsOwner;

            if (IsOwner)
            {
                // The collider and camera are cached only for the owner, and only once the client
                // is initialized.
                if (IsClientInitialized)
                {
                    // Кэшируем коллайдер один раз
                    if (_myCollider == null)
                    {
                        // The own collider is taken from the root, so that is the only collider
                        // the ray skips.
                        _myCollider = transform.root.GetComponent<Collider>();
                    }

                    // Кэшируем камеру
                    if (_mainCamera == null)
                    {
                        _mainCamera = Camera.main;
                    }
                }
            }
            else
            {
                enabled = false;
            }
        }

        private void Start()
        {
            // The manager may not exist yet; Update keeps retrying until it does.
            _playerHoverInterface = InterfaceManager.Instance?.PlayerHover;
        }

        private void Update()
        {
            // Если интерфейс ещё не получен, пробуем получить его
            if (_playerHoverInterface == null)
            {
                _playerHoverInterface = InterfaceManager.Instance?.PlayerHover;
            }

            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
                // While there is no camera, a frame is spent caching it and no hover check runs.
                return;
            }

            if (_playerHoverInterface == null) return;

            CheckPlayerHover();
        }

        private void CheckPlayerHover()
        {
            // Луч из центра экрана
            Ray ray = _mainCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));

            // Используем предварительно выделенный массив hits и RaycastNonAlloc
            int hitCount = Physics.RaycastNonAlloc(ray, _hits, _maxDistance, _playerLayerMask);

            if (hitCount > 0)
            {
                // Each hit can override the previous one; hits come unordered, so they are sorted
                // farthest first and the nearest, processed last, decides whether info is shown.
                System.Array.Sort(_hits, 0, hitCount, System.Collections.Generic.Comparer<RaycastHit>.Create((a, b) => b.distance.CompareTo(a.distance)));
                for (int i = 0; i < hitCount; i++)
                {
                    // Пропускаем попадания по собственному коллайдеру
                    if (_hits[i].collider == _myCollider) continue;

                    Enemy enemy = _hits[i].collider.GetComponentInParent<Enemy>();
                    // Если нашли игрока своей команды, отличного от себя
                    if (enemy != null && enemy != _enemy && enemy.GetTeam() == _enemy.GetTeam())
                    {
                        _currentHoveredPlayer = enemy;
                        ShowPlayerInfo(enemy);
                    }

                    // Если попали не по союзнику (не по игроку или по противнику), скрываем интерфейс
                    else if (enemy != _enemy)
                    {
                        HidePlayerInfo();
                        _currentHoveredPlayer = null;
                    }
                }

                // Очищаем массив для следующего использования
                System.Array.Clear(_hits, 0, _hits.Length);
            }
            else
            {
                // Если ничего не попали, скрываем информацию
                HidePlayerInfo();

                // Если был наведен игрок, скрываем информацию
                if (_currentHoveredPlayer != null)
                {
                    HidePlayerInfo();
                    _currentHoveredPlayer = null;
                }
            }
        }

        private void ShowPlayerInfo(Enemy enemy)
        {
            if (_playerHoverInterface == null) return;

            // Получаем никнейм игрока
            string nickname = GetPlayerNickname(enemy);

            // Получаем информацию о здоровье
            int currentHealth = enemy.GetCurrentHealth();
            int maxHealth = enemy.GetMaxHealth();

            // Обновляем интерфейс
            _playerHoverInterface.ShowPlayerInfo(nickname, currentHealth, maxHealth);
        }

        private void HidePlayerInfo()
        {
            if (_playerHoverInterface == null) return;

            _playerHoverInterface.HidePlayerInfo();
        }

        private string GetPlayerNickname(Enemy enemy)
        {
            // Пытаемся получить никнейм через NicknameView
            NicknameView nicknameView = enemy.GetComponentInChildren<NicknameView>();
            if (nicknameView != null)
            {
                return nicknameView.Nickname.Value;
            }

            // Fallback when the player has no NicknameView in its children.
            return "Игрок"; // Fallback
        }

        private void OnDisable()
        {
            // Очистка при отключении
            if (_currentHoveredPlayer != null)
            {
                HidePlayerInfo();
                _currentHoveredPlayer = null;
            }
        }
    }
}
