/*
 * Declares only events, one per player input action, carrying a move vector, the weapon slot keys
 * pressed or a flag; raising them is left to implementers.
 */
using System;
using UnityEngine;

namespace Online.Player
{
    public interface IInputHandler
    {
        event Action<Vector2> OnMoveEvent;
        event Action OnPressShootEvent;
        event Action OnUnPressShootEvent;
        event Action OnReloadEvent;
        event Action<InputData> OnSwitchNumberKeyEvent;
        event Action OnSwitchNumberNextKeyEvent;
        event Action OnSwitchNumberPreviousKeyEvent;
        event Action OnRightMouseDownEvent;
        event Action OnRightMouseUpEvent;
        event Action OnMobileScopeToggleEvent;
        event Action<bool> OnChangeCharacterEvent;
        /// <summary>
        /// As a Func, this event returns a value to its raiser; with several handlers attached, the
        /// raiser gets only the last handler's result.
        /// </summary>
        event Func<bool, bool> OnChangeCharacterFunc;
    }
}
