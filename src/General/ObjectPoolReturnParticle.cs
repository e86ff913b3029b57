/*
 * Plays a pooled particle effect, and on clients its optional sound, each time the object is
 * activated. With auto-return on, it hands the object back to ObjectPool when the particles stop.
 * Awake sets the system's stop action to Callback, which is what makes Unity call
 * OnParticleSystemStopped.
 */
using FishNet;
using General.Interface;
using UnityEngine;

namespace General
{
    public class ObjectPoolReturnParticle : MonoBehaviour
    {
        [SerializeField] private bool _autoReturnToPool = true;
        private ParticleSystem _particleSystem;
        private AudioSource _audioSource;
        private float _volumeDefault;

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            _audioSource = GetComponent<AudioSource>();
            
            var main = _particleSystem.main;
            if(_autoReturnToPool)
                main.stopAction = ParticleSystemStopAction.Callback;

            if (_audioSource != null)
            {
                // Keeps the authored volume so each play scales it by the sound setting without
                // compounding; for example, 0.8 × 0.5 plays at 0.4.
                _volumeDefault = _audioSource.volume;
            }
        }

        private void OnEnable()
        {
            if (_particleSystem != null)
            {
                _particleSystem.Play();
            }

            if (InstanceFinder.IsClientStarted)
            {
                bool isAudioSourceNull = _audioSource == null;

                if (isAudioSourceNull)
                {
                    _audioSource = GetComponent<AudioSource>();
                }

                // When InterfaceManager.Instance is null, the null-conditional yields no value and
                // the comparison is false, so no sound plays.
                if (InterfaceManager.Instance?.Setting.SoundVolume > 0)
                {
                    if (!isAudioSourceNull)
                    {
                        _audioSource.volume = _volumeDefault * InterfaceManager.Instance.Setting.SoundVolume;
                        _audioSource.Play();
                    }
                }
            }
        }

        private void OnParticleSystemStopped()
        {
            if (_autoReturnToPool)
            {
                _particleSystem.Stop();
                ObjectPool.Instance.Return(gameObject);
            }
        }
    }
}
