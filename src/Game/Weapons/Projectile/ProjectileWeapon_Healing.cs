/*
 * Lets the healing weapon aim at allies as well as enemies. The ray hits every layer, and the
 * nearest hit that is not a body owned by the shooter's own connection becomes the target point.
 */
using Game.Enemy;
using General;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public class ProjectileWeapon_Healing : ProjectileWeapon
    {
        private RaycastHit[] _hitsColliders;
        private int _hitsCount;

        protected override void OnAwake()
        {
            base.OnAwake();
            // RaycastNonAlloc fills at most three hits, so any further hits along the ray are
            // dropped.
            _hitsColliders = new RaycastHit[3];
        }

        protected override RaycastHit OnNeedCast(Vector3 position, Ray ray)
        {
            _hitsCount = Physics.RaycastNonAlloc(ray, _hitsColliders, Mathf.Infinity, GetLayerMask(), QueryTriggerInteraction.Ignore);
            // The hits come in no order: the nearest that is not the shooter's own is the aim
            Array.Sort(_hitsColliders, 0, _hitsCount, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));

            if (_hitsCount > 0)
            {
                for (int i = 0; i < _hitsCount; i++)
                {
                    Enemy.Enemy enemy = _hitsColliders[i].collider.gameObject.GetComponentInChildren<Enemy.Enemy>();

                    if (enemy != null)
                    {
                        // Skips the shooter's own body, matched by network owner, and tries the
                        // next nearest hit.
                        if (enemy.GetNetworkObject().Owner == _enemy.GetNetworkObject().Owner)
                        {
                            Debug.Log("Shoot in i");
                            continue;
                        }

                        return _hitsColliders[i];
                    }
                    else
                    {
                        return _hitsColliders[i];
                    }
                }
            }

            // With no usable hit the buffer is cleared and default is returned, so ClientFire does
            // not shoot.
            Array.Clear(_hitsColliders, 0, _hitsColliders.Length);
            _hitsCount = 0;
            return default;
        }

        protected override LayerMask GetLayerMask()
        {
            return ~0;
        }
    }
}
