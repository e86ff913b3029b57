/*
 * Runs a melee swing in two halves. On the owning client, PerfomeAttack clears the attack flag,
 * fires the animator trigger, checks the overlap area for a target on the opposing layer, rolls
 * damage and plays audio; a hit calls the empty local Attack and the Server_Attack RPC, and a miss
 * spawns a decal. The server repeats the overlap query itself, clamps the client's damage, applies
 * it to each Enemy found through the overlap callback and sends a damage number to the attacker's
 * owner.
 */
using FishNet.Object;
using FishNet.Transporting;
using Game.Enemy;
using General;
using System;
using UnityEngine;

namespace Game.Weapons.Melee
{
    public class WeaponMelee : Weapon
    {
        [SerializeField] private OverlapSettings _overlapSettings;

        public override void PerfomeAttack()
        {
            if (IsOwner)
            {
                if (CanAttack())
                {
                    SetCanAttack(false);

                    if (_networkAnimator != null)
                    {
                        _networkAnimator.SetTrigger("Fire");
                    }
                    if (_overlapSettings == null)
                    {
                        Debug.LogError("OverlapSettings is null! Please assign it in the inspector.");
                        return;
                    }

                    // A Blue character searches layer bit 13 and any other team bit 12;
                    // Server_Attack rebuilds the same mask on its side.
                    int layer = 1 << (_characterInfo.Value.TeamType == TeamType.Blue ? 13 : 12);
                    bool enemyFinded = _overlapSettings.TryFindEnemy((LayerMask)layer);

                    int damage = UnityEngine.Random.Range(_damage.x, _damage.y + 1); // the integer Range leaves out its top value

                    PlayFireAudio();
                    if (enemyFinded)
                    {
                        Attack(damage);
                        Server_Attack(damage);
                    }
                    else
                    {
                        SpawnDecal(_overlapSettings.GetDistance() * 3);
                    }
                }
            }
        }

        [Client]
        protected override void Attack(int damage)
        {
        }

        [ServerRpc]
        private void Server_Attack(int damage = 0)
        {
            if (_overlapSettings == null)
            {
                Debug.LogError("OverlapSettings is null in Server_Attack!");
                return;
            }

            // The client picks the roll, so the server clamps it into the configured range;
            // Min/Max keep the range valid even if x exceeds y, e.g. range (10, 5) with 99 sent
            // gives 10.
            damage = Mathf.Clamp(damage, Mathf.Min(_damage.x, _damage.y), Mathf.Max(_damage.x, _damage.y));

            int layer = 1 << (_characterInfo.Value.TeamType == TeamType.Blue ? 13 : 12);
            bool enemyFinded = _overlapSettings.TryFindEnemy((LayerMask)layer);
            Debug.Log(IsServerInitialized);
            if (_networkAnimator != null)
            {
                _networkAnimator.SetTrigger("Fire");
            }

            _overlapSettings.Attack(null, enemy =>
            {
                if (enemy.transform.root.TryGetComponent(out Game.Enemy.Enemy enemyComponent))
                {
                    DamageData data = new DamageData();
                    NetworkObject neto = gameObject.transform.root.GetComponent<NetworkObject>();

                    if (_enemy != null)
                    {
                        data.EnemyObject = _enemy.GetNetworkObject();
                    }
                    else
                    {
                        // Without a cached _enemy, the first Enemy under this weapon's root
                        // NetworkObject is used as the damage source.
                        data.EnemyObject = neto.GetComponentInChildren<Game.Enemy.Enemy>().GetNetworkObject();
                        Debug.Log(data.EnemyObject);
                    }

                    data.Damage = damage;

                    enemyComponent.ApplyDamage(data);

                    // The number goes only to the connection that owns this weapon's root, shown
                    // at the hit position.
                    Target_SpawnNumber(neto.Owner, enemy.position, damage);
                }
            }, true);
        }
    }
}
