/*
 * Moves a PhysicsMover along a looping timeline. Start puts the director on manual time and
 * registers this object as the mover's controller. Each UpdateMovement call then samples the
 * timeline, reads the pose it left on the transform and restores the old pose, so the mover moves
 * the body to the goal itself.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace KinematicCharacterController.Examples
{
    public class PlayableMover : MonoBehaviour, IMoverController
    {
        public PhysicsMover Mover;
        public PlayableDirector Director;
        public float Speed = 1f;

        private Transform _transform;

        private void Start()
        {
            _transform = transform;
            // In manual mode the timeline moves only when EvaluateAtTime is called.
            Director.timeUpdateMode = DirectorUpdateMode.Manual;

            Mover.MoverController = this;
        }

        public void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime)
        {
            // Store the initial transform values
            Vector3 initialPosition = _transform.position;
            Quaternion initialRotation = _transform.rotation;

            // Evaluate the timeline
            EvaluateAtTime(Time.time * Speed);

            // Output the resulting position and rotation as the goal for Mover
            goalPosition = _transform.position;
            goalRotation = _transform.rotation;

            // restore original transform values
            _transform.position = initialPosition;
            // Without this restore the object would already sit at the goal pose before the mover
            // moves it.
            _transform.rotation = initialRotation;
        }

        public void EvaluateAtTime(double time)
        {
            // The modulo makes the timeline loop; e.g. Speed 2 at 7 s with a 5 s duration gives 14
            // % 5 = 4.
            Director.time = time % Director.duration;
            Director.Evaluate();
        }
    }
}
