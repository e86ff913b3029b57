/*
 * Polls keyboard, mouse and on-screen touch controls once per frame on clients and turns them into
 * events. It reads SimpleInput or Unity Input depending on whether the interface reports mobile
 * input. Update runs each reader in a fixed order: held controls fire every frame they are active,
 * while menu keys open a panel only when the other menus and the chat are closed, then show the
 * cursor. A flag records whether the player has moved or shot, and CanChange passes it to a
 * subscriber that decides whether the character may change.
 */
using UnityEngine;
using System;
using General.Interface;
using General;
using FishNet;

namespace Online.Player
{
    public class InputHandler : MonoBehaviour, IInputHandler
    {
        public event Action OnJumpEvent;
        public event Action OnPressShootEvent;
        public event Action OnUnPressShootEvent;
        public event Action<InputData> OnSwitchNumberKeyEvent;
        public event Action OnSwitchNumberNextKeyEvent;
        public event Action OnSwitchNumberPreviousKeyEvent;
        public event Action OnReloadEvent;
        public event Action<Vector2> OnMoveEvent;
        public event Action OnRightMouseDownEvent;
        public event Action OnRightMouseUpEvent;
        public event Action OnMobileScopeToggleEvent;
        public event Action OnChangeTeamEvent;

        /// <summary>
        /// The subscriber receives the moved-or-shot flag; with no subscriber, CanChange treats the
        /// answer as false.
        /// </summary>
        public event Func<bool, bool> OnChangeCharacterFunc;
        /// <summary>
        /// Carries whether the character panel was already open when the key was pressed.
        /// </summary>
        public event Action<bool> OnChangeCharacterEvent;

        public event Action OnCursorEnableEvent;
        public event Action OnCursorDisableEvent;

        /// <summary>
        /// Set by Move and Shoot and never cleared in this class, so after the first move or shot
        /// it stays true for the object's lifetime.
        /// </summary>
        private bool _isMoveOrShoot;

