// Stand-in for Kinematic Character Controller (KinematicCharacterController): the motor, a capsule moved each fixed step
// by its character's velocity, sliding along what it hits, climbing low steps and probing for the ground below.
using System;
using KinematicCharacterController.Examples;
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround, IsStableOnGround;
        internal Vector3 GroundNormal;
        internal Rigidbody GroundBody;
    }

    [RequireComponent(typeof(CapsuleCollider))]
    public class KinematicCharacterMotor : MonoBehaviour
    {
        const float Skin = 0.01f, ProbeHalfHeight = 0.01f, StepHeight = 0.3f, SnapDistance = 0.3f, UngroundTime = 0.1f;
        static readonly float MinStableUp = Mathf.Cos(60f * Mathf.Deg2Rad);
        static readonly RaycastHit[] Hits = new RaycastHit[32];
        [NonSerialized] internal ExampleCharacterController Controller;
        [NonSerialized] CapsuleCollider _capsule;
        [NonSerialized] Vector3 _velocity, _lastPosition;
        [NonSerialized] float _ungroundTimer;

        [field: NonSerialized] public CharacterGroundingReport GroundingStatus { get; private set; }
        public Vector3 Velocity => _velocity;
        CapsuleCollider Capsule => _capsule ? _capsule : _capsule = GetComponent<CapsuleCollider>();
        /// <summary>Whether this peer moves the character (the networked motor: only its owner's).</summary>
        internal virtual bool Simulated => true;

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            Capsule.radius = radius;
            Capsule.height = height;
            Capsule.center = new Vector3(0f, yOffset, 0f);
        }

        public void RotateCharacter(Quaternion rotation) => transform.rotation = rotation;

        /// <summary>Leaves the ground (a jump or a push): no probing or snapping for a moment.</summary>
        internal void ForceUnground() => _ungroundTimer = UngroundTime;

        void Awake() => _lastPosition = transform.position;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (!Simulated || !Controller)
            {
                // Moved by someone else (the owner's transform arriving): velocity and ground as observed.
                _velocity = (transform.position - _lastPosition) / dt;
                _lastPosition = transform.position;
                ProbeGround(false);
                return;
            }
            CharacterGroundingReport ground = GroundingStatus;
            if (ground.IsStableOnGround) _velocity = Vector3.ProjectOnPlane(_velocity, ground.GroundNormal);
            _ungroundTimer -= dt;
            Controller.UpdateVelocity(ref _velocity, dt);
            bool stable = ground.IsStableOnGround && _ungroundTimer <= 0f;
            Vector3 delta = _velocity * dt;
            if (stable && ground.GroundBody) delta += ground.GroundBody.velocity * dt;
            Vector3 vertical = Vector3.Project(delta, Vector3.up);
            Slide(delta - vertical, stable ? StepHeight : 0f);
            Slide(vertical, 0f);
            ProbeGround(true);
            _lastPosition = transform.position;
        }

        /// <summary>Moves by delta, stopping short of what the box of the capsule hits (its lowest step ignored) and sliding along it.</summary>
        void Slide(Vector3 delta, float step)
        {
            for (int i = 0; i < 3 && delta.sqrMagnitude > 1e-10f; i++)
            {
                Bounds b = Capsule.bounds;
                float length = delta.magnitude;
                Vector3 dir = delta / length;
                Vector3 lift = new Vector3(0f, step * 0.5f, 0f);
                if (!Cast(b.center + lift, b.extents - lift, dir, length + Skin, out RaycastHit hit))
                {
                    transform.position += delta;
                    return;
                }
                float moved = Mathf.Max(0f, hit.distance - Skin / Mathf.Max(-Vector3.Dot(dir, hit.normal), 0.05f));
                transform.position += dir * moved;
                delta = Vector3.ProjectOnPlane(dir * (length - moved), hit.normal);
                if (Vector3.Dot(_velocity, hit.normal) < 0f) _velocity = Vector3.ProjectOnPlane(_velocity, hit.normal);
            }
        }

        /// <summary>A thin box from the capsule's middle down to just below its bottom (further when it stood on ground, to follow
        /// steps and slopes down); stable ground lifts or lowers the capsule to stand on it.</summary>
        void ProbeGround(bool snap)
        {
            var report = new CharacterGroundingReport();
            Bounds b = Capsule.bounds;
            float reach = b.extents.y + (GroundingStatus.IsStableOnGround ? SnapDistance : 2f * Skin);
            var half = new Vector3(b.extents.x - Skin, ProbeHalfHeight, b.extents.z - Skin);
            if (_ungroundTimer <= 0f && Cast(b.center, half, Vector3.down, reach, out RaycastHit hit))
            {
                report.FoundAnyGround = true;
                report.GroundNormal = hit.normal;
                report.IsStableOnGround = Vector3.Dot(hit.normal, Vector3.up) >= MinStableUp;
                report.GroundBody = hit.rigidbody;
                if (snap && report.IsStableOnGround) transform.position += Vector3.up * (b.extents.y + Skin - ProbeHalfHeight - hit.distance);
            }
            GroundingStatus = report;
        }

        /// <summary>The nearest solid collider a box meets along dir, leaving out the character's own and ignored ones.</summary>
        bool Cast(Vector3 center, Vector3 halfExtents, Vector3 dir, float distance, out RaycastHit hit)
        {
            int n = Physics.BoxCastNonAlloc(center, halfExtents, dir, Hits, Quaternion.identity, distance, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                hit = Hits[i];
                Collider c = hit.collider;
                if (!c.transform.IsChildOf(transform) && !Physics.GetIgnoreCollision(Capsule, c)
                    && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer)) return true;
            }
            hit = default;
            return false;
        }
    }
}
