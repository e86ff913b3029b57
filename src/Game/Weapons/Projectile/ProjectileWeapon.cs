/*
 * Fires pooled projectiles with client-side prediction. The owner's ClientFire aims from the
 * camera centre, spawns its own projectile at once with no lag offset, and sends the position,
 * direction, current tick and rolled damage to ServerFire. The server caps the elapsed time,
 * clamps the damage, spawns its projectile advanced by that time, uses ammo and passes the shot on
 * to the other clients through ObserversFire. The hitscan overrides are empty.
 */
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using Game.Weapons.Shooting;
using General;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    [SelectionBase]
    public class ProjectileWeapon : WeaponShooting
    {
        [SerializeField] private Projectile _projectilePrefab;
        private const float MAX_PASSED_TIME = 0.3f;

        protected override void Attack(int damage)
        {
            ClientFire();
        }

        [Client]
        private void ClientFire()
        {
            Vector3 position = _targetStartBullet.position;
            Ray ray = _camera.ViewportPointToRay(new Vector3(.5f, .5f));
            // If the ray hits nothing, the default RaycastHit has no collider, so no shot is fired
            // and _canAttack stays as it was.
            RaycastHit hit = OnNeedCast(position, ray);

            if (hit.collider != null)
            {
                // The direction runs from the muzzle to the aimed point, not along the camera ray,
                // so the projectile heads toward what the screen centre covers.
                Vector3 direction = (hit.point - position).normalized;

                if (_networkAnimator != null)
                {
                    _networkAnimator.SetTrigger("Fire");
                }

                int damage = UnityEngine.Random.Range(_damage.x, _damage.y + 1); // the integer Range leaves out its top value

                SpawnProjectile(position, direction, 0f, damage);

                ServerFire(position, direction, base.TimeManager.Tick, damage);

                _canAttack = false;
            }
        }

        protected virtual RaycastHit OnNeedCast(Vector3 position, Ray ray)
        {
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, GetLayerMask(), QueryTriggerInteraction.Ignore))
            {
                return hit;
            }

            return default;
        }

        protected virtual LayerMask GetLayerMask()
        {
            // Every layer except the one Projectile.Initialize gives this team's projectiles: 12
            // for Blue, otherwise 13.
            return ~(1 << (_characterInfo.Value.TeamType == TeamType.Blue ? 12 : 13));
        }

        [ServerRpc]
        private void ServerFire(Vector3 position, Vector3 direction, uint tick, int damage)
        {
            const float bufferTime = 0.15f;
            float passedTime = (float)TimeManager.TimePassed(tick);
            // The server's catch-up is capped at 0.15 s, so 0.4 s of lag counts as 0.15.
            passedTime = Mathf.Min(bufferTime, passedTime);
            damage = Mathf.Clamp(damage, Mathf.Min(_damage.x, _damage.y), Mathf.Max(_damage.x, _damage.y));

            if (_networkAnimator != null)
            {
                _networkAnimator.SetTrigger("Fire");
            }

            SpawnProjectile(position, direction, passedTime, damage);
            UseServerAmmo();

            // ExcludeOwner keeps the shooter from spawning a second copy of the projectile it
            // already spawned.
            ObserversFire(position, direction, tick, damage);
        }

        private void SpawnProjectile(Vector3 position, Vector3 direction, float passedTime, int damage)
        {
            var projectile = ObjectPool.Instance.Get(_projectilePrefab.gameObject, position, Quaternion.LookRotation(direction)).GetComponent<Projectile>();
            OnSpawnMuzzleParticle();

            // The first collider under the root becomes the ignore collider, so the projectile
            // does not hit its own shooter.
            var collider = gameObject.transform.root.GetComponentInChildren<Collider>();

            if (_enemy == null)
            {
                _enemy = gameObject.transform.root.GetComponentInChildren<Game.Enemy.Enemy>();
            }

            projectile.Initialize(direction, passedTime, _characterInfo.Value.TeamType, damage, _particleConfig.Hit, _effectToApply, _enemy, collider);
        }

        [ObserversRpc(ExcludeOwner = true)]
        private void ObserversFire(Vector3 position, Vector3 direction, uint tick, int damage)
        {
            float passedTime = (float)TimeManager.TimePassed(tick);
            // Observers allow up to 0.3 s of catch-up, twice the server's cap.
            passedTime = Mathf.Min(MAX_PASSED_TIME, passedTime);

            SpawnProjectile(position, direction, passedTime, damage);
        }

        #region Override Void

        protected override void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
        }

        protected override void Server_Attack(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
        }

        protected override void Fire(PreciseTick pt, int damage, Vector3 position = default, Vector3 forward = default)
        {
        }
        #endregion
    }
}
