/*
 * Moves a networked physics mover along a looping path around its starting pose. Start records
 * that pose and registers this object as the mover's controller, and the mover then asks
 * UpdateMovement for a goal position and rotation each step.
 */
using UnityEngine;
using KinematicCharacterControllerNetworked;

public class ExampleMoverPlatform : MonoBehaviour, IMoverController
{
    public PhysicsMoverNetworked Mover;
    public float rotationSpeed = 1f;
    public float radius = 5f;
    public float height = 10f;

    private Vector3 _originalPosition;
    private Quaternion _originalRotation;
    private float _currentAngle = 0f;

    private void Start()
    {
        _originalPosition = Mover.Rigidbody.position;
        _originalRotation = Mover.Rigidbody.rotation;

        Mover.MoverController = this;
    }

    public void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime)
    {
        // The angle is in radians and keeps growing, while cos and sin keep the path periodic.
        _currentAngle += rotationSpeed * deltaTime;

        // Calculate the new position for the vertical circular orbit
        float x = Mathf.Cos(_currentAngle) * radius;
        float y = Mathf.Sin(_currentAngle) * height;
        // Y and Z share the sine term, so the path is a tilted ellipse: at angle π/2 the offset is
        // (0, height, radius).
        float z = Mathf.Sin(_currentAngle) * radius;

        goalPosition = _originalPosition + new Vector3(x, y, z);

        // Calculate the rotation to face the direction of movement
        float angle = Mathf.Atan2(y, x) * Mathf.Rad2Deg;
        goalRotation = Quaternion.Euler(0f, angle, 0f) * _originalRotation;
    }
}
