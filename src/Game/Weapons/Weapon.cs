/*
 * Provides the networked base for weapons, splitting an attack between the owning client, the
 * server and the other observers. The owner calls PerfomeAttack, whose Attack fires locally with
 * no tick and sends Server_Attack with the last packet tick; the server clamps the damage into
 * GetDamageRange, fires with collider rollback when it is not the owner, and relays through
 * ObserversFire to the remaining clients. Fire wraps the overridable OnFire in that rollback and
 * triggers the animator. CanAttack combines _nextFireTime, _canAttack and _canUseWeapon, and
 * Attack clears _canAttack until OnAttackEnd or SetCanAttack restores it. Fire audio, hit effects
 * and decals travel the same owner-to-server-to-observers route.
 */
using DG.Tweening;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using Game.Enemy.Effects;
using General;
using General.Interface;
using UnityEngine;

namespace Game.Weapons
{
    public abstract class Weapon : NetworkBehaviour
    {
        [field:SerializeField] public Transform PointLeftHand { get; private set; }
        [field: SerializeField] public Transform PointRightHand { get; private set; }


        [SerializeField] protected float _firePitch = 1.0f;
        [SerializeField] protected float _fireVolume = 0.5f;

        [SerializeField] protected float _fireRate = 0.1f;
        [SerializeField] protected FishNet.Component.Animating.NetworkAnimator _networkAnimator;

        /// <summary>
        /// Read as a damage range; Server_Attack takes the min and max of its components, so their
        /// order does not matter.
        /// </summary>
        [SerializeField] protected Vector2Int _damage;
        [SerializeField] protected WeaponParticleConfig _particleConfig;
        [SerializeField] private InterfaceConfigInfo _interfaceConfig;
        [SerializeField] protected AudioClip _fireClip;
        [SerializeField] protected EffectType _effectToApply;
        [SerializeField] protected int _effectValue;
        [SerializeField] protected float _effectDuration;

        /// <summary>
        /// Synced team info; OnStartServer replaces its value with _characterInfoMember, and Init
        /// writes the team type into both.
        /// </summary>
        public readonly SyncVar<Interface_ChoseCharacter.CharacterInfo> _characterInfo = new();
        private Interface_ChoseCharacter.CharacterInfo _characterInfoMember = new();

        public InterfaceConfigInfo InterfaceConfig { get => _interfaceConfig; }
        protected IEnemy _enemy;

        protected Camera _camera;

        protected AudioSource _fireAudio;

        protected float _nextFireTime;

        protected bool _canAttack = true;
        protected bool _canUseWeapon = true;

        /// <summary>
        /// Publishes the member object as the synced value, so a team type already written into it
        /// by Init is carried over.
        /// </summary>
        public override void OnStartServer()
        {
            _characterInfo.Value = _characterInfoMember;
        }

        public override void OnStartClient()
        {
            // Only the owner caches the main camera, so SpawnDecal, which raycasts from it, works
            // only on the owning client.
            if (base.IsOwner)
            {
                _camera = Camera.main;
            }
        }


        [TargetRpc]
        protected void Target_SpawnNumber(NetworkConnection conn, Vector3 position, int damage)
        {
            // Spawns the damage number only when the target connection is this client.
            if (conn.IsLocalClient)
            {
                GeneralFunc.Instance.SpawnNumber(position, damage);
            }
        }


        public override void Awake()
        {
            base.Awake();
            OnAwake();
        }

        protected virtual void OnAwake()
        {

        }

        /// <summary>
        /// Stores the shooter reference used for effects and by subclasses, and the audio source
        /// every fire sound plays through.
        /// </summary>
        public void Init(Interface_ChoseCharacter.CharacterInfo characterInfo, IEnemy enemy, AudioSource audio)
        {
            _characterInfoMember.TeamType = characterInfo.TeamType;
            _characterInfo.Value.TeamType = _characterInfoMember.TeamType;
            _enemy = enemy;
            _fireAudio = audio;
        }

        [Client]
        protected virtual void PlayFireAudio()
        {
            // The RPC is sent only when this client has both a source and a clip, while the
            // observer side checks only the source.
            if (_fireAudio != null && _fireClip !=null)
            {               
                Server_PlayFireAudio();
            }
        }

