/*
 * Plays UI clips through one audio source, dropping any request made within _timeWaitBtwSounds of
 * the last played clip. The first instance survives scene loads, and later copies destroy
 * themselves.
 */
using MasterServerToolkit.Networking;
using UnityEngine;
using YG;

public class SoundInvoker : MonoBehaviour
{
    public static SoundInvoker Instance;

    [SerializeField] private AudioSource _audioSource;

    [SerializeField] private float _timeWaitBtwSounds;
    private bool _isAwait;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip == null || _audioSource == null) return;
        if (_isAwait) return;

        // Plays at 45% of the sound setting, so a setting of 1 gives a volume of 0.45.
        _audioSource.PlayOneShot(clip, General.Interface.InterfaceManager.Instance.Setting.SoundVolume*0.45f);

        _isAwait = true;

        MstTimer.WaitForSeconds(_timeWaitBtwSounds, () =>
        {
            _isAwait = false;
        });
    }
}
