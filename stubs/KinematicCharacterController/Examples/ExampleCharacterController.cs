// Stand-in for Kinematic Character Controller (KinematicCharacterController.Examples): the example character, which turns
// its inputs into the motor's velocity: camera-relative moves, ground and air speeds, drag, gravity, jumps and pushes.
using System;
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public struct PlayerCharacterInputs
    {
        public float MoveAxisForward;
        public float MoveAxisRight;
        public Quaternion CameraRotation;
        public bool JumpDown;
    }

    public class ExampleCharacterController : MonoBehaviour
    {
        const float StableMovementSharpness = 15f, JumpBufferTime = 0.2f;
        static readonly Vector3 Gravity = new Vector3(0f, -30f, 0f);

        public KinematicCharacterMotor Motor;
        public float MaxStableMoveSpeed = 10f;
        public float MaxAirMoveSpeed = 10f;
        public float AirAccelerationSpeed = 15f;
        public float Drag = 0.1f;
        public bool AllowDoubleJump;
        public float JumpUpSpeed = 10f;

        [NonSerialized] Vector3 _moveInput, _push;
        [NonSerialized] bool _jumpRequested, _doubleJumpConsumed;
        [NonSerialized] float _sinceJumpRequested;

        public event Action JumpEvent;

        void Awake()
        {
            if (!Motor) Motor = GetComponent<KinematicCharacterMotor>();
            Motor.Controller = this;
        }

        /// <summary>The move axes turn with the camera's heading; a jump press is kept for a moment until it can be used.</summary>
        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            Vector3 up = Motor.transform.up;
            Vector3 forward = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, up).normalized;
            if (forward.sqrMagnitude == 0f) forward = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.up, up).normalized;
            Vector3 axes = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);
            _moveInput = Quaternion.LookRotation(forward, up) * axes;
            if (inputs.JumpDown)
            {
                _jumpRequested = true;
                _sinceJumpRequested = 0f;
            }
        }

        /// <summary>Adds a speed of force away from the point, off the ground, on the peer that moves this character.</summary>
        public void PushFromPoint(Vector3 point, float force)
        {
            if (Motor.Simulated) _push += (Motor.transform.position - point).normalized * force;
        }

        internal void UpdateVelocity(ref Vector3 velocity, float dt)
        {
            Vector3 up = Motor.transform.up;
            bool grounded = Motor.GroundingStatus.IsStableOnGround;
            if (grounded)
            {
                _doubleJumpConsumed = false;
                velocity = Vector3.Lerp(velocity, _moveInput * MaxStableMoveSpeed, 1f - MathF.Exp(-StableMovementSharpness * dt));
            }
            else
            {
                // Air control accelerates up to MaxAirMoveSpeed, never past it, and never slows a faster fall or push.
                Vector3 planar = Vector3.ProjectOnPlane(velocity, up);
                Vector3 wanted = planar + _moveInput * (AirAccelerationSpeed * dt);
                velocity += Vector3.ClampMagnitude(wanted, Mathf.Max(planar.magnitude, MaxAirMoveSpeed)) - planar;
                velocity += Gravity * dt;
                velocity *= 1f / (1f + Drag * dt);
            }

            _sinceJumpRequested += dt;
            if (_jumpRequested && (grounded || AllowDoubleJump && !_doubleJumpConsumed))
            {
                _doubleJumpConsumed |= !grounded;
                velocity += up * JumpUpSpeed - Vector3.Project(velocity, up);
                _jumpRequested = false;
                Motor.ForceUnground();
                JumpEvent?.Invoke();
            }
            if (_sinceJumpRequested > JumpBufferTime) _jumpRequested = false;

            if (_push != Vector3.zero)
            {
                velocity += _push;
                _push = Vector3.zero;
                Motor.ForceUnground();
            }
        }
    }
}