        /// <summary>
        /// On mobile, the shoot release comes from the touch pad's event rather than from polling,
        /// so the subscription follows enable and disable.
        /// </summary>
        public void OnEnable()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                InterfaceManager.Instance.MobileInput.TouchPad.OnUnPressTouchEvent += OnUnPressTouchEvent;
            }
        }

        public void OnDisable()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                InterfaceManager.Instance.MobileInput.TouchPad.OnUnPressTouchEvent -= OnUnPressTouchEvent;
            }
        }

        private void OnUnPressTouchEvent()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                OnUnPressShootEvent?.Invoke();
            }
        }

        private void Update()
        {
            // Once a server is running, this component reads no input, so a host raises no input
            // events from it.
            if (InstanceFinder.IsServerStarted)
            {
                return;
            }

            Jump();
            Move();
            Reload();
            Shoot();
            SwitchKey();
            PlayerList();
            Settings();
            Exit();
            ChangeTeam();
            ChangeCharacter();
        }

        /// <summary>
        /// Keys pressed in the same frame share one InputData, so pressing 1 and 3 together raises
        /// a single event with IsKey1 and IsKey3 set.
        /// </summary>
        private void SwitchKey()
        {
            var inputData = new InputData();
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                if (SimpleInput.GetButtonDown("FirstWeapon"))
                {
                    inputData.IsKey1 = true;
                }

                if (SimpleInput.GetButtonDown("SecondWeapon"))
                {
                    inputData.IsKey2 = true;
                }

                if (SimpleInput.GetButtonDown("ThirdWeapon"))
                {
                    inputData.IsKey3 = true;
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    inputData.IsKey1 = true;
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    inputData.IsKey2 = true;
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    inputData.IsKey3 = true;
                }

                // Scrolling works only on desktop: a positive value selects the next slot and a
                // negative value the previous one, at most once per frame.
                float scrollWheelInput = Input.GetAxis("Mouse ScrollWheel");
                if (scrollWheelInput != 0)
                {
                    if (scrollWheelInput > 0)
                    {
                        OnSwitchNumberNextKeyEvent?.Invoke();
                    }
                    else
                    {
                        OnSwitchNumberPreviousKeyEvent?.Invoke();
                    }
                }
            }

            // The event fires only when at least one slot key was pressed.
            if (inputData.IsKey1 || inputData.IsKey2 || inputData.IsKey3)
            {
                OnSwitchNumberKeyEvent?.Invoke(inputData);
            }
        }

        /// <summary>
        /// The player list stays open while its key is held: it is shown on press and hidden on
        /// release.
        /// </summary>
        private void PlayerList()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                if (SimpleInput.GetButtonDown("PlayerList"))
                {
                    InterfaceManager.Instance?.PlayerList?.Enable();
                }

                if (SimpleInput.GetButtonUp("PlayerList"))
                {
                    InterfaceManager.Instance?.PlayerList?.Disable();
                }

                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                InterfaceManager.Instance?.PlayerList?.Enable();
            }

            if (Input.GetKeyUp(KeyCode.Tab))
            {
                InterfaceManager.Instance?.PlayerList?.Disable();
            }
        }

        private void Settings()
        {
            if (Input.GetKeyDown(KeyCode.Period))
            {
                // Settings opens only when the quit, team and character panels and the chat are
                // closed; each menu key checks the other menus in the same way.
                bool isAnyMenuOpen = InterfaceManager.Instance.Quit.IsEnable()
                    || InterfaceManager.Instance.ChoseTeam.IsEnable()
                    || InterfaceManager.Instance.Character.IsEnable()
                    || InterfaceManager.Instance.Chat.IsChatOpen;
                if (!isAnyMenuOpen)
                {
                    InterfaceManager.Instance?.Setting?.Enable();
                    CursorHandler.Enable();
                }
            }
        }

        private void Exit()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                bool isAnyMenuOpen = InterfaceManager.Instance.Setting.IsEnable()
                    || InterfaceManager.Instance.ChoseTeam.IsEnable()
                    || InterfaceManager.Instance.Character.IsEnable()
                    || InterfaceManager.Instance.Chat.IsChatOpen;
                if (!isAnyMenuOpen)
                {
                    InterfaceManager.Instance?.Quit?.Enable();
                    CursorHandler.Enable();
                }
            }
        }

        private void Shoot()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                // On mobile, shooting repeats each frame the touch pad reports a touch, and the
                // right-mouse button toggles the scope instead of sending down and up.
                if (InterfaceManager.Instance?.MobileInput?.TouchPad.IsTouch == true)
                {
                    OnPressShootEvent?.Invoke();
                    _isMoveOrShoot = true;
                }

                if (SimpleInput.GetButtonDown("RightMouse"))
                {
                    OnMobileScopeToggleEvent?.Invoke();
                }

                return;
            }

            // GetMouseButton is true every frame the left button is held, so OnPressShootEvent
            // repeats; GetMouseButtonUp fires the release once.
            if (Input.GetMouseButton(0))
            {
                OnPressShootEvent?.Invoke();
                _isMoveOrShoot = true;
            }

            if (Input.GetMouseButtonUp(0))
            {
                OnUnPressShootEvent?.Invoke();
            }

            if (Input.GetMouseButtonDown(1))
            {
                OnRightMouseDownEvent?.Invoke();
            }

            if (Input.GetMouseButtonUp(1))
            {
                OnRightMouseUpEvent?.Invoke();
            }
        }

        private void Jump()
        {
            // On mobile, Jump and Reload return at once, so their SimpleInput buttons are only
            // read on desktop, alongside the keyboard.
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Space) || SimpleInput.GetButtonDown("Jump"))
            {
                OnJumpEvent?.Invoke();
            }
        }

        private void Move()
        {
            // The moved flag counts either input source, but the direction sent comes from one
            // only: SimpleInput axes on mobile, Unity axes on desktop.
            var withDownMovement = Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0;
            var withMobileMovement = SimpleInput.GetAxis("Horizontal") != 0 || SimpleInput.GetAxis("Vertical") != 0;
            bool isMobile = InterfaceManager.Instance?.MobileInput?.Mobile == true;

            if (withDownMovement || withMobileMovement)
            {
                _isMoveOrShoot = true;
            }

            var direction = Vector2.zero;

            if (isMobile)
            {
                if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
                {
                    direction = new Vector2(
                        SimpleInput.GetAxis("Horizontal"),
                        SimpleInput.GetAxis("Vertical")
                    );
                }
            }
            else
            {
                direction = new Vector2(
                    Input.GetAxis("Horizontal"),
                    Input.GetAxis("Vertical")
                );
            }

            // Sent every frame even when zero, so listeners such as the animation see the player
            // stop.
            OnMoveEvent?.Invoke(direction);
        }

        private void Reload()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.R) || SimpleInput.GetButtonDown("Reload"))
            {
                OnReloadEvent?.Invoke();
            }
        }

        private void ChangeTeam()
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                bool isAnyMenuOpen = InterfaceManager.Instance.Character.IsEnable()
                    || InterfaceManager.Instance.Setting.IsEnable()
                    || InterfaceManager.Instance.Quit.IsEnable()
                    || InterfaceManager.Instance.Chat.IsChatOpen;
                if (!isAnyMenuOpen)
                {
                    // The team event fires before the team panel opens.
                    OnChangeTeamEvent?.Invoke();
                    InterfaceManager.Instance?.ChoseTeam.Enable();
                    CursorHandler.Enable();
                }
            }
        }

        private void ChangeCharacter()
        {
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                if (CanChange())
                {
                    bool isAnyMenuOpen = InterfaceManager.Instance.Setting.IsEnable()
                        || InterfaceManager.Instance.Quit.IsEnable()
                        || InterfaceManager.Instance.ChoseTeam.IsEnable()
                        || InterfaceManager.Instance.Chat.IsChatOpen;
                    if (!isAnyMenuOpen)
                    {
                        // Passes the panel's state before Enable, so true means the key was
                        // pressed with the character panel already open.
                        OnChangeCharacterEvent?.Invoke(InterfaceManager.Instance.Character.IsEnable());
                        InterfaceManager.Instance.Character.Enable();
                        CursorHandler.Enable();
                    }
                }
            }
        }

        /// <summary>
        /// Requires an interface, a subscriber that approves the moved-or-shot flag, and a closed
        /// team panel.
        /// </summary>
        private bool CanChange()
        {
            return InterfaceManager.Instance != null
                && (OnChangeCharacterFunc?.Invoke(_isMoveOrShoot) ?? false)
                && !InterfaceManager.Instance.ChoseTeam.IsEnable();
        }
    }
}
