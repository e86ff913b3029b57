/*
 * Heals a teammate with a beam that locks onto the same-team target hit by the base ray in OnHit,
 * then keeps checking range and line of sight while healing it on a fixed interval. Two loops
 * started in OnEnable drive it: one rechecks the lock every _raycastInterval, the other sends a
 * heal every _interfvalHealing. The lock lives in _enemyMember and _isHealingActive, which OnHit,
 * both handlers, EndAttack and RpcUpdateHealingState all read or write; the server pushes its copy
 * to clients. Update makes the particle and its force field follow the locked target each frame.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Enemy;
using General;
using General.Interface;
using UnityEngine;
using UnityEngine.Serialization;
using FishNet.Connection;
using FishNet.Object;

namespace Game.Weapons.Shooting.Raycast
{
    //Этот класс является лучом Heal
    public sealed class RaycastGun_HealingRay : RaycastGun
    {
        [SerializeField] private float _healingMaxDistance = 10f; //Максимальное расстояние для лечения
        /// <summary>
        /// Health added per tick by Server_Heal, and the number shown by SpawnHealthNumber on the
        /// owner's screen.
        /// </summary>
        [SerializeField] private int _healingValue;

        [SerializeField] private float _raycastInterval = 0.1f; //Интервал между raycast-проверками
        [SerializeField] private float _interfvalHealing = 1f; //Интервал между healing-проверками
        [SerializeField] private ParticleSystem _healingParticle; //Particle для лечения
        [SerializeField] private ParticleSystemForceField _healingParticleForceFieldTarget; //Цели на которые направляется партикл
        [SerializeField] private Vector3 _addablePositionEnemy = new Vector3(0, 1, 0); //Добавляемая позиция только для таргета который создается в мире игры
        private Coroutine _raycastCoroutine = null; //Корутина для raycast-проверок
        private Coroutine _healingCoroutine = null; //Корутина для healing-проверок
        /// <summary>
        /// While true, both ranges in UpdateRaycastDistance widen, and Update plays the beam.
        /// </summary>
        private bool _isHealingActive = false;
        /// <summary>
        /// Null means no lock; OnHit only stores a target whose team matches the shooter's.
        /// </summary>
        private Enemy.Enemy _enemyMember;

        private RaycastHit[] _hits = new RaycastHit[5];

        /// <summary>
        /// Sets both the base ray length and the lock-break limit to 10 while locked and to 8
        /// otherwise, overwriting the serialized _healingMaxDistance from Start onward.
        /// </summary>
        private void UpdateRaycastDistance()
        {
            _distance = _isHealingActive ? 10f : 8f;
            _healingMaxDistance = _isHealingActive ? 10f : 8f;
        }

        /// <summary>
        /// The first check runs one interval after starting (0.1 s by default), then repeats until
        /// stopped.
        /// </summary>
        private IEnumerator RaycastCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_raycastInterval);
                RaycastHandler();
            }
        }

        private IEnumerator HealingCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_interfvalHealing);
                HealingHandler();
            }
        }

        protected override void PlayAudio()
        {
            if (_fireAudio != null && !_fireAudio.isPlaying)
            {
                _fireAudio.PlayOneShot(_fireClip, _fireVolume);
            }
        }

        /// <summary>
        /// The null checks keep a repeated enable from starting a second copy of either loop;
        /// OnDisable clears the handles so the next enable starts them again.
        /// </summary>
        private void OnEnable()
        {
            if (_raycastCoroutine == null)
            {
                _raycastCoroutine = StartCoroutine(RaycastCoroutine());
            }

            if (_healingCoroutine == null)
            {
                _healingCoroutine = StartCoroutine(HealingCoroutine());
            }
        }

        /// <summary>
        /// The flag is left as is; after re-enabling, the first RaycastHandler sees no target and
        /// clears it.
        /// </summary>
        private void OnDisable()
        {

            if (_enemyMember != null)
            {
                _enemyMember = null;
            }

            if (_raycastCoroutine != null)
            {
                StopCoroutine(_raycastCoroutine);
            }

            if (_healingCoroutine != null)
            {
                StopCoroutine(_healingCoroutine);
            }

            _raycastCoroutine = null;
            _healingCoroutine = null;
        }

        private void Start()
        {
            if (_healingParticle != null)
            {
                _healingParticle.Stop();
            }

            // Detached so Update can place it at the target in world space without it following
            // the gun, which is also why OnDestroy removes it separately.
            _healingParticleForceFieldTarget.transform.parent = null;
            UpdateRaycastDistance();
        }

        public void OnDestroy()
        {
            if (_healingParticleForceFieldTarget != null)
            {
                Destroy(_healingParticleForceFieldTarget.gameObject);
            }
        }

        /// <summary>
        /// Runs every frame on every peer: while locked the particle sits at the muzzle and the
        /// force field at the target plus _addablePositionEnemy (one unit up by default), pulling
        /// the particles toward the ally.
        /// </summary>
        private void Update()
        {
            if (_isHealingActive && _enemyMember != null && _healingParticle != null)
            {
                if (!_healingParticle.isPlaying)
                {
                    _healingParticle.Play();
                }

                _healingParticle.transform.position = _muzzle.position;

                if (_healingParticleForceFieldTarget != null)
                {
                    _healingParticleForceFieldTarget.transform.position = _enemyMember.transform.position + _addablePositionEnemy;
                }
            }
            else
            {
                _healingParticle?.Stop();
                _fireAudio?.Stop();
            }
        }

        /// <summary>
        /// Breaks the lock when the target is farther than _healingMaxDistance, or when a ray from
        /// the muzzle toward the nearest point on the target's collider first hits another object;
        /// on the server each break is sent to clients.
        /// </summary>
        private void RaycastHandler()
        {
            if (_enemyMember == null)
            {
                if (_isHealingActive)
                {
                    _isHealingActive = false;

                    if (IsServerInitialized)
                    {
                        RpcUpdateHealingState(false, null);
                    }
                }
                return;
            }

            // Every layer except 12 and 13 is tested.
            LayerMask layerToCast = ~((1 << 12) | (1 << 13));
            Vector3 muzzlePosition = _muzzle.position;

            // Measured to the target's pivot, not its collider: with a limit of 10, a pivot 10.5
            // units away breaks the lock.
            float distance = Vector3.Distance(muzzlePosition, _enemyMember.transform.position);
            Debug.Log($"Distance: {distance}, HealingMaxDistance: {_healingMaxDistance}, RaycastDistance: {_distance}, IsHealingActive: {_isHealingActive}");

            if (distance > _healingMaxDistance)
            {
                Debug.Log("Distance invoke - союзник слишком далеко");
                _enemyMember = null;
                _isHealingActive = false;
                UpdateRaycastDistance();

                if (IsServerInitialized)
                {
                    RpcUpdateHealingState(false, null);
                }

                return;
            }

            // Without a Collider the line-of-sight test is skipped, so only range can break the
            // lock.
            var enemyCollider = _enemyMember.GetComponent<Collider>();
            if (enemyCollider == null)
            {
                return;
            }

            var closestPoint = enemyCollider.ClosestPoint(muzzlePosition);
            Vector3 directionToEnemy = (closestPoint - muzzlePosition).normalized;

            // Triggers are ignored, so only solid colliders can interrupt the beam.
            bool hasHit = Physics.Raycast(muzzlePosition, directionToEnemy, out RaycastHit hit, distance, layerToCast, QueryTriggerInteraction.Ignore);


            Debug.DrawLine(muzzlePosition, closestPoint, Color.red, 10f);
            if (hasHit && hit.collider != null)
            {
                Debug.Log("Hit obstacle: " + hit.collider.gameObject.name);
                // Only the target's own GameObject counts as clear, so a hit on a collider on one
                // of its children also breaks the lock.
                if (hit.collider.gameObject != _enemyMember.gameObject)
                {
                    OnObstacleDetected();
                }
            }
        }

        private void OnObstacleDetected()
        {
            Debug.Log("Raycast в стену - прерываем луч");
            _enemyMember = null;
            _isHealingActive = false;
            UpdateRaycastDistance();

            if (IsServerInitialized)
            {
                RpcUpdateHealingState(false, null);
            }
        }

        /// <summary>
        /// Blue inverts the second-team constant, other teams the first-team one; the base ray then
        /// tests every layer outside that constant.
        /// </summary>
        protected override LayerMask GetLayerToCast()
        {
            return ~(_characterInfo.Value.TeamType == TeamType.Blue ? GeneralFunc.Instance.Const.LayerRaycastSecondTeam : GeneralFunc.Instance.Const.LayerRaycastFirstTeam);
        }

        protected override void UseAmmo()
        {
            InterfaceManager.Instance?.MainGame.Ammo.Set();
        }

        // The ray uses no ammo: its counter stays hidden from the spawn on
        public override void UpdateAmmoUi()
        {
            UseAmmo();
        }

        /// <summary>
        /// Clears the lock locally at once, then asks the server to send the cleared state to
        /// clients; that RPC excludes the server, so the server's copy is left to its own handlers.
        /// </summary>
        public override void EndAttack()
        {
            _enemyMember = null;
            _isHealingActive = false;
            UpdateRaycastDistance();
            Server_UpdateHealingState(false, null);
        }

        /// <summary>
        /// Only the owner sends the heal, so each tick heals once however many peers run this loop.
        /// </summary>
        private void HealingHandler()
        {
            if (_enemyMember != null)
            {
                if (base.IsOwner)
                {
                    Server_Heal(_enemyMember);
                }

                if (base.IsOwner)
                {
                    GeneralFunc.Instance.SpawnHealthNumber(_enemyMember.transform.position, _healingValue);
                }
            }
        }

        // The server heals by its own copy of the ray's value
        [ServerRpc]
        private void Server_Heal(Enemy.Enemy target)
        {
            if (target != null)
            {
                target.AddHealth(_healingValue, true);
            }
        }

        /// <summary>
        /// Lets the owner route a state change through the server to the other clients.
        /// </summary>
        [ServerRpc]
        private void Server_UpdateHealingState(bool isActive, Enemy.Enemy target)
        {
            RpcUpdateHealingState(isActive, target);
        }

        /// <summary>
        /// Ignores hits beyond range, a different target while already locked, the shooter's own
        /// root, the current target, and non-allies; an ally with no competing lock becomes the
        /// target. Example: locked on A, the ray hits ally B, and the first check returns with the
        /// lock still on A.
        /// </summary>
        protected override void OnHit(RaycastHit hit, int damage)
        {
            if (hit.distance > _healingMaxDistance)
            {
                Debug.Log($"Hit distance {hit.distance} exceeds healing max distance {_healingMaxDistance}");
                return;
            }

            var enemy = hit.transform.GetComponentInChildren<Enemy.Enemy>();

            // False when nothing was hit, since a null team never equals a value.
            bool isAlly = (enemy?.GetTeam() == _characterInfo.Value.TeamType);

            if (_isHealingActive && _enemyMember != null && enemy != null && enemy != _enemyMember)
            {
                Debug.Log("Enemy is same enemy");
                return;
            }
            if (enemy != null && enemy.transform.gameObject == transform.root.gameObject)
            {
                return;
            }
            else if (enemy == _enemyMember)
            {
                Debug.Log("Enemy is same");
                return;
            }

            else if (enemy != null && isAlly)
            {
                Debug.Log("OnHit5");
                _enemyMember = enemy;
                _isHealingActive = true;
                UpdateRaycastDistance();

                // Only the server broadcasts; elsewhere the lock is set locally.
                if (base.IsServerInitialized)
                {
                    RpcUpdateHealingState(true, enemy);
                }

                return;
            }
        }

        /// <summary>
        /// Runs on clients only, overwriting their lock with the server's; a stop silences audio
        /// and particle at once instead of waiting for Update.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void RpcUpdateHealingState(bool isActive, Enemy.Enemy target)
        {
            _isHealingActive = isActive;
            _enemyMember = target;
            UpdateRaycastDistance();

            if (!isActive)
            {
                _fireAudio.Stop();
                _healingParticle.Stop();
            }
            else
            {
                _healingParticle.Play();
            }
        }
    }
}
