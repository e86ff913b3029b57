/*
 * Fires hitscan shots for a networked gun and handles what each hit does. A shot starts from the
 * camera position and direction, which random spread can tilt, and is cast as a ray or a box. The
 * cast goes against every layer except the shooter's team layer, and can stop at the first hit or
 * collect many. Each hit goes through OnHit, which acts on both sides: on a client it sends a
 * pooled trail to the hit point, and on the server it damages an IEnemy when the teams allow it.
 * The trail coroutine spawns the hit particle when it lands, and the owner also relays that
 * particle through the server to the other players. Both multi casts write into one shared hit
 * buffer.
 */
using System;
using System.Collections;
using DG.Tweening;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using Game.Enemy;
using General;
using Sequence = DG.Tweening.Sequence;
using Random = UnityEngine.Random;

namespace Game.Weapons.Shooting.Raycast
{
    using UnityEngine;

    [SelectionBase]
    public class RaycastGun : WeaponShooting
    {
        /// <summary>
        /// Maximum cast length, shared by all four cast modes.
        /// </summary>
        [SerializeField] protected float _distance = Mathf.Infinity;

        [SerializeField] protected TrailRenderer _trail;
        [SerializeField] protected RaycastType _raycastType;
        [SerializeField] protected CastType _castType;

        /// <summary>
        /// Full size of the box. The casts pass half of it, because Unity takes half extents.
        /// </summary>
        [SerializeField] protected Vector3 _boxCastSize = Vector3.one;

        /// <summary>
        /// Moves a pooled trail from the bullet start point to the hit point over trail.time
        /// seconds, then spawns the hit particle and hands the trail back to the pool. For example,
        /// if trail.time is 0.1, each frame adds deltaTime / 0.1 to the progress, so at 60 fps the
        /// trail lands in about six frames.
        /// </summary>
        protected IEnumerator SpawnTrail(TrailRenderer trail, RaycastHit hit)
        {
            if (trail == null || trail.gameObject == null)
            {
                yield break;
            }

            var time = 0f;

            // The start point is read once, so the trail keeps its path even if the gun moves
            // during the flight.
            var startPosition = _targetStartBullet.position;

            // The trail is checked every frame because the pooled object can be destroyed while
            // the coroutine is still running.
            while (time < 1.0f && trail != null && trail.gameObject != null)
            {
                trail.transform.position = Vector3.Lerp(startPosition, hit.point, time);

                time += Time.deltaTime / trail.time;

                yield return null;
            }

            if (trail != null && trail.gameObject != null)
            {
                // The last Lerp step stops below 1, so the trail is snapped onto the exact hit
                // point here.
                trail.transform.position = hit.point;

                SpawnHitParticle(hit.normal, hit.point);

                // OTHER PLAYERS
                if (IsOwner)
                {
                    // Only the owner relays the particle. The observers call leaves out the owner
                    // and the server, so the owner does not see it twice.
                    Server_SpawnHitParticle(hit.normal, hit.point);
                }

                // Returns the trail with its own time value, and passes a callback that turns the
                // renderer off.
                ObjectPool.Instance.Return(trail.gameObject, trail.time, () =>
                {
                    trail.enabled = false;
                });
            }
        }

        protected override void Attack(int damage)
        {
            // The shot runs locally right away with an empty tick. The same camera origin and
            // direction go to the server, stamped with the last packet tick.
            Fire(new PreciseTick(), damage, _camera.transform.position, _camera.transform.forward);
            Server_Attack(TimeManager.GetPreciseTick(TickType.LastPacketTick), _camera.transform.position,
                _camera.transform.forward, damage);
        }

        protected override void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
            // With spread, a random offset is added to the direction and the result is normalized.
            // For example, forward (0,0,1) plus (0.03,-0.02,0.01) gives (0.03,-0.02,1.01), which
            // points slightly off the axis once normalized.
            var forwardToAdd = forward;

            if (_useSpread)
            {
                var spreadCalculated = CalculateSpread();

                forwardToAdd += spreadCalculated;
                forwardToAdd.Normalize();
            }

            var ray = new Ray(position, forwardToAdd);

            var layerMask = GetLayerToCast();

            switch (_castType)
            {
                case CastType.Ray:
                    switch (_raycastType)
                    {
                        case RaycastType.Mono:
                            RaycastSingle(ray, damage, layerMask);
                            break;
                        case RaycastType.Multi:
                            RaycastMulti(ray, damage, layerMask);
                            break;
                    }

                    break;
                case CastType.Box:
                    // The box is turned to face the muzzle, while it sweeps along the ray
                    // direction.
                    var rotation = Quaternion.LookRotation(_muzzle.forward);

                    switch (_raycastType)
                    {
                        case RaycastType.Mono:
                            BoxCastSingle(ray, rotation, damage, layerMask);
                            break;
                        case RaycastType.Multi:
                            BoxCastMulti(ray, rotation, damage, layerMask);
                            break;
                    }

                    break;
            }
        }

