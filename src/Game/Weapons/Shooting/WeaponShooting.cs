/*
 * Base class for weapons that use ammo, tracking a loaded clip and a reserve. On the owner,
 * PerfomeAttack checks CanAttack, rolls the damage, splits it across _shotCount pellets with one
 * Attack call each, then spends ammo once and sets the cooldown. The server keeps its own clip
 * count through UseServerAmmo. A reload starts in PrepareReload and asks the server, which works
 * out the new counts from its copy. The server then broadcasts them through Observers_Reload,
 * which also runs on the server. IsReloading stays set until OnReloadEnd or FullReload clears it,
 * which happens at once when there is no network animator. Muzzle and hit particles are relayed
 * through the server to the other observers.
 */
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using General;
using static General.Interface.Interface_MainGame;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Weapons.Shooting
{
    public abstract class WeaponShooting : Weapon
    {
        /// <summary>
        /// The reserve that reloads draw from. It is capped at MaxAmmo.
        /// </summary>
        public int CurrentAmmo { get; protected set; }
        public int CurrentClip { get; protected set; }

        public bool IsReloading { get; private set; }
        [field: SerializeField] public int MaxAmmo { get; private set; } = 120;
        
        [SerializeField] protected float _spreadFactor = 1f;

        [SerializeField] protected Transform _muzzle;
        [SerializeField] protected ParticleSystem _muzzleParticle;

        [SerializeField] protected Transform _targetStartBullet;

        /// <summary>
        /// Pellets per trigger pull. Damage and the damage range are divided by it, so it must stay
        /// above zero.
        /// </summary>
        [SerializeField] protected int _shotCount = 1;

        [SerializeField] protected bool _useSpread;

        [SerializeField] protected int _ammoPerShot = 1;

        [SerializeField] protected int _clipSize = 30;
        /// <summary>
        /// Caps how many rounds a single reload can move into the clip.
        /// </summary>
        [SerializeField] protected int _maxReloadAmount = 30;

        protected Interface_Ammo _ammoInterface;
        
        protected Transform _targetMuzzle;

        /// <summary>
        /// Counts the pellets this server has received, so that ammo is spent once per full shot.
        /// </summary>
        private int _serverPellets;
        
        private void OnEnable()
        {
            // A weapon that was disabled while reloading comes back able to fire.
            IsReloading = false;
        }

        protected override void OnAwake()
        {
            CurrentAmmo = MaxAmmo;

            // RaycastGun_Fire keeps whatever CurrentClip already holds. Every other type starts
            // with a full clip.
            if (this is not Raycast.RaycastGun_Fire)
            {
                CurrentClip = _clipSize;
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            if (IsOwner)
            {
                var m = _camera.gameObject.transform.GetChild(0);

                if (m != null)
                {
                    _targetMuzzle = m;
                }
                else
                {
                    Debug.LogError("No target muzzle found");
                }
                
                // Refreshes the ammo display 0.2 seconds later, and skips it if the object has
                // been deactivated by then.
                MstTimer.WaitForSeconds(0.2f, () => { if (gameObject.activeSelf) UpdateAmmoUi(); });
            }
        }

        /// <summary>
        /// For the owner, this replaces the camera-child muzzle with the main camera's transform. A
        /// null interface makes UpdateAmmoUi do nothing.
        /// </summary>
        public void Init(Interface_Ammo ammoInterface = null)
        {
            if (IsOwner)
            {
                _targetMuzzle = Camera.main.transform;
            }
            
            _ammoInterface = ammoInterface;
        }

        public override void PerfomeAttack()
        {
            if (IsOwner)
            {
                if (!CanAttack())
                {
                    return;
                }

                // Passes if either the clip or the reserve has rounds. This matters for subclasses
                // whose CanAttack does not check the clip.
                if (CurrentAmmo <= 0 && CurrentClip <= 0)
                {
                    return;
                }

                OnSpawnMuzzleParticle();
                
                var damage = Random.Range(_damage.x, _damage.y + 1); // the integer Range leaves out its top value

                // Integer division drops the remainder. For example, 25 damage over 8 pellets
                // gives 3 each, so 24 in total.
                var damagePerShot = damage / _shotCount;

                for (var index = 0; index < _shotCount; index++)
                {
                    Attack(damagePerShot);
                }

                // Ammo is spent once per trigger pull, not once per pellet.
                UseAmmo();

                PlayFireAudio();

                _nextFireTime = Time.time + _fireRate;
            }
        }

        protected override Vector2Int GetDamageRange()
        {
            // Divides the range per pellet, for example (10,20) with 3 pellets gives (3,6).
            return new Vector2Int(_damage.x / _shotCount, _damage.y / _shotCount);
        }

        public virtual bool NeedReload()
        {
            return CurrentClip <= 0;
        }
        public override bool CanAttack()
        {
            return !IsReloading && CurrentClip > 0 && Time.time >= _nextFireTime && _canAttack && _canUseWeapon;
        }

        /// <summary>
        /// Returns false if the clip is full, the reserve is empty, the weapon is unusable, or the
        /// reload cap leaves no room.
        /// </summary>
        public bool CanReload()
        {
            if (CurrentClip >= _clipSize || CurrentAmmo <= 0 || !_canUseWeapon)
            {
                return false;
            }

            var clipLeft = Mathf.Min(_maxReloadAmount, _clipSize - CurrentClip);

            if (clipLeft <= 0)
            {
                return false;
            }

            return CurrentAmmo > 0;
        }

        protected virtual void UseAmmo()
        {
            // For example, a clip of 1 with _ammoPerShot at 2 is clamped to 0.
            CurrentClip = Mathf.Clamp(CurrentClip - _ammoPerShot, 0, _clipSize);
            UpdateAmmoUi();
        }

        protected override void Fire(PreciseTick pt, int damage, Vector3 position = default, Vector3 forward = default)
        {
            base.Fire(pt, damage, position, forward);
            UseServerAmmo();
        }

        // The server's copy of the clip uses the ammo of each shot it is sent (once for all of a shot's pellets); its reload counts from it
        protected void UseServerAmmo()
        {
            // On a host, the owner's UseAmmo already lowered the clip, so owners are skipped here.
            // With 8 pellets, every 8th pellet lowers the clip.
            if (IsServerInitialized && !IsOwner && ++_serverPellets % _shotCount == 0)
            {
                CurrentClip = Mathf.Clamp(CurrentClip - _ammoPerShot, 0, _clipSize);
            }
        }

        public virtual void PrepareReload()
        {
            // Repeated calls during a reload do nothing.
            if (IsReloading)
            {
                return;
            }
            
            IsReloading = true;
            
            EndAttack();

            if (_networkAnimator != null)
            {
                _networkAnimator.SetTrigger("Reload");
            }
            
            Server_Reload();
        }
        
        // The server reloads from its own copy of the clip and the reserve
        [ServerRpc]
        private void Server_Reload()
        {   
            IsReloading = true;
          
            // For example, clip 5 of 30, a cap of 30 and a reserve of 10 give clipLeft 25 and
            // amount 10, so the clip becomes 15 and the reserve 0.
            var clipLeft = Mathf.Min(_maxReloadAmount, _clipSize - CurrentClip);
            var amount = Mathf.Min(clipLeft, CurrentAmmo);
            
            var newCurrentClip = CurrentClip + amount;
            var newCurrentAmmo = CurrentAmmo - amount;

            Observers_Reload(newCurrentClip, newCurrentAmmo);
        }
        
        public void OnReloadEnd()
        {
            IsReloading = false;

            UpdateAmmoUi();
        }
        
        /// <summary>
        ///     Full reload
        /// </summary>
        public void FullReload()
        {
            IsReloading = false;
            
            CurrentClip = _clipSize;
            CurrentAmmo = MaxAmmo;

            UpdateAmmoUi();
        }
        
        [ObserversRpc(RunLocally = true)]
        private void Observers_Reload(int newCurrentClip, int newCurrentAmmo)
        {
            // RunLocally means the server applies these values too, not just the clients.
            CurrentClip = newCurrentClip;
            CurrentAmmo = newCurrentAmmo;
            
            if (IsOwner)
            {
                // Without an animator the reload ends at once. Otherwise IsReloading stays set
                // until OnReloadEnd is called.
                if (_networkAnimator == null)
                {
                    OnReloadEnd();   
                }
            }
        }
        
        [Client]
        public virtual void UpdateAmmoUi()
        {
            if (IsClientStarted && _ammoInterface != null)
            {
                if (IsOwner)
                {
                    // Only the owner's display is updated.
                    _ammoInterface.Set(CurrentClip, CurrentAmmo);
                }
            }
        }

        [ServerRpc]
        protected void Server_SpawnHitParticle(Vector3 normal, Vector3 point)
        {
            Observers_SpawnHitParticle(normal, point);
        }

        /// <summary>
        /// The owner already spawned this particle locally, so it is excluded.
        /// </summary>
        [ObserversRpc(RunLocally = true, ExcludeServer = true, ExcludeOwner = true)]
        private void Observers_SpawnHitParticle(Vector3 normal, Vector3 point)
        {
            SpawnHitParticle(normal, point);
        }

        protected void SpawnHitParticle(Vector3 normal, Vector3 point)
        {
            if (_particleConfig != null && _particleConfig.Hit != null)
            {
                // Unity's null check also catches an object that has been destroyed.
                if (_particleConfig.Hit.gameObject == null)
                {
                    Debug.LogWarning("Hit particle GameObject is null or destroyed");
                    return;
                }
            
                // The particle faces along the surface normal.
                var rotation = Quaternion.LookRotation(normal);
                ObjectPool.Instance.Get(_particleConfig.Hit.gameObject, point, rotation);
            }
        }
        
        [ServerRpc]
        protected void Server_SpawnMuzzleParticle()
        {
            Observers_SpawnMuzzleParticle();
        }

        [ObserversRpc(RunLocally = false, ExcludeServer = true, ExcludeOwner = true)]
        private void Observers_SpawnMuzzleParticle()
        {
            PlayMuzzleParticle();
        }

        protected void PlayMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                _muzzleParticle.Play();
            }
        }

        /// <summary>
        /// The default only plays the flash locally. RaycastGun also relays it through the server.
        /// </summary>
        protected virtual void OnSpawnMuzzleParticle()
        {
            PlayMuzzleParticle();
        }

        public void AddAmmo(int ammoPersent, bool updateUi = true)
        {
            // Adds a percentage of MaxAmmo, with the fraction truncated. With MaxAmmo 120, 33
            // percent gives 39.6, which becomes 39. A reserve of 100 plus 30 is clamped to 120.
            var newAmmo = (int)(MaxAmmo * (ammoPersent / 100f));

            CurrentAmmo = Mathf.Clamp(CurrentAmmo + newAmmo, 0, MaxAmmo);
            
            if (updateUi)
            {
                UpdateAmmoUi();
            }
        }
    }
}
