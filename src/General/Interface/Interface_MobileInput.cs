/*
 * Overlay for touch controls that can be shown only when Mobile is true. Start hides the panel and
 * the right-mouse button, then sets Mobile from the inspector flag through IsMobileDevice. Enable
 * does nothing while Mobile is false, while Disable hides the panel unconditionally. Other code
 * reaches the weapon view, right-mouse button and touchpad through properties.
 */
using SimpleInputNamespace;
using UnityEngine;


namespace General.Interface
{
    public class Interface_MobileInput : Interface_Base
    {
        [SerializeField] private Interface_MobileInput_WeaponView _weaponViewCollector;
        public Interface_MobileInput_WeaponView WeaponViewCollector => _weaponViewCollector;
        [SerializeField] private bool _testInIspector;
        [SerializeField] private GameObject _buttonRightMouse;
        public GameObject ButtonRightMouse => _buttonRightMouse;
        [SerializeField] private Touchpad _touchPad;
        public Touchpad TouchPad => _touchPad;
        public bool Mobile { get; private set; }
        private void Start()
        {
            // The browser-side touch check is requested here, but Mobile comes only from
            // IsMobileDevice, which follows _testInIspector.
            Application.ExternalEval("checkForTouchDevice()");
            Disable();
            _buttonRightMouse.SetActive(false);
            Mobile = IsMobileDevice();
        }
        /// <summary>
        /// Mobile stays false until Start runs, so earlier Enable calls have no effect.
        /// </summary>
        public override void Enable()
        {
            if (Mobile)
            {
                base.Enable();
            }
        }
        public override void Disable()
        {
            base.Disable();
        }

        /// <summary>
        /// Also writes Mobile, so each call resyncs it with _testInIspector.
        /// </summary>
        public bool IsMobileDevice()
        {
            Mobile = _testInIspector;
            return Mobile;
        }
    }
}
