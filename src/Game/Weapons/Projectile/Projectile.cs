/*
 * Moves one pooled projectile from launch to disposal. Initialize must run after it is taken from
 * the pool: it stores direction, team, damage, hit particle, effect and source, puts the object on
 * a team layer and turns off collisions with the shooter's collider. Update then moves it along a
 * straight line or a parabola. OnCollisionEnter calls OnBeforeCollision, then OnTargetCollision or
 * OnOtherCollision, then OnAnyCollision. Dispose returns the object to ObjectPool once per
 * activation, at the moment set by _disposeType.
 */
using FishNet;
using Game.Enemy;
using Game.Weapons.Shooting;
using General;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    [SelectionBase]
    [RequireComponent(typeof(Rigidbody))]
    public abstract class Projectile : MonoBehaviour
    {
        [SerializeField] private float _moveRate = 10f;
        [SerializeField] private ProjectileDisposeType _disposeType;
        [SerializeField] protected Rigidbody _rigidbody;

        [Header("Дуговая траектория")]
        [SerializeField] protected bool _useArcTrajectory = false;
        [SerializeField] protected float _gravity = 9.81f;
        [SerializeField] protected float _arcHeight = 2f;

        private Vector3 _direction;
        protected int _damage;
        private float _passedTime = 0f;
        protected TeamType _teamType;
        /// <summary>
        /// Records each collider passed to Physics.IgnoreCollision so OnDisable can switch those
        /// pairs back on; otherwise a reused pooled instance would still pass through them.
        /// </summary>
        private List<Collider> _ignoredColliders = new List<Collider>();
        /// <summary>
        /// Set by Dispose so that it and later collisions in the same activation are skipped;
        /// OnEnable resets it.
        /// </summary>
        private bool _isContact;
        private ParticleSystem _particleOnDestroy;
        private EffectType _effectToApply;
        protected IEnemy _enemy;
        private Collider _ignoreCollider;

        private Vector3 _initialPosition;
        private float _flightTime = 0f;
        private Vector3 _initialVelocity;

        public void Initialize(Vector3 direction, float passedTime, TeamType teamType, int damage, ParticleSystem particle, EffectType effectToApply, IEnemy enemy, Collider ignoreCollider = null)
        {
            // A Blue projectile goes on layer 12 and any other team's on 13; OnBeforeCollision
            // compares contacts against this layer.
            int layer = (teamType == TeamType.Blue) ? 12 : 13;
            _direction = direction;
            _passedTime = passedTime;
            _teamType = teamType;
            _damage = damage;
            _particleOnDestroy = particle;
            _effectToApply = effectToApply;
            _enemy = enemy;
            gameObject.layer = layer;
            _ignoreCollider = ignoreCollider;
            AddIgnoredCollider(_ignoreCollider);

            // Инициализация дуговой траектории
            if (_useArcTrajectory)
            {
                _initialPosition = transform.position;
                // The arc's launch velocity is direction times _moveRate, and MoveWithArc measures
                // all motion from _initialPosition.
                _initialVelocity = _direction * _moveRate;
                _flightTime = 0f;
            }

            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        private void OnEnable()
        {
            _isContact = false;
        }

        private void OnDisable()
        {
            ClearAllIgnoredCollisions();
        }

        private void ClearAllIgnoredCollisions()
        {
            Collider thisCollider = _rigidbody.GetComponent<Collider>();

            if (thisCollider != null)
            {
                // Восстанавливаем коллизии со всеми игнорируемыми коллайдерами
                foreach (var ignoredCollider in _ignoredColliders)
                {
                    if (ignoredCollider != null)
                    {
                        Physics.IgnoreCollision(ignoredCollider, thisCollider, false);
                    }
                }
            }
            // Очищаем список игнорируемых коллайдеров
            _ignoredColliders.Clear();
        }

        private void Update()
        {
            Move();
        }

        private void Move()
        {
            if (_useArcTrajectory)
            {
                MoveWithArc();
            }
            else
            {
                MoveLinear();
            }
        }

        private void MoveLinear()
        {
            float deltaTime = Time.deltaTime;
            float additionalDistance = 0f;

            if (_passedTime > 0f)
            {
                // Lag catch-up: each frame adds 8% of the remaining _passedTime to the step, and
                // once half a frame or less is left it adds the rest in full. E.g. _passedTime
                // 0.1, deltaTime 0.016, _moveRate 10: changeRate 0.008 leaves 0.092, so the step
                // is 10 × (0.016 + 0.008) = 0.24 units instead of 0.16.
                float changeRate = _passedTime * 0.08f;
                _passedTime -= changeRate;

                if (_passedTime <= deltaTime / 2f)
                {
                    changeRate += _passedTime;
                    _passedTime = 0f;
                }

                additionalDistance = changeRate;
            }

            transform.position += (_direction * (_moveRate * (deltaTime + additionalDistance)));
        }

        private void MoveWithArc()
        {
            float deltaTime = Time.deltaTime;

            // Обновляем время полета
            _flightTime += deltaTime;

            // Рассчитываем новую позицию по параболической траектории
            Vector3 horizontalMovement = _initialVelocity * _flightTime;
            // Position comes in closed form from the total flight time, not by adding steps, so
            // frame rate adds no drift. E.g. initial velocity (0, 6, 8), _gravity 9.81, t = 0.5:
            // height 3 − 1.23 ≈ 1.77, forward 4.
            float verticalMovement = (_initialVelocity.y * _flightTime) - (0.5f * _gravity * _flightTime * _flightTime);

            Vector3 newPosition = _initialPosition + new Vector3(horizontalMovement.x, verticalMovement, horizontalMovement.z);

            // _direction follows the last frame's step, so it points along the current heading on
            // the curve.
            _direction = (newPosition - transform.position).normalized;

            transform.position = newPosition;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (_isContact)
            {
                return;
            }
            // A contact with the shooter's collider is dropped before any hook runs.
            if (_ignoreCollider != null && collision.collider == _ignoreCollider)
            {
                return;
            }

            OnBeforeCollision(collision);

            var enemy = collision.gameObject.GetComponent<IEnemy>();

            if (enemy != null && IsEnemy(enemy))
            {
                OnTargetCollision(collision, enemy);

                if (_disposeType == ProjectileDisposeType.OnTargetCollision)
                {
                    // With OnTargetCollision disposal only target hits dispose. OnAnyCollision
                    // still runs afterwards, and the _isContact guard makes any second Dispose
                    // call return at once.
                    Dispose(collision);
                }
            }
            else
            {
                OnOtherCollision(collision);
            }

            OnAnyCollision(collision);

            if (_disposeType == ProjectileDisposeType.OnAnyCollision)
            {
                Dispose(collision);
            }
        }

        protected void AddIgnoredCollider(Collider collider)
        {
            if (collider != null)
            {
                Physics.IgnoreCollision(_rigidbody.GetComponent<Collider>(), collider, true);
                _ignoredColliders.Add(collider);
            }
        }

        protected virtual bool IsEnemy(IEnemy enemy)
        {
            // A target counts as hostile if it has no team or a team different from this
            // projectile's.
            return enemy?.GetTeam() == TeamType.None || enemy?.GetTeam() != _teamType;
        }

        protected virtual void Dispose(Collision collision = null)
        {
            if (_isContact) return;
            _isContact = true;

            OnDispose();

            _direction = Vector3.zero;

            if (InstanceFinder.IsClientStarted)
            {
                if (_particleOnDestroy != null)
                {
                    // With a collision the particle spawns at the first contact point facing its
                    // normal; without one it spawns at the projectile's own position.
                    Vector3 normal = (collision != null) ? collision.contacts[0].normal : Vector3.zero;
                    Vector3 pos = (collision != null) ? collision.contacts[0].point : transform.position;
                    Quaternion particleRotation = Quaternion.LookRotation(normal);
                    ObjectPool.Instance.Get(_particleOnDestroy.gameObject, pos, particleRotation);
                }
            }

            ObjectPool.Instance.Return(gameObject, _rigidbody);
        }

        protected virtual void OnBeforeCollision(Collision collision)
        {
            // Another object on the same layer, such as a same-team projectile, goes on the ignore
            // list so later contacts with it are skipped; this contact still runs through the rest
            // of OnCollisionEnter.
            if (collision.gameObject.layer == gameObject.layer)
            {
                if (InstanceFinder.IsServerStarted)
                {
                    Debug.Log("Add ignored collider | " + gameObject.name + "  " + collision.gameObject.name + " | " + gameObject.layer.ToString() + " " + collision.gameObject.layer.ToString());
                }
                AddIgnoredCollider(collision.gameObject.GetComponent<Collider>());
            }
        }

        protected LayerMask GetCollidableLayersForLayer(int layerIndex)
        {
            LayerMask collidableLayers = 0;

            // Sets one bit for each of the 32 layers that the physics layer matrix lets layerIndex
            // collide with.
            for (int otherLayer = 0; otherLayer < 32; otherLayer++)
            {
                if (!Physics.GetIgnoreLayerCollision(layerIndex, otherLayer))
                {
                    collidableLayers |= (1 << otherLayer);
                }
            }
            return collidableLayers;
        }

        protected virtual void OnTargetCollision(Collision collision, IEnemy enemy)
        {
        }

        protected virtual void OnOtherCollision(Collision collision)
        {
        }

        protected virtual void OnAnyCollision(Collision collision)
        {
        }

        protected virtual void OnDispose()
        {
        }
    }
}
