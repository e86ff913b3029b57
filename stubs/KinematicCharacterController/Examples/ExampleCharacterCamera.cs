// Stand-in for Kinematic Character Controller (KinematicCharacterController.Examples): the orbit camera, turned and zoomed
// by its input around the transform it follows, and pulled in front of what stands between them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public class ExampleCharacterCamera : MonoBehaviour
    {
        const float DefaultDistance = 6f, MinDistance = 0f, MaxDistance = 10f, DistanceSpeed = 5f, DistanceSharpness = 10f,
            DefaultVerticalAngle = 20f, MinVerticalAngle = -90f, MaxVerticalAngle = 90f, RotationSpeed = 1f, ObstructionOffset = 0.2f;

        public List<Collider> IgnoredColliders = new List<Collider>();

        [NonSerialized] Transform _follow;
        [NonSerialized] Vector3 _planarDirection = Vector3.forward;
        [NonSerialized] float _verticalAngle = DefaultVerticalAngle, _targetDistance = DefaultDistance, _distance = DefaultDistance;

        public void SetFollowTransform(Transform t)
        {
            _follow = t;
            _planarDirection = t.forward;
        }

        /// <summary>rotationInput: x turns around the followed up axis, y looks up; zoomInput moves the camera out.</summary>
        public void UpdateWithInput(float deltaTime, float zoomInput, Vector3 rotationInput)
        {
            if (!_follow) return;
            Vector3 up = _follow.up;
            Vector3 planar = Vector3.ProjectOnPlane(Quaternion.AngleAxis(rotationInput.x * RotationSpeed, up) * _planarDirection, up);
            if (planar.sqrMagnitude > 0f) _planarDirection = planar.normalized;
            _verticalAngle = Mathf.Clamp(_verticalAngle - rotationInput.y * RotationSpeed, MinVerticalAngle, MaxVerticalAngle);
            Quaternion rotation = Quaternion.LookRotation(_planarDirection, up) * Quaternion.Euler(_verticalAngle, 0f, 0f);

            _targetDistance = Mathf.Clamp(_targetDistance + zoomInput * DistanceSpeed, MinDistance, MaxDistance);
            Vector3 target = _follow.position, back = rotation * Vector3.back;
            float free = _targetDistance;
            foreach (RaycastHit hit in Physics.RaycastAll(new Ray(target, back), _targetDistance, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                if (!IgnoredColliders.Contains(hit.collider)) free = Mathf.Min(free, Mathf.Max(0f, hit.distance - ObstructionOffset));
            // An obstruction pulls the camera in at once; it eases back out when the way clears.
            _distance = free < _distance ? free : Mathf.Lerp(_distance, free, 1f - MathF.Exp(-DistanceSharpness * deltaTime));

            transform.SetPositionAndRotation(target + back * _distance, rotation);
        }
    }
}
