/*
 * A spinning networked pickup that gives health or ammo to a character that touches it, then
 * either hides until it respawns or despawns. The server handles the trigger, checks the synced
 * _isPickup flag and applies the effect in OnPickUp. It then sends Observer_OnPickUp to clients,
 * which pause the spin, hide the mesh and play the sound only for the collecting player's
 * connection. Only clients build the rotation tween. With respawn on, a server timer clears the
 * flag and Observer_Respawn shows the mesh and restarts the spin.
 */
using DG.Tweening;
using FishNet;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using General.Interface;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Items
{
    [SelectionBase]
    [RequireComponent(typeof(Rigidbody))]
    public class PickupItem : NetworkBehaviour
    {
        [SerializeField] private PickupItemType _itemType;
        [SerializeField] private int _value = 0;
        [SerializeField] private GameObject _mesh;

        [SerializeField] private AudioSource _audioSource;
        /// <summary>
        /// When x equals y, as in the default, Random.Range returns that value, so the pitch is
        /// fixed.
        /// </summary>
        [SerializeField] private Vector2 _pitch = new Vector2(.5f, .5f);
        [SerializeField] private float _volume = 0.5f;

        [SerializeField] private bool _isRespawn;
        [SerializeField] private float _timeToRespawn = 60f;
        /// <summary>
        /// The server sets this on collection and clears it on respawn, and while it is true
        /// further triggers are ignored.
        /// </summary>
        [AllowMutableSyncType][SerializeField] public SyncVar<bool> _isPickup = new SyncVar<bool>();
        private Tween _tween;

        public override void Awake()
        {
            base.Awake();

            InitTween();
            AudioSourcePicking();
        }
        private void OnEnable()
        {
            if (IsClientStarted)
            {
                // OnDisable kills the tween, so enabling again on a client builds a new one before
                // restarting it.
                InitTween();

                _mesh.SetActive(true);
                _tween.Restart();
            }
        }
        private void OnDisable()
        {
            _tween?.Kill(false);
        }
        private void OnDestory()
        {
            _tween?.Kill(false);
        }

        private void InitTween()
        {
            // The server returns here without a tween, so _tween can stay null on it.
            if (IsServerStarted)
                return;

            float duraction = 5;
            // Turns the mesh a full 360 degrees about local Y every 5 seconds, looping without end
            // (-1) at constant speed.
            _tween = _mesh.transform.DOLocalRotate(new Vector3(0, 360, 0), duraction, RotateMode.FastBeyond360)
                .SetLoops(-1, LoopType.Restart)
                .SetEase(Ease.Linear);
        }

        void TEST()
        {
            Debug.Log(_tween);
            _tween.Restart();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsServerInitialized)
                return;

            WeaponHandler weaponHandler = other.transform.root.GetComponentInChildren<WeaponHandler>();

            // Ignores touches while _isPickup is set, so nothing more is given until a respawn
            // clears it.
            if (weaponHandler == null || _isPickup.Value)
            {
                return;
            }
            Server_Pickup(weaponHandler);
        }

        [Server]
        void Server_Pickup(WeaponHandler weaponHandler)
        {
            var enemy = weaponHandler.transform.root.GetComponentInChildren<Enemy.Enemy>();
            if (enemy == null) { return; }

            OnPickUp(enemy, weaponHandler);
        }

        [Server]
        private void OnPickUp(Enemy.Enemy enemy, IWeaponHandler weaponHandler)
        {
            if (enemy == null)
                return;

            // Health stops here when the character is already full and ammo when the weapon is
            // full, and in both cases the item stays available. A type with no case here is still
            // consumed, with no effect.
            switch (_itemType)
            {
                case PickupItemType.Health:
                    bool status = OnPickUpHealth(enemy);
                    if (!status) return;
                    break;
                case PickupItemType.Ammo:
                    if (weaponHandler.IsFullAmmo()) return;
                    OnPickUpAmmo(weaponHandler);
                    break;
            }

            _isPickup.Value = true;
            Observer_OnPickUp(enemy.Owner);
            if (_isRespawn)
            {
                // The server hides its own mesh here, because the observer calls below exclude it.
                _mesh.SetActive(false);
                // MstTimer runs the callback after _timeToRespawn seconds (60 by default).
                MstTimer.WaitForSeconds(_timeToRespawn, () =>
                {
                    _mesh.SetActive(true);
                    _isPickup.Value = false;
                    Observer_Respawn();
                });
            }
            else
            {
                // Without respawn the networked object is despawned for all clients.
                base.Despawn(gameObject);
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnPickUp(NetworkConnection connection)
        {
            _tween?.Pause();
            if (_isRespawn)
                _mesh.SetActive(false);

            // Compares the collecting character's owner with this client's connection, so only
            // that player hears the sound.
            var local = connection == InstanceFinder.ClientManager.Connection;
            if (local)
            {
                if (InterfaceManager.Instance.Setting.SoundVolume > 0)
                {
                    // A missing AudioSource skips the sound only; the mesh and tween were already
                    // handled above.
                    if (_audioSource == null)
                    {
                        return;
                    }

                    _audioSource.pitch = Random.Range(_pitch.x, _pitch.y);
                    _audioSource.PlayOneShot(_audioSource.clip, _volume * InterfaceManager.Instance.Setting.SoundVolume);
                }
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_Respawn()
        {
            _mesh.SetActive(true);
            _tween?.Restart();
        }

        void OnPickUpAmmo(IWeaponHandler weaponHandler)
        {
            if (weaponHandler.IsFullAmmo())
            {
                return;
            }
            // Ammo goes to the handler's owner connection, which only a NetworkBehaviour provides.
            NetworkBehaviour networkBehaviour = weaponHandler as NetworkBehaviour;
            if (networkBehaviour != null)
            {
                weaponHandler.OnlyServer_AddAmmo(networkBehaviour.Owner, _value);
            }
        }
        bool OnPickUpHealth(IEnemy enemy)
        {
            int maxHealth = enemy.GetMaxHealth();
            int health = enemy.GetCurrentHealth();
            if (health < maxHealth)
            {
                // _value is a percentage of max health, truncated: with max 150 and _value 25, the
                // amount is (int)37.5 = 37.
                int amount = (int)(maxHealth * (_value / 100f));
                enemy.AddHealth(amount, false);
                // Returning true tells OnPickUp to consume the item; false leaves it for another
                // touch.
                return true;
            }
            else
                return false;
        }
        void AudioSourcePicking()
        {
            if (_audioSource != null)
            {
                _audioSource.volume = _volume;
            }
        }
    }
}