        [ServerRpc]
        protected void Server_PlayFireAudio()
        {
            Observer_PlayFireAudio();  // Server rebroadcast
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        protected void Observer_PlayFireAudio()
        {
            if (_fireAudio != null)
            {
                // If InterfaceManager.Instance is null the lifted comparison is false and nothing
                // plays; with _fireVolume 0.5 and SoundVolume 0.8 the source volume becomes 0.4.
                if (InterfaceManager.Instance?.Setting.SoundVolume > 0)
                {
                    _fireAudio.pitch = _firePitch;
                    _fireAudio.volume = _fireVolume * InterfaceManager.Instance.Setting.SoundVolume;

                    PlayAudio();
                }
                
            }
        }

        protected virtual void PlayAudio()
        {
            // PlayOneShot scales by _fireVolume again, so the example above plays at 0.4 × 0.5 =
            // 0.2.
            _fireAudio.PlayOneShot(_fireClip, _fireVolume);
        }

        [Client]
        public virtual void PerfomeAttack()
        {
            if (base.IsOwner)
            {
                // The requested damage is always 0 here; the server clamps it into the weapon's
                // range, so the real value is decided there.
                Attack(0);
                PlayFireAudio();
            }
        }

        protected virtual void Attack(int damage)
        {
            Fire(default(PreciseTick), damage, default(Vector3), default(Vector3));
            // The local fire uses a default tick because only the server rolls back; the server
            // receives the tick of the last packet so it can rewind colliders to what this client
            // saw.
            Server_Attack(base.TimeManager.GetPreciseTick(FishNet.Managing.Timing.TickType.LastPacketTick), default(Vector3), default(Vector3), damage);
            // Stays false until OnAttackEnd or SetCanAttack(true), blocking CanAttack in between.
            _canAttack = false;

        }

        public virtual bool CanAttack()
        {
            return Time.time >= _nextFireTime && _canAttack && _canUseWeapon;
        }

        public void SetCanAttack(bool canAttack)
        {
            _canAttack = canAttack;
        }

        public virtual void OnAttackEnd()
        {
            _canAttack = true;
            _canUseWeapon = true;
        }

        #region ReplicateMethods
        [ServerRpc]
        protected virtual void Server_Attack(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
            // The damage stays within the server's own copy of the weapon's range
            Vector2Int range = GetDamageRange();
            // Example: range (10, 20) or (20, 10) turns the owner's 0 into 10; a zero range always
            // yields 0.
            damage = Mathf.Clamp(damage, Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));

            // A host owner already fired in Attack, so firing again here would hit twice.
            if (!IsOwner)
            {
                Fire(pt, damage, position, forward);
            }
            ObserversFire(damage, position, forward);
            
        }

        /// <summary>The damage one call of Server_Attack may deal.</summary>
        protected virtual Vector2Int GetDamageRange()
        {
            return _damage;
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserversFire(int damage, Vector3 position, Vector3 forward)
        {
            // The owner already fired locally, so this keeps each remote client to a single Fire.
            if (IsOwner)
                return;
            Fire(default(PreciseTick), damage, position, forward);
        }
        protected virtual void Fire(PreciseTick pt, int damage, Vector3 position = default, Vector3 forward = default)
        {
            bool isServer = false;
            if (IsServerInitialized)
            {
                isServer = true;
            }
            if (isServer)
            {
                // Colliders are rewound before OnFire and restored after it, so hits are tested
                // against positions at the client's tick; Return must follow every Rollback.
                RollbackManager.Rollback(pt, FishNet.Component.ColliderRollback.RollbackPhysicsType.Physics, false);
            }
            OnFire(pt, position, forward, damage);
 
            if (_networkAnimator != null)
            {
                _networkAnimator?.SetTrigger("Fire");
            }
            if (isServer)
            {
                RollbackManager.Return();
            }

        }
        #endregion

        public virtual void RightMouseDown()
        {

        }

        public virtual void RightMouseUp()
        {

        }
        public virtual void ResetRightMouse()
        {

        }

        public virtual void EndAttack()
        {
            
        
            
        }

        public virtual void OnCanUseWeapon()
        {
            _canUseWeapon = true;
        }

        protected virtual void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage = 0)
        {
            
        }