        protected virtual LayerMask GetLayerToCast()
        {
            // Blue uses the first-team layer and every other team, None included, uses the second.
            // The mask is then inverted, so the cast hits everything except the shooter's own team
            // layer.
            var layerToCast = _characterInfo.Value.TeamType == TeamType.Blue
                ? GeneralFunc.Instance.Const.LayerRaycastFirstTeam
                : GeneralFunc.Instance.Const.LayerRaycastSecondTeam;

            layerToCast = ~layerToCast;

            return layerToCast;
        }

        private void BoxCastSingle(Ray ray, Quaternion rotation, int damage, LayerMask layerMask)
        {
            if (Physics.BoxCast(ray.origin, _boxCastSize / 2, ray.direction, out var hit, rotation, _distance,
                    layerMask, QueryTriggerInteraction.Ignore))
            {
                OnHit(hit, damage);
            }
        }

        /// <summary>
        /// Shared by BoxCastMulti and RaycastMulti. A cast reports at most 32 hits, and only the
        /// first count entries are read.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[32];

        private void BoxCastMulti(Ray ray, Quaternion rotation, int damage, LayerMask layerMask)
        {
            var count = Physics.BoxCastNonAlloc(ray.origin, _boxCastSize / 2, ray.direction, _hits, rotation, _distance,
                layerMask, QueryTriggerInteraction.Ignore);

            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    var hit = _hits[i];

                    OnHit(hit, damage);
                }
            }
        }

        private void RaycastSingle(Ray ray, int damage, LayerMask layerMask)
        {
            // Only the nearest hit is processed. Trigger colliders are ignored.
            if (Physics.Raycast(ray, out var hit, _distance, layerMask, QueryTriggerInteraction.Ignore))
            {
                OnHit(hit, damage);
            }
        }

        protected virtual void RaycastMulti(Ray ray, int damage, LayerMask layerMask)
        {
            var count = Physics.RaycastNonAlloc(ray, _hits,_distance, layerMask,
                QueryTriggerInteraction.Ignore);

            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    var hit = _hits[i];
                    OnHit(hit, damage);
                }
            }

            // Clears the shared buffer after the hits have been handled.
            Array.Clear(_hits, 0, _hits.Length);
        }

        protected override void OnHit(RaycastHit hit, int damage)
        {
            // Searches from the root of the hit object, so a hit on any child collider finds the
            // character's IEnemy. A hit on the root counts as well.
            var enemy = hit.transform.root.GetComponentInChildren<IEnemy>();

            // Damage is allowed when there is no enemy, when the enemy's team is None, or when its
            // team differs from the shooter's. A Blue shooter hitting a Blue enemy gets false.
            var allowDamage = enemy == null || enemy.GetTeam() == TeamType.None ||
                              enemy.GetTeam() != _characterInfo.Value.TeamType;

            // The client and server blocks are separate ifs, so on a host both of them run for the
            // same hit.
            if (IsClientInitialized)
            {
                if (_trail != null)
                {
                    var trailObj = ObjectPool.Instance.Get(_trail.gameObject, _targetStartBullet.position,
                        Quaternion.identity);

                    if (trailObj != null)
                    {
                        var trail = trailObj.GetComponent<TrailRenderer>();

                        if (trail != null)
                        {
                            trail.enabled = true;
                            
                            // Unity cannot start a coroutine on an inactive object, so the trail
                            // is only animated while this gun is active.
                            if (gameObject.activeSelf)
                            {
                                StartCoroutine(SpawnTrail(trail, hit));
                            }
                        }
                    }
                }

                if (enemy != null)
                {
                    if (allowDamage)
                    {
                        Client_ApplyEffect(hit);
                    }
                }
            }

            if (IsServerInitialized)
            {
                if (enemy != null)
                {
                    // Damage is skipped when the enemy's GetInstance() equals this weapon's
                    // instance ID.
                    if (enemy.GetInstance() != GetInstanceID() && allowDamage)
                    {
                        // The attacker is taken from _enemy if it is set, and otherwise from an
                        // Enemy on this object's root. If neither is found, the default DamageData
                        // is sent as it is.
                        var damageData = new DamageData();

                        if (_enemy != null)
                        {
                            damageData = new DamageData(damage, _enemy.GetNetworkObject());
                        }
                        else if (gameObject.transform.root.TryGetComponent(out Game.Enemy.Enemy rootEnemy))
                        {
                            damageData = new DamageData(damage, rootEnemy.GetNetworkObject());
                        }

                        // Sends the damage number only to the owning client, using the value
                        // stored in damageData.
                        Target_SpawnNumber(Owner, hit.point, damageData.Damage);

                        Server_ApplyEffect(hit);

                        enemy.ApplyDamage(damageData);
                    }
                }
            }
        }

        protected override void OnSpawnMuzzleParticle()
        {
            // Plays the muzzle flash here and asks the server to play it for everyone else.
            PlayMuzzleParticle();
            Server_SpawnMuzzleParticle();
        }

        /// <summary>
        /// Each axis is drawn independently from the range minus to plus _spreadFactor.
        /// </summary>
        private Vector3 CalculateSpread()
        {
            return new Vector3
            {
                x = Random.Range(-_spreadFactor, _spreadFactor),
                y = Random.Range(-_spreadFactor, _spreadFactor),
                z = Random.Range(-_spreadFactor, _spreadFactor)
            };
        }
    }
}
