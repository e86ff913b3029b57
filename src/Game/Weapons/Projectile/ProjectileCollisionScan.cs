/*
 * On a target hit the server applies the projectile's damage with the shooter as the source, and a
 * client shows a number only if it owns the shooter.
 */
using FishNet;
using FishNet.Object;
using Game.Enemy;
using General;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public class ProjectileCollisionScan : Projectile
    {
        protected override void OnTargetCollision(Collision collision, IEnemy enemy)
        {
            if (InstanceFinder.IsClientStarted)
            {
                if (_enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection)
                {
                    GeneralFunc.Instance.SpawnNumber(transform.position, _damage);
                }
            }

            if (InstanceFinder.IsServerStarted)
            {
                DamageData data = new DamageData(_damage, _enemy.GetNetworkObject());

                enemy.ApplyDamage(data);
            }
        }
    }
}
