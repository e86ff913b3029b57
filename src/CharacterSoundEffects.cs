using UnityEngine;
using KinematicCharacterControllerNetworked;

/// <summary>
/// Plays footstep and jump sounds from the character controller's motor state.
/// </summary>
public class CharacterSoundEffects : MonoBehaviour
{
    [SerializeField]
    private AudioSource _audioSource;
    [SerializeField]
    private AudioClip _runSound;
    [SerializeField]
    private ExampleCharacterControllerNetworked _characterController;

    [Header("Footstep Settings")]
    [SerializeField]
    private float _minSpeedToPlaySound = 0.5f;
    [SerializeField]
    private float _footstepInterval = 0.5f; // Interval between footstep sounds in seconds
    [SerializeField]
    private float _speedMultiplier = 1.0f;  // Speed multiplier for footstep interval
    [SerializeField]
    private float _minPitch = 0.8f;         // Minimum pitch for footstep sounds
    [SerializeField]
    private float _maxPitch = 1.2f;         // Maximum pitch for footstep sounds
    [SerializeField]
    private float _defaultRunVolume = 0.5f; // Default volume for footsteps

    [Header("Jump Sound Settings")]
    [SerializeField]
    private AudioClip _jumpSound;
    [SerializeField]
    private float _jumpVolume = 0.6f;       // Volume for jump sounds
    [SerializeField]
    private float _jumpMinPitch = 0.9f;     // Minimum pitch for jump sounds
    [SerializeField]
    private float _jumpMaxPitch = 1.1f;     // Maximum pitch for jump sounds

    private float _lastFootstepTime = 0f;
    private bool _isGrounded = false;

    private General.Interface.InterfaceManager _interfaceManager;

    private void Start()
    {
        // The source volume is set once to full, as PlayOneShot scales by it; per-shot volumes are passed to PlayOneShot.
        _audioSource.volume = 1f;
        _interfaceManager = General.Interface.InterfaceManager.Instance;

        if (_characterController != null)
        {
            _characterController.JumpEvent += OnJump;
        }
    }

    private void OnDestroy()
    {
        if (_characterController != null)
        {
            _characterController.JumpEvent -= OnJump;
        }
    }

    /// <summary>
    /// Re-subscribes after inspector edits during play; removing first avoids adding a second
    /// handler.
    /// </summary>
    private void OnValidate()
    {
        if (_characterController != null && Application.isPlaying)
        {
            if (_characterController != null)
            {
                _characterController.JumpEvent -= OnJump;
            }
            _characterController.JumpEvent += OnJump;
        }
    }

    private void OnJump()
    {
        PlayJumpSound();
    }

    private void Update()
    {
        // Nothing plays until the interface manager is found in Start, since volume depends on its
        // settings.
        if (_characterController == null || _interfaceManager == null) return;

        // Only stable ground counts, so steep slopes and airborne frames are silent.
        _isGrounded = _characterController.Motor.GroundingStatus.IsStableOnGround;

        if (_isGrounded)
        {
            float currentSpeed = _characterController.Motor.Velocity.magnitude;

            if (currentSpeed >= _minSpeedToPlaySound)
            {
                // Shorter interval at higher speed
                float footstepInterval = _footstepInterval / (currentSpeed * _speedMultiplier);

                // Steps are timed in scaled time, so they pause with a zero time scale.
                if (Time.time - _lastFootstepTime >= footstepInterval)
                {
                    PlayFootstepSound(currentSpeed);
                    _lastFootstepTime = Time.time;
                }
            }
        }
    }

    private void PlayFootstepSound(float speed)
    {
        // Normalize speed to a value between 0 and 1
        float normalizedSpeed = Mathf.Clamp01(speed / _characterController.MaxStableMoveSpeed);

        // Scale volume with speed (greater speed - louder volume)
        float adjustedVolume = _defaultRunVolume * normalizedSpeed * _interfaceManager.Setting.SoundVolume;

        // Randomize pitch
        float pitch = Random.Range(_minPitch, _maxPitch);
        // Pitch is set on the shared source, so it also affects any sound still playing from it.
        _audioSource.pitch = pitch;

        _audioSource.PlayOneShot(_runSound, adjustedVolume);
    }

    public void PlayJumpSound()
    {
        // Having no jump clip is allowed and silences jumps.
        if (_jumpSound == null) return;

        // Randomize jump pitch
        float pitch = Random.Range(_jumpMinPitch, _jumpMaxPitch);
        _audioSource.pitch = pitch;

        // Jump volume ignores speed and scales only with the user's sound setting.
        float volume = _jumpVolume * _interfaceManager.Setting.SoundVolume;
        _audioSource.PlayOneShot(_jumpSound, volume);
    }
}
