/*
 * Exposes two parameterless Action events, one for pointer enter and one for pointer exit.
 */
using System;

namespace General.Interface
{
    public interface IHoverScaleEffect
    {
        event Action OnPointerEnterEvent;
        event Action OnPointerExitEvent;
    }
}
