/*
 * Frees and shows the system cursor, or locks and hides it, then raises the matching static event.
 * Both methods return early when the interface manager reports mobile input.
 */
using System;

namespace General
{
    public static class CursorHandler
    {
        public static event Action OnCursorEnable;
        public static event Action OnCursorDisable;
        
        public static void Enable()
        {
            // On mobile the cursor state does not change and no event fires, so subscribers get no
            // notification there.
            if(Interface.InterfaceManager.Instance.MobileInput.Mobile)
                return;
            
            UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.None;
            UnityEngine.Cursor.visible = true;
            OnCursorEnable?.Invoke();
        }

        public static void Disable()
        {
            if(Interface.InterfaceManager.Instance.MobileInput.Mobile)
                return;
            
            UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.Locked;
            UnityEngine.Cursor.visible = false;
            OnCursorDisable?.Invoke();
        }
    }
}
