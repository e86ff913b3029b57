/*
 * Base class for UI panels that are shown and hidden by toggling a serialized Canvas's enabled
 * flag, so the GameObject and its scripts keep running while the panel is hidden.
 */
using UnityEngine;

namespace General.Interface
{
    public abstract class Interface_Base :  MonoBehaviour
    {
        [SerializeField] protected Canvas _canvas;
        public Canvas Canvas => _canvas;

        public virtual void Enable()
        {
            if (_canvas != null)
            {
                _canvas.enabled = true;
            }
            else
            {
                // With no canvas assigned, the panel is not shown on this call; the canvas fetched
                // here is only used from the next call on.
                _canvas = GetComponent<Canvas>();
                Debug.LogError("Canvas не назначен в Interface_Base");
            }
        }

        /// <summary>
        /// Does nothing when no canvas is assigned.
        /// </summary>
        public void SwitchEnable()
        {
            if (_canvas != null)
            {
                Debug.Log("SwitchEnable: " + _canvas.enabled);
                if (_canvas.enabled)
                {
                    Disable();
                }
                else
                {
                    Enable();
                }
            }
        }

        public virtual void Disable()
        {
            if (_canvas != null)
            {
                _canvas.enabled = false;
            }
            else
            {
                // As in Enable, a canvas found here only takes effect on later calls.
                if(transform.TryGetComponent<Canvas>(out var canvas))
                    _canvas = canvas;
                Debug.LogError("Canvas не назначен в Interface_Base");
            }
        }

        /// <summary>
        /// Reports false when no canvas is assigned.
        /// </summary>
        public bool IsEnable()
        {
            if(_canvas != null)
                return _canvas.enabled;
            
            return false;
        }
    }
}
