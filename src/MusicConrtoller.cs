/*
 * Sets one music source's volume to a scene-dependent factor times the music volume setting. Scene
 * loads pick the factor and remember it in _isRoom, and volume-change events reapply the
 * remembered factor. The "Client" scene uses _roomVolume and the "Room" scene uses _menuVolume.
 * Any other scene leaves both the volume and the flag unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicConrtoller : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;

    [SerializeField] private float _menuVolume = 0.05f;
    [SerializeField] private float _roomVolume = 0.5f;


    /// <summary>
    /// Starts false, so a volume change before either scene loads uses the menu factor. For
    /// example, a setting of 0.8 gives 0.05 × 0.8 = 0.04.
    /// </summary>
    private bool _isRoom = false;

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        General.Interface.InterfaceManager.Instance.Setting.OnMusicVolumeChangedEvent += OnMusicVolumeChanged;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        General.Interface.InterfaceManager.Instance.Setting.OnMusicVolumeChangedEvent -= OnMusicVolumeChanged;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Client")
        {
            _audioSource.volume = _roomVolume * General.Interface.InterfaceManager.Instance.Setting.MusicVolume;
            _isRoom = true;
        }

        if (scene.name == "Room")
        {
            _audioSource.volume = _menuVolume * General.Interface.InterfaceManager.Instance.Setting.MusicVolume;
            _isRoom = false;
        }
    }

    private void OnMusicVolumeChanged()
    {
        if (_isRoom)
        {
            _audioSource.volume = _roomVolume * General.Interface.InterfaceManager.Instance.Setting.MusicVolume;
        }
        else
        {
            _audioSource.volume = _menuVolume * General.Interface.InterfaceManager.Instance.Setting.MusicVolume;
        }
    }
}
