/*
 * Runs the on-screen hint panel, which starts disabled. Init chooses which hints appear from
 * MobileInput.Mobile. Mobile shows only the player-list hint, and desktop shows the others and
 * hides that one. Four hints are buttons that open the character, team, settings and quit panels
 * through InterfaceManager. Their listeners are added in Init and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_Tips : Interface_Base
    {
        [SerializeField] private GameObject _choseCharatcer;
        [SerializeField] private GameObject _choseTeam;
        [SerializeField] private GameObject _settings;
        [SerializeField] private GameObject _exit;
        [SerializeField] private GameObject _playerList;
        [SerializeField] private GameObject _chat;

        [SerializeField] private Buttons _buttons;

        private void Awake()
        {
            Disable();
        }

        public void Start()
        {
            // Init is called from Start, after every Awake, when it reads MobileInput.Mobile.
            Init();
        }

        private void OnDestroy()
        {
            _buttons.Dispose();
        }

        public void Init()
        {
            if (InterfaceManager.Instance.MobileInput.Mobile)
            {
                _choseCharatcer.SetActive(false);
                _choseTeam.SetActive(false);
                _settings.SetActive(false);
                _exit.SetActive(false);
                _chat.SetActive(false);
                // _playerList has no matching button, so it is the only hint on mobile and it
                // cannot be clicked.
                _playerList.SetActive(true);
            }
            else
            {
                _choseCharatcer.SetActive(true);
                _choseTeam.SetActive(true);
                _settings.SetActive(true);
                _exit.SetActive(true);
                _chat.SetActive(true);
                _playerList.SetActive(false);
            }

            // Buttons are wired after visibility is set. Buttons hidden on mobile still get
            // listeners but cannot be clicked while inactive.
            _buttons.Init();
        }

        [Serializable]
        private class Buttons : IDisposable
        {
            [SerializeField] private Button _choseCharatcer;
            [SerializeField] private Button _choseTeam;
            [SerializeField] private Button _settings;
            [SerializeField] private Button _exit;
            
            public void Init()
            {
                _choseCharatcer.onClick.AddListener(OnChoseCharatcer);
                _choseTeam.onClick.AddListener(OnChoseTeam);
                _settings.onClick.AddListener(OnSettings);
                _exit.onClick.AddListener(OnExit);
            }

            public void Dispose()
            {
                _choseCharatcer.onClick.RemoveListener(OnChoseCharatcer);
                _choseTeam.onClick.RemoveListener(OnChoseTeam);
                _settings.onClick.RemoveListener(OnSettings);
                _exit.onClick.RemoveListener(OnExit);
            }

            private void OnChoseCharatcer()
            {
                InterfaceManager.Instance.Character.Enable();
            }

            private void OnChoseTeam()
            {
                InterfaceManager.Instance.ChoseTeam.Enable();
            }

            private void OnSettings()
            {
                InterfaceManager.Instance.Setting.Enable();
            }

            private void OnExit()
            {
                InterfaceManager.Instance.Quit.Enable();
            }
        }
    }
}
