// Stand-in for Kinematic Character Controller, networked (KinematicCharacterControllerNetworked.Examples): the owner's
// player, which puts its camera on the character and feeds it the device's move, look and jump input, as far as the game's
// state handler lets it move, turn and jump. The look is scaled by the mouse sensitivity the game's settings save (YG2.saves).
using System;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;

namespace KinematicCharacterControllerNetworked.Examples
{
    public class ExamplePlayerNetworked : MonoBehaviour
    {
        const float LookSensitivity = 2f, ScopeLookSensitivity = 0.5f, MaxPitch = 89f;

        public ExampleCharacterControllerNetworked Character;

        [NonSerialized] Camera _camera;
        [NonSerialized] MonoBehaviour _stateHandler;
        [NonSerialized] float _pitch;
        [NonSerialized] bool _inScope;

        /// <summary>The camera goes under cameraParent; stateHandler is read by its CanMove, CanRotate and CanJump.</summary>
        public void Init(Camera camera, Transform cameraParent, MonoBehaviour stateHandler)
        {
            _camera = camera;
            _stateHandler = stateHandler;
            camera.transform.SetParent(cameraParent, false);
            if (!Character) Character = transform.root.GetComponentInChildren<ExampleCharacterControllerNetworked>();
        }

        /// <summary>Looking through a scope turns slower.</summary>
        public void SetInScope(bool inScope) => _inScope = inScope;

        void Update()
        {
            if (!_camera) return;
            bool move = Can("CanMove");
            var inputs = new PlayerCharacterInputs
            {
                MoveAxisForward = move ? Axis("Vertical") : 0f,
                MoveAxisRight = move ? Axis("Horizontal") : 0f,
                CameraRotation = _camera.transform.rotation,
                JumpDown = Can("CanJump") && (Input.GetKeyDown(KeyCode.Space) || SimpleInput.GetButtonDown("Jump")),
            };
            Character.SetInputs(ref inputs);
        }

        /// <summary>Mouse X turns the character, mouse Y pitches the camera.</summary>
        void LateUpdate()
        {
            if (!_camera || !Can("CanRotate")) return;
            float sensitivity = (_inScope ? ScopeLookSensitivity : LookSensitivity) * YG.YG2.saves.mouseSensitivity;
            KinematicCharacterMotor motor = Character.Motor;
            motor.RotateCharacter(motor.transform.rotation * Quaternion.Euler(0f, Axis("Mouse X") * sensitivity, 0f));
            _pitch = Mathf.Clamp(_pitch - Axis("Mouse Y") * sensitivity, -MaxPitch, MaxPitch);
            _camera.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }

        static float Axis(string name)
        {
            float key = Input.GetAxisRaw(name);
            return key != 0f ? key : SimpleInput.GetAxisRaw(name);
        }

        bool Can(string state) => !_stateHandler || (bool)_stateHandler.GetType().GetProperty(state).GetValue(_stateHandler);
    }
}
