/*
 * Passes the movement vector from an input handler into the animator's blend parameters each time
 * a move event is raised.
 */
using FishNet.Component.Animating;
using FishNet.Object;
using UnityEngine;

namespace Online.Player
{
    public class AnimationHandler : NetworkBehaviour
    {
        [SerializeField] private NetworkAnimator _animator;
        private IInputHandler _inputHandler;

        private void OnDisable()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Nothing animates until this subscribes; OnDisable removes the subscription.
        /// </summary>
        public void Init(IInputHandler input)
        {
            _inputHandler = input;
            Subscribe();
        }

        private void Subscribe()
        {
            _inputHandler.OnMoveEvent += HandleMovement;
        }

        private void Unsubscribe()
        {
            if (_inputHandler != null)
            {
                _inputHandler.OnMoveEvent -= HandleMovement;
            }
        }

        /// <summary>
        /// Input y drives VelocityZ, so forward input animates forward motion; values pass through
        /// unscaled.
        /// </summary>
        private void HandleMovement(Vector2 moveInput)
        {
            _animator.Animator.SetFloat("VelocityX", moveInput.x);
            _animator.Animator.SetFloat("VelocityZ", moveInput.y);
        }

    }
}
