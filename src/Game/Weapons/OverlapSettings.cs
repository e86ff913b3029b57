/*
 * Runs a box or sphere physics overlap placed relative to a configurable transform, and keeps the
 * hit colliders in a fixed 32-slot buffer with a count. TryFindEnemy or TryFind fills that shared
 * buffer; Attack then walks the cached hits without querying again, so it acts on whatever the
 * last query found until Clear resets it. A hit is accepted when its root object has an IEnemy
 * and, if obstacles are considered, no wall-layer geometry lies between the start point and the
 * hit. The same shape settings also draw editor gizmos and give a rough reach value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using Game.Enemy;
using General;
using UnityEngine;

namespace Game.Weapons
{
    [Serializable]
    public class OverlapSettings
    {
        [SerializeField] private Transform _overlapStartPoint;
        [SerializeField] private OverlapType _overlapType;

        [SerializeField] private Vector3 _boxSize = Vector3.one;
        [SerializeField] private float _sphereRadius = 1;

        [SerializeField] private Vector3 _offset;

        [SerializeField] private bool _considerObstacle = true;

        [SerializeField] private bool _useAddableLayer;
        [SerializeField] private LayerMask _addableLayer;

        [SerializeField] private Color _gizmosColor = Color.red;

        /// <summary>
        /// Number of valid entries in _overlapResults from the last query; slots beyond it may hold
        /// stale colliders, and any hits beyond the 32 buffer slots are not returned.
        /// </summary>
        private int _overlapResultsCount;
        private readonly Collider[] _overlapResults = new Collider[32];
        [field: SerializeField] public DrawGizmosType DrawGizmosType { get; private set; }

        /// <summary>
        /// Acts on the colliders cached by the latest TryFindEnemy or TryFind call; with
        /// needReturnForFirst, it stops after the first hit that passed every check and fired its
        /// callbacks.
        /// </summary>
        public void Attack(Action<Transform> onClientSuccess = null, Action<Transform> onServerSuccess = null,
            bool needReturnForFirst = false)
        {
            for (var i = 0; i < _overlapResultsCount; i++)
            {
                if (!_overlapResults[i].transform.root.TryGetComponent(out IEnemy enemy))
                {
                    Debug.Log("Enemy is null");
                    continue;
                }

                if (_considerObstacle)
                {
                    var startPoint = _overlapStartPoint.position;
                    var targetPoint = _overlapResults[i].transform.position;

                    // The line runs to the hit transform's pivot, not to the nearest surface
                    // point, and any wall-layer hit along it counts as blocked.
                    if (Physics.Linecast(startPoint, targetPoint, (int)GeneralFunc.Instance.Const.WallLayer) && _considerObstacle)
                    {
                        Debug.Log("Obstacle: " + _overlapResults[i].transform.root.name);
                        continue;
                    }
                }

                // The server and client checks are independent, so a host running both gets both
                // callbacks for the same target.
                if (InstanceFinder.IsServerStarted)
                    onServerSuccess?.Invoke(_overlapResults[i].transform);

                if (InstanceFinder.IsClientStarted)
                    onClientSuccess?.Invoke(_overlapResults[i].transform);

                if (needReturnForFirst) break;
            }
        }

        public bool TryFindEnemy(LayerMask layerMask)
        {
            if (_overlapStartPoint == null)
            {
                Debug.LogError("OverlapStartPoint is null! Please assign it in the inspector.");
                return false;
            }

            // The offset is in the start point's local space, so it follows the point's rotation
            // and scale; an offset of (0, 0, 1) centres the shape one local unit in front of the
            // point.
            var position = _overlapStartPoint.TransformPoint(_offset);

            _overlapResultsCount = _overlapType switch {
                OverlapType.Box => OverlapBox(position, layerMask),
                OverlapType.Sphere => OverlapSphere(position, layerMask),
                _ => throw new ArgumentOutOfRangeException(nameof(_overlapType)),
            };

            return _overlapResultsCount > 0;
        }

        public bool TryFind(out List<Collider> enemies, LayerMask layerMask)
        {
            enemies = new List<Collider>();

            if (_overlapStartPoint == null)
            {
                Debug.LogError("OverlapStartPoint is null! Please assign it in the inspector.");
                return false;
            }

            var position = _overlapStartPoint.TransformPoint(_offset);

            _overlapResultsCount = _overlapType switch {
                OverlapType.Box => OverlapBox(position, layerMask),
                OverlapType.Sphere => OverlapSphere(position, layerMask),
                _ => throw new ArgumentOutOfRangeException(nameof(_overlapType)),
            };

            // Copies the valid entries into a new list, so later queries that overwrite the shared
            // buffer do not change what the caller received.
            enemies = _overlapResults.Take(_overlapResultsCount).ToList();

            return _overlapResultsCount > 0;
        }

        private int OverlapBox(Vector3 position, LayerMask layerMask)
        {
            // The extra layer is ORed into a local copy of the mask, so the caller's mask is left
            // unchanged.
            if (_useAddableLayer) layerMask |= _addableLayer;

            // OverlapBoxNonAlloc expects half extents, which is why the full _boxSize is halved;
            // the box takes the start point's rotation, and trigger colliders are ignored.
            return Physics.OverlapBoxNonAlloc(position, _boxSize / 2f, _overlapResults, _overlapStartPoint.rotation, layerMask,
                QueryTriggerInteraction.Ignore);
        }

        private int OverlapSphere(Vector3 position, LayerMask layerMask)
        {
            if (_useAddableLayer) layerMask |= _addableLayer;

            return Physics.OverlapSphereNonAlloc(position, _sphereRadius, _overlapResults, layerMask,
                QueryTriggerInteraction.Ignore);
        }

        public void Clear()
        {
            _overlapResultsCount = 0;
            // Nulling the slots releases the collider references, not only the count.
            Array.Clear(_overlapResults, 0, _overlapResults.Length);
        }

        public void TryDrawGizmos()
        {
            if (_overlapStartPoint == null) return;

            // Drawing in the start point's local space makes _offset and the shape line up with
            // where the query is placed.
            Gizmos.matrix = _overlapStartPoint.localToWorldMatrix;
            Gizmos.color = _gizmosColor;

            switch (_overlapType)
            {
                case OverlapType.Box:
                    Gizmos.DrawCube(_offset, _boxSize);
                    break;
                case OverlapType.Sphere:
                    Gizmos.DrawSphere(_offset, _sphereRadius);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_overlapType));
            }
        }

        /// <summary>
        /// Adds the shape's size to the forward offset: a box 2 wide with offset x 0.5 gives 2.5,
        /// and a sphere of radius 1 with the same offset gives 1.5.
        /// </summary>
        public float GetDistance()
        {
            return _overlapType switch {
                OverlapType.Box => _boxSize.x + _offset.x,
                OverlapType.Sphere => _sphereRadius + _offset.x,
                _ => throw new ArgumentOutOfRangeException(nameof(_overlapType)),
            };
        }
    }
}
