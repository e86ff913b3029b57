/*
 * Reads raw mouse and keyboard axes each frame to drive a kinematic character. Update packs the
 * movement axes, camera rotation and jump press into an input struct for the controller and also
 * passes the axes to the animator. LateUpdate turns mouse X into yaw on the motor and mouse Y into
 * pitch on a spine bone. xRotation carries the pitch from frame to frame, and a left click locks
 * the cursor again.
 */
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public class ExamplePlayer : MonoBehaviour
    {
        /// <summary>
        /// Accumulated spine pitch in degrees, kept between frames so the tilt is absolute and can
        /// be clamped to ±70.
        /// </summary>
        private float xRotation = 0f;
        [SerializeField]
        private ExampleCharacterController _character;
        [SerializeField]
        private Camera _mainCamera;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Transform _spineBone;

        public float mouseSensitivity = 2f;

        const string MouseXInput = "Mouse X";
        const string MouseYInput = "Mouse Y";
        const string HorizontalInput = "Horizontal";
        const string VerticalInput = "Vertical";

        private void Start()
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            HandleCharacterInput();
        }

        private void LateUpdate()
        {
            HandleCameraInput();
        }

        private void HandleCameraInput()
        {
            bool useSimpleInput = false;
            float y = 0f;
            float x = 0f;
            if (useSimpleInput)
            {
                y = SimpleInput.GetAxisRaw(MouseYInput);
                x = SimpleInput.GetAxisRaw(MouseXInput);
            }
            else
            {
                y = Input.GetAxisRaw(MouseYInput);
                x = Input.GetAxisRaw(MouseXInput);
            }

            if (_character != null && _character.Motor != null)
            {
                // Multiplying on the right turns about the character's own up axis, added to its
                // current heading; e.g. x = 1.5 with sensitivity 2 turns it 3 degrees.
                var newRotation = _character.Motor.transform.rotation * Quaternion.Euler(0, x * mouseSensitivity, 0);
                _character.Motor.RotateCharacter(newRotation);
            }

            if (_spineBone != null)
            {
                // Subtracting means moving the mouse up lowers the angle; e.g. at 68 with y = -5
                // the value becomes 73 and is clamped to 70.
                xRotation -= y;
                xRotation = Mathf.Clamp(xRotation, -70f, 70f);
                // Set in LateUpdate, after the Animator has posed the skeleton, so this pitch
                // replaces the animated spine rotation for the frame.
                _spineBone.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
            }

        }

        private void HandleCharacterInput()
        {
            PlayerCharacterInputs characterInputs = new PlayerCharacterInputs();
            // Build the CharacterInputs struct
            characterInputs.MoveAxisForward = Input.GetAxisRaw(VerticalInput);
            characterInputs.MoveAxisRight = Input.GetAxisRaw(HorizontalInput);
            characterInputs.CameraRotation = _mainCamera.transform.rotation;
            // True only on the frame the key goes down, so it must be read in Update to catch each
            // press.
            characterInputs.JumpDown = Input.GetKeyDown(KeyCode.Space);

            if (_animator != null)
            {
                // Raw axes in the range -1 to 1 go straight in as blend parameters.
                _animator.SetFloat("VelocityX", characterInputs.MoveAxisRight);
                _animator.SetFloat("VelocityZ", characterInputs.MoveAxisForward);
            }

            // Apply inputs to character
            _character.SetInputs(ref characterInputs);
        }

    }
}
