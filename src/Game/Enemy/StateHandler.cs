/*
 * Tracks whether the character may move, attack, rotate and jump, and raises an event when one of
 * these flags is set. Init stores the input handler and controller, reads the default speed from
 * the current hero config, then subscribes to game loop phase events, the character-change event
 * and cursor events, whose handlers flip the flags. OnDestroy removes those subscriptions.
 * SetVelocity scales the controller's max stable move speed as a percentage of the default.
 */
using Game.Loop;
using General;
using General.Interface;
using Online.Player;
using System;
using UnityEngine;

namespace Game.Enemy
{
    public class StateHandler : MonoBehaviour, IStateHandler
    {
        #region Fields
        /// <summary>
        /// Source of the character-change event; when null, that subscription is skipped.
        /// </summary>
        private IInputHandler _inputHandler;
        /// <summary>
        /// Full speed that SetVelocity scales; Init overwrites it with the hero config value.
        /// </summary>
        public float DefaultMaxMoveSpeed;

        private KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked _conrtoller;
        #endregion
        #region Unity lifecycle
        /// <summary>
        /// Unsubscribe looks up the current GameLoop_Timer instance, so if it is gone by then the
        /// loop handlers are not removed.
        /// </summary>
        private void OnDestroy()
        {
            Unsubscribe();
        }
        #endregion
        #region Methods
        public void Init(IInputHandler inputHandler, KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked conrtoller)
        {
            _inputHandler = inputHandler;
            _conrtoller = conrtoller;

            // Must be set before any SetVelocity call, otherwise the percentage scales the field's
            // earlier value.
            DefaultMaxMoveSpeed = InterfaceManager.Instance.Character.Hero.CurrentHeroConfig.MaxStableMoveSpeed;
            // Runs after _inputHandler is assigned, so the character-change handler can be
            // attached.
            Subscribe();

            var loop = GameLoop_Timer.Instance;
            if (loop != null)
            {
                // Catches a prepare phase already underway when Init runs, since its start event
                // was missed; OnPrepareStart has an empty body.
                if (loop.IsPrepare.Value)
                    OnPrepareStart();
            }
        }
        private void Subscribe()
        {
            var loop = GameLoop_Timer.Instance;
            if (loop != null)
            {
                loop.OnPrepareStartEvent += OnPrepareStart;
                loop.OnPrepareEndEvent += OnPrepareEnd;
                loop.OnMainStartEvent += OnMainStart;
                loop.OnMainEndEvent += OnMainEnd;
                loop.OnVoteStartEvent += OnVoteStart;
                loop.OnVoteEndEvent += OnVoteEnd;
            }
            if(_inputHandler != null)
                _inputHandler.OnChangeCharacterEvent += OnChangeCharacter;

            CursorHandler.OnCursorEnable += OnCursorEnable;
            CursorHandler.OnCursorDisable += OnCursorDisable;
        }
        private void Unsubscribe()
        {
            var loop = GameLoop_Timer.Instance;
            if (loop != null)
            {
                loop.OnPrepareStartEvent -= OnPrepareStart;
                loop.OnPrepareEndEvent -= OnPrepareEnd;
                loop.OnMainStartEvent -= OnMainStart;
                loop.OnMainEndEvent -= OnMainEnd;
                loop.OnVoteStartEvent -= OnVoteStart;
                loop.OnVoteEndEvent -= OnVoteEnd;
            }
            if (_inputHandler != null)
                _inputHandler.OnChangeCharacterEvent -= OnChangeCharacter;

            CursorHandler.OnCursorEnable -= OnCursorEnable;
            CursorHandler.OnCursorDisable -= OnCursorDisable;
        }

        #region State
        public bool CanMove { get; private set; } = true;
        public bool CanAttack { get; private set; } = true;
        public bool CanRotate { get; private set; } = true;
        public bool CanJump { get; private set; } = true;
        /// <summary>
        /// Vote and cursor-enable both lock move, attack and rotate. Because the flags are plain
        /// booleans, whichever of vote-end or cursor-disable comes first unlocks all three.
        /// </summary>
        private void OnVoteStart()
        {
            SetCanMove(false);
            SetCanAttack(false);
            SetCanRotate(false);
        }

        private void OnVoteEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
            SetCanRotate(true);
        }

        public event Action<bool> OnCanMoveChanged;
        public event Action<bool> OnCanAttackChanged;
        public event Action<bool> OnCanRotateChanged;
        public event Action<bool> OnCanJumpChanged;
        private void OnPrepareStart()
        {
        }
        /// <summary>
        /// Prepare end, main start and main end all restore move and attack but leave rotation as
        /// it is.
        /// </summary>
        private void OnPrepareEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }

        private void OnMainStart()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }

        private void OnMainEnd()
        {
            SetCanMove(true);
            SetCanAttack(true);
        }

        /// <summary>
        /// True enables move and attack, false disables both; rotation is untouched.
        /// </summary>
        private void OnChangeCharacter(bool isEnable)
        {
            SetCanMove(isEnable);
            SetCanAttack(isEnable);
        }

        private void OnCursorEnable()
        {
            SetCanMove(false);
            SetCanAttack(false);
            SetCanRotate(false);
        }

        private void OnCursorDisable()
        {
            SetCanMove(true);
            SetCanAttack(true);
            SetCanRotate(true);
        }
        #endregion
        #region Setters
        /// <summary>
        /// Has no equality check, so OnCanRotateChanged fires on every call, even when the value is
        /// unchanged.
        /// </summary>
        public void SetCanRotate(bool value)
        {
            CanRotate = value;
            OnCanRotateChanged?.Invoke(value);
        }
        /// <summary>
        /// Raises OnCanMoveChanged only on an actual change, so repeated calls with the same value
        /// are silent.
        /// </summary>
        public void SetCanMove(bool value)
        {
            if(CanMove == value)
                return;
            CanMove = value;
            OnCanMoveChanged?.Invoke(value);
        }
        public void SetCanAttack(bool value)
        {
            if (CanAttack == value)
                return;
            CanAttack = value;
            OnCanAttackChanged?.Invoke(value);
        }
        public void SetCanJump(bool value)
        {
            if (CanJump == value)
                return;

            CanJump = value;
            OnCanJumpChanged?.Invoke(value);
        }
        /// <summary>
        /// persent is a percent of DefaultMaxMoveSpeed. With a default of 8, a value of 50 gives 4,
        /// and 100 or more gives 8. Zero or a negative value leaves the speed unchanged, and
        /// nothing happens until Init supplies a controller.
        /// </summary>
        public void SetVelocity(float persent)
        {
            if (_conrtoller != null)
            {
                if (persent <= 0)
                    return;
                if (persent < 100)
                    _conrtoller.MaxStableMoveSpeed = DefaultMaxMoveSpeed * persent / 100;
                else
                    _conrtoller.MaxStableMoveSpeed = DefaultMaxMoveSpeed;
            }
        }
        #endregion
        #endregion
    }
}
