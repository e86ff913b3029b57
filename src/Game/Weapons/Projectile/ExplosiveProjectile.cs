/*
 * Deals area damage, shows damage numbers and pushes characters when the projectile is disposed.
 * OnDispose runs PerfomeExplosion, which gathers team-layer colliders through _overlapSettings
 * and, for each collider carrying IEnemy, scales the base damage by distance in
 * CalculateDamageByDistance. The server side applies that damage, plus a share of it back to the
 * shooter; the client side spawns damage numbers for the shooting owner and applies push forces.
 * On a host both branches run for the same collider. The gizmo callbacks draw the overlap shape
 * and the falloff radius in the editor.
 */
using FishNet;
using FishNet.Object;
using Game.Enemy;
using General;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Game.Weapons.Projectile
{
    public sealed class ExplosiveProjectile : Projectile
    {  
        [Header("Explosion Damage Settings")]
        [SerializeField] private bool _useDistanceBasedDamage = true;
        /// <summary>
        /// Falloff radius, measured from this transform to each target's transform position and
        /// separate from the overlap shape, so a collider found by the overlap whose pivot lies
        /// beyond it takes 0 damage.
        /// </summary>
        [SerializeField] private float _maxExplosionRadius = 2.8f; 
        /// <summary>
        /// Fraction of base damage kept at exactly _maxExplosionRadius; with 0.2 a target at the
        /// edge takes 20%.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _minDamageMultiplier = 0.2f;
        [SerializeField] private OverlapSettings _overlapSettings;
        [SerializeField] private float _pushForce = 10f;
        [SerializeField] private bool _usePush;

        private List<Collider> _enemies = new();
        /// <summary>
        /// Share of a target's computed damage applied to the shooter when the shooter is caught in
        /// its own blast.
        /// </summary>
        private float _damageToShooter = 0.6f;

        /// <summary>
        /// The explosion must run before the clears, because it reads the overlap results.
        /// </summary>
        protected override void OnDispose()
        {
            PerfomeExplosion();
            _enemies.Clear();
            _overlapSettings.Clear();
        }

        private void PerfomeExplosion()
        {


            // Only colliders on either team's raycast layer are collected; on failure the else
            // branch logs the position and whatever list TryFind returned.
            if (_overlapSettings.TryFind(out _enemies, GeneralFunc.Instance.Const.LayerRaycastFirstTeam | GeneralFunc.Instance.Const.LayerRaycastSecondTeam))
            {
                for(int i =0; i< _enemies.Count; i++)
                {
                    if (_enemies[i] == null)
                        continue;

                    // Colliders with no IEnemy component get neither damage nor push.
                    IEnemy enemy = _enemies[i].GetComponent<IEnemy>();
                    if (enemy == null)
                        continue;

                    // Get the push handler from the enemy
                    KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked pushHandler =
                        _enemies[i].GetComponentInChildren<KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked>();


                    // Calculate damage based on distance to this enemy
                    int actualDamage = CalculateDamageByDistance(_enemies[i].transform.position);


                    // Damage is applied only on the server; the attacker recorded in DamageData is
                    // the shooter's network object.
                    if (InstanceFinder.IsServerStarted)
                    {
                        DamageData damageData = new DamageData(actualDamage, _enemy.GetNetworkObject()); 

                        if (enemy != null)
                        {
                            // The normal-damage check and the self-damage check are independent,
                            // so one collider can pass neither, either or both.
                            if (IsEnemy(enemy))
                                enemy.ApplyDamage(damageData);

                            if (enemy == _enemy)
                            {
                                // The cast truncates: with actualDamage 30 the shooter takes 18,
                                // and with 7 it takes 4.
                                int selfDamage = (int)(actualDamage* _damageToShooter);
                                _enemy.ApplyDamage(new DamageData(selfDamage, _enemy.GetNetworkObject(), true));
                            }
                        }
                    }

                    if (InstanceFinder.IsClientStarted)
                    {
                        if (enemy != null)
                        {
                            if (IsEnemy(enemy))
                            {
                                if (_enemies[i].TryGetComponent<Enemy.Enemy>(out Enemy.Enemy enemyComponent))
                                {
                                    // A number is shown only when the target's owner differs from
                                    // the shooter's and the local connection owns the shooter, so
                                    // only the shooting player sees it.
                                    if (enemyComponent.GetNetworkObject()?.Owner != _enemy.GetNetworkObject()?.Owner)
                                    {
                                        if (_enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection)
                                        {
                                            GeneralFunc.Instance.SpawnNumber(_enemies[i].transform.position, actualDamage);
                                        }
                                    }
                                }
                 
                            }

                            // Push runs on clients for every IEnemy found, without the IsEnemy
                            // filter, and pushes away from the projectile's position.
                            if (_usePush)
                            {
                                // Apply push if available
                                if (pushHandler != null)
                                {
        
                                    // Check if enemy can be pushed if they have a state handler
                                    IStateHandler stateHandler = pushHandler.GetComponentInChildren<IStateHandler>();
                                    // With a state handler the push waits on CanMove; without one
                                    // it is applied unconditionally.
                                    if (stateHandler != null)
                                    {
                                        if (stateHandler.CanMove)
                                        {
                                            pushHandler.PushFromPoint(transform.position, _pushForce);
                                        }
                                    }
                                    else
                                    {
                                        pushHandler.PushFromPoint(transform.position, _pushForce);
                                    }
                                }
                                    
                            }

                        }

                    }
                }
            
            }
            else
            {
                Debug.Log(transform.position);
                Debug.Log("Not find | " + _enemies.Count);
                for (int i = 0; i < _enemies.Count; i++)
                {
                    if (_enemies[i] == null)
                        continue;
                    Debug.Log("Not find | " + _enemies[i].name+" | "+_enemies[i].gameObject.layer);
                }
            
            }
            
        }

        /// <summary>
        /// Calculates damage based on distance from explosion center
        /// </summary>
        private int CalculateDamageByDistance(Vector3 targetPosition)
        {
            // With falloff off every target takes full _damage, even beyond _maxExplosionRadius.
            if (!_useDistanceBasedDamage)
                return _damage;  // Use standard damage if distance-based damage is disabled

            // Calculate distance from explosion center to target
            float distance = Vector3.Distance(transform.position, targetPosition);

            // If target is outside the explosion radius, no damage
            if (distance > _maxExplosionRadius)
                return 0;

            // Calculate damage multiplier based on distance
            // -  distance = 0 (center) = 100% damage
            // -  distance = _maxExplosionRadius = _minDamageMultiplier% damage
            float normalizedDistance = distance / _maxExplosionRadius;
            // Example: radius 2.8 and a target at 1.4 give normalized 0.5, Lerp(1, 0.2, 0.5) =
            // 0.6, so a base of 50 rounds to 30.
            float damageMultiplier = Mathf.Lerp(1f, _minDamageMultiplier, normalizedDistance);

            // Apply the multiplier to base damage
            return Mathf.RoundToInt(_damage * damageMultiplier);
        }


        /// <summary>
        /// Draws the overlap shape and, with falloff on, the falloff radius as a red wire sphere;
        /// OnDrawGizmosSelected repeats the same drawing.
        /// </summary>
        private void OnDrawGizmos()
        {
            _overlapSettings.TryDrawGizmos();

            if (_useDistanceBasedDamage)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, _maxExplosionRadius);
            }
        }
        private void OnDrawGizmosSelected()
        {
            _overlapSettings.TryDrawGizmos();

            if (_useDistanceBasedDamage)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, _maxExplosionRadius);
            }
        }

    }
}