        protected virtual void OnHit(RaycastHit hit, int damage)
        {
            
        }

        [Server]
        protected void Server_ApplyEffect(RaycastHit hit)
        {
            if (_effectToApply == EffectType.None)
                return;

            // The effect target is searched under the hit object's root, while the invoker is the
            // Enemy found under this weapon's own root; nothing registers unless both exist.
            EffectHandler effectHandler = hit.transform.root.GetComponentInChildren<EffectHandler>();
            Enemy.Enemy enemy = base.gameObject.transform.root.GetComponentInChildren<Enemy.Enemy>();

            if (effectHandler != null)
            {
                Effect effect = GetEffect();
                if (effect != null)
                {
                    if (enemy != null)
                    {
                        effect.EnemyWhoInvoke = enemy.GetNetworkObject();
                        EffectInfo info = new EffectInfo()
                        {
                            Main = effect,
                            Object = enemy.GetNetworkObject()
                        };

                        effectHandler.Register(info);
                    }
                   
                }
            }




        }

        /// <summary>
        /// Client-side twin of Server_ApplyEffect that uses the shooter passed to Init as the
        /// invoker instead of searching the weapon's root.
        /// </summary>
        protected virtual void Client_ApplyEffect(RaycastHit hit)
        {
            if (_effectToApply == EffectType.None)
                return;

            EffectHandler effectHandler = hit.transform.root.GetComponentInChildren<EffectHandler>();   


            if (effectHandler != null)
            {
                Effect effect = GetEffect();
                if (effect != null)
                {
                    if (_enemy != null)
                    {
                        EffectInfo info = new EffectInfo()
                        {
                            Main = effect,
                            Object = _enemy.GetNetworkObject()
                        };

                        effectHandler.Register(info);
                    }

                }
            }
        }

        /// <summary>
        /// Builds a fresh effect on each call, so every registration gets its own instance; only
        /// Burning yields an effect.
        /// </summary>
        protected Effect GetEffect()
        {
            switch (_effectToApply)
            {
                case EffectType.None:
                    return null;
                case EffectType.Burning:
                    return new EffectBurning(_effectValue, _effectDuration);
            }
            return null;
        }

        protected void SpawnDecal(float maxDistanceCast)
        {
            bool decalIsValid = _particleConfig != null && _particleConfig.HitDecal != null;

            // If the decal is valid
            if (decalIsValid)
            {

                Vector3 startPosition = _camera.transform.position;
                Vector3 bulletDirection = _camera.transform.forward;
                Ray ray = new Ray(startPosition, bulletDirection);

                // The mask hits every layer except 12 and 13, and the raycast also ignores
                // triggers.
                int rayHitMask = ~((1 << 12) | (1 << 13));

                bool isHit = Physics.Raycast(ray, out RaycastHit hit, maxDistanceCast, rayHitMask, QueryTriggerInteraction.Ignore);
                if (isHit)
                {
                    Debug.DrawRay(startPosition, bulletDirection * maxDistanceCast, Color.red, 10);

                    // Rotation
                    Vector3 normal = hit.normal;

                    // Position
                    Vector3 position = hit.point + normal * 0.01f;

                    // The point is lifted 0.01 along the normal so the decal sits on the surface,
                    // and LookRotation(normal) faces it outward.
                    Server_SpawnDecal(position, normal);
                }

            }


        }

        [ServerRpc]
        private void Server_SpawnDecal(Vector3 position, Vector3 normal)
        {
            // The server spawns its own decal and then relays to observers excluding the server,
            // so a host gets one decal and each remote client one.
            ObjectPool.Instance.Get(_particleConfig.HitDecal.gameObject, position, Quaternion.LookRotation(normal));
            Observers_SpawnDecal(position, normal);
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observers_SpawnDecal(Vector3 position, Vector3 normal)
        {
            ObjectPool.Instance.Get(_particleConfig.HitDecal.gameObject, position, Quaternion.LookRotation(normal));
        }
    }
}
