// Stand-in for SimpleInput (SimpleInputNamespace): the touch pad, with the game's IsTouch and OnUnPressTouchEvent.
using System;
using UnityEngine;

namespace SimpleInputNamespace
{
    public class Touchpad : MonoBehaviour
    {
        public bool IsTouch { get; private set; }
        public event Action OnUnPressTouchEvent;

        /// <summary>The host's device: touches or releases the pad; a release raises OnUnPressTouchEvent.</summary>
        public void SetTouch(bool touch)
        {
            bool released = IsTouch && !touch;
            IsTouch = touch;
            if (released) OnUnPressTouchEvent?.Invoke();
        }
    }
}
