/*
 * Runs the settings panel for the nickname, mouse sensitivity, music volume and sound volume.
 * LoadSettings reads these from YG2.saves, clamps them to the slider ranges and writes them into
 * the properties and widgets. While the component is enabled, the input and slider listeners
 * update the properties live, and MusicVolume changes are also announced through an event. Nothing
 * is written back to the saves until Back is clicked, which calls SaveSettings and then closes the
 * panel.
 */
using System;
using FishNet;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class Interface_Setting : Interface_Base
    {
        [SerializeField] private InputField _inputFieldNickname;
        [SerializeField] private Slider _sensitivitySlider;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _soundVolumeSlider;
        [SerializeField] private Button _buttonBack;

        [SerializeField] private int _maxLengthNickname = 20;
        /// <summary>
        /// These defaults hold only until LoadSettings first runs from Start, which replaces them
        /// with the saved values clamped to the slider ranges.
        /// </summary>
        public float MusicVolume { get; private set; } = .5f;
        public float SoundVolume { get; private set; } = 1f;
        public float MouseSensitivity { get; private set; } = 1f;

        private string _nickname;
        /// <summary>
        /// Raised only for music, and after MusicVolume is assigned, so subscribers that read the
        /// property get the new value.
        /// </summary>
        public event Action OnMusicVolumeChangedEvent;

        public override void Enable()
        {
            base.Enable();
            // The nickname field is shown only while the client connection is not valid, so the
            // name can be edited only before connecting.
            _inputFieldNickname.gameObject.SetActive(!InstanceFinder.ClientManager.Connection.IsValid());
            // Reloading on every open puts the widgets back to the saved values, so edits that
            // were never saved through Back are dropped.
            LoadPrefs();
            _inputFieldNickname.text = _nickname;
        }

        private void Awake()
        {
            // Disable is called before anything else, so the panel starts in its disabled state.
            Disable();
            // Caps typed input at _maxLengthNickname characters, 20 by default.
            _inputFieldNickname.characterLimit = _maxLengthNickname;
        }

        private void Start()
        {
            // Loading in Start means the properties and the PlayerRank nickname hold the saved
            // values even if the panel is never opened.
            LoadPrefs();
        }

        private void OnEnable()
        {
            Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _inputFieldNickname.onValueChanged.AddListener(OnInputFieldNickname);
            _sensitivitySlider.onValueChanged.AddListener(OnSensitivityChanged);
            _musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            _soundVolumeSlider.onValueChanged.AddListener(OnSoundVolumeChanged);
            _buttonBack.onClick.AddListener(OnClickBack);
        }

        private void Unsubscribe()
        {
            _inputFieldNickname.onValueChanged.RemoveAllListeners();
            _sensitivitySlider.onValueChanged.RemoveAllListeners();
            _musicVolumeSlider.onValueChanged.RemoveAllListeners();
            _soundVolumeSlider.onValueChanged.RemoveAllListeners();
            _buttonBack.onClick.RemoveListener(OnClickBack);
        }

        private void OnInputFieldNickname(string nickname)
        {
            _nickname = nickname;
        }

        private void OnSensitivityChanged(float value)
        {
            MouseSensitivity = value;
        }

        private void OnMusicVolumeChanged(float value)
        {
            MusicVolume = value;
            OnMusicVolumeChangedEvent?.Invoke();
        }

        private void OnSoundVolumeChanged(float value)
        {
            SoundVolume = value;
        }

        private void LoadPrefs()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            // A saved musicVolume of 1.5 with a slider maxValue of 1 becomes 1, and a negative
            // value becomes 0.
            MusicVolume = Mathf.Clamp(YG2.saves.musicVolume, 0f, _musicVolumeSlider.maxValue);
            SoundVolume = Mathf.Clamp(YG2.saves.soundVolume, 0f, _soundVolumeSlider.maxValue);
            MouseSensitivity = Mathf.Clamp(YG2.saves.mouseSensitivity, _sensitivitySlider.minValue,
                _sensitivitySlider.maxValue);

            // Загрузка никнейма из сохранений
            _nickname = YG2.saves.nickname;

            // Если никнейм пустой, генерируем или используем существующий
            if (string.IsNullOrEmpty(_nickname))
            {
                if (string.IsNullOrEmpty(_nickname))
                {
                    // With no saved name, GetNickname generates one and stores it in _nickname.
                    _nickname = GetNickname();
                }
            }

            // If the listeners are bound, setting text fires onValueChanged, which writes the same
            // value back into _nickname.
            _inputFieldNickname.text = _nickname;
            InterfaceManager.Instance.PlayerRank.SetPlayerData(_nickname);
            if (_sensitivitySlider != null)
            {
                // Setting slider values also triggers the handlers when they are bound. The values
                // were already clamped, so the properties do not change.
                _sensitivitySlider.value = MouseSensitivity;
            }

            if (_musicVolumeSlider != null)
            {
                _musicVolumeSlider.value = MusicVolume;
            }

            if (_soundVolumeSlider != null)
            {
                _soundVolumeSlider.value = SoundVolume;
            }

            // Сохраняем никнейм в YG2.saves при загрузке
            YG2.saves.nickname = _nickname;
            // Saving during load stores a generated nickname the first time, so later sessions
            // read it back instead of generating a new one.
            YG2.SaveProgress();
        }

        private void SaveSettings()
        {
            // Only OnClickBack calls this, so slider changes persist only once Back is pressed.
            YG2.saves.musicVolume = MusicVolume;
            YG2.saves.soundVolume = SoundVolume;
            YG2.saves.mouseSensitivity = MouseSensitivity;

            // Сохраняем никнейм в YG2.saves
            YG2.saves.nickname = _nickname;
            InterfaceManager.Instance.PlayerRank.SetPlayerData(_nickname);
            YG2.SaveProgress();
        }

        public string GetNickname()
        {
            if (string.IsNullOrEmpty(_nickname))
            {
                // Random.Range with ints excludes its upper bound, so the number falls in
                // 6000..9998. For example, with a lang other than "ru", 6123 yields "Player6123".
                int randomNumber = UnityEngine.Random.Range(6_000, 9_999);
                _nickname = YG2.lang == "ru"
                    ? "Игрок" + randomNumber.ToString()
                    : "Player" + randomNumber.ToString();
            }

            return _nickname;
        }

        private void OnClickBack()
        {
            SaveSettings();
            // Both branches disable the panel, and a client with a valid connection also has
            // CursorHandler.Disable called.
            if (!InstanceFinder.ClientManager.Connection.IsValid())
            {
                Disable();
            }
            else
            {
                Disable();
                CursorHandler.Disable();
            }
        }
    }
}
