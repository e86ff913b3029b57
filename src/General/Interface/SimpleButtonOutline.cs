/*
 * Reports clicks on a button together with its current enabled flag, and shows an outline image
 * that follows that flag. A click does not change the flag; listeners of OnClickEvent decide, then
 * call SetEnabled to store the flag and show or hide the outline.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class SimpleButtonOutline : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _outline;

        [SerializeField] private bool _isEnabled;
        
        public event Action<SimpleButtonOutline, bool> OnClickEvent;

        public bool IsEnabled => _isEnabled;

        /// <summary>
        /// The outline starts hidden even if _isEnabled is serialized as true, until SetEnabled is
        /// called.
        /// </summary>
        private void Awake()
        {
            _outline.enabled = false;
        }

        /// <summary>
        /// Adding the listener in OnEnable and removing it in OnDisable keeps one click listener
        /// while the object is active.
        /// </summary>
        private void OnEnable()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            OnClickEvent?.Invoke(this, _isEnabled);
        }

        public void EnableOutline()
        {
            _outline.enabled = true;
        }

        public void DisableOutline()
        {
            _outline.enabled = false;
        }

        public void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            
            if (enabled)
            {
                EnableOutline();
            }
            else
            {
                DisableOutline();
            }
        }
    }
}
