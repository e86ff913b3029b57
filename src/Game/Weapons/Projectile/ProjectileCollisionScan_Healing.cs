/*
 * Arcing projectile that damages enemies and heals allies. Every IEnemy it hits reaches
 * OnTargetCollision, which splits on team. Against another team the server applies damage and
 * heals the shooter by _healing if the shooter is below maximum health; against the same team the
 * server heals the target. The owning client shows the matching number and, when it is not also
 * the server, heals the shooter locally.
 */
using FishNet;
using FishNet.Object;
using Game.Enemy;
using General;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public class ProjectileCollisionScan_Healing : Projectile
    {
        [SerializeField] private int _healing;

        protected override void OnInitialize()
        {
            // These values replace the inspector's arc settings on every instance each time
            // Initialize runs.
            _useArcTrajectory = true;
            _gravity = 15f;
            _arcHeight = 3f;
        }

        protected override void OnTargetCollision(Collision collision, IEnemy enemy)
        {
            bool owner = _enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection;
            bool anotherTeam = enemy.GetTeam() != _teamType;

            if (InstanceFinder.IsClientStarted)
            {
                if (owner)
                {
                    if (anotherTeam)
                    {
                        GeneralFunc.Instance.SpawnNumber(transform.position, _damage);

                        // A host's server part below heals the shooter
                        if (!InstanceFinder.IsServerStarted && _enemy.GetCurrentHealth() < _enemy.GetMaxHealth())
                        {
                            _enemy.AddHealth(_healing, false);
                        }
                    }
                    else
                    {
                        if (owner)
                        {
                            GeneralFunc.Instance.SpawnHealthNumber(transform.position, _healing);
                        }
                    }
                }
            }

            if (InstanceFinder.IsServerStarted)
            {
                if (anotherTeam)
                {
                    DamageData data = new DamageData(_damage, _enemy.GetNetworkObject(), false);

                    enemy.ApplyDamage(data);

                    if (_enemy.GetCurrentHealth() < _enemy.GetMaxHealth())
                    {
                        _enemy.AddHealth(_healing, false);
                    }
                }
                else
                {
                    enemy.AddHealth(_healing, false);
                }
            }
        }

        /// <summary>
        /// Returning true sends allies as well as enemies to OnTargetCollision.
        /// </summary>
        protected override bool IsEnemy(IEnemy enemy)
        {
            return true;
        }

        /// <summary>
        /// Left empty so that same-layer objects are not added to the ignore list.
        /// </summary>
        protected override void OnBeforeCollision(Collision collision)
        {

        }
    }
}
