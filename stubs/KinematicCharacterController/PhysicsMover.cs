// Stand-in for Kinematic Character Controller (KinematicCharacterController): a kinematic rigidbody moved each fixed step
// to the pose its IMoverController asks for; characters standing on it ride along with its velocity.
using System;
using UnityEngine;

namespace KinematicCharacterController
{
    public interface IMoverController
    {
        void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime);
    }

    [RequireComponent(typeof(Rigidbody))]
    public class PhysicsMover : MonoBehaviour
    {
        [NonSerialized] Rigidbody _rigidbody;

        [field: NonSerialized] public IMoverController MoverController { get; set; }
        public Rigidbody Rigidbody => _rigidbody ? _rigidbody : _rigidbody = GetComponent<Rigidbody>();

        void Awake() => Rigidbody.isKinematic = true;

        void FixedUpdate()
        {
            if (MoverController == null) return;
            float dt = Time.fixedDeltaTime;
            MoverController.UpdateMovement(out Vector3 position, out Quaternion rotation, dt);
            Rigidbody.velocity = (position - Rigidbody.position) / dt;
            Rigidbody.MovePosition(position);
            Rigidbody.MoveRotation(rotation);
        }
    }
}
