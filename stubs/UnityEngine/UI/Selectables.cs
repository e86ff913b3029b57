// Stand-in for Unity (UnityEngine.UI): Selectable, Button, InputField, Slider and Dropdown. The host's devices
// press a button with Press() and type or pick through text and value, which raise onValueChanged as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        // Keyboard focus is not modelled: the host's devices act on the controls directly.
        public virtual void Select() { }

        /// <summary>Whether a pointer can use it: interactable, active and enabled, under no disabled canvas and no group blocking raycasts.</summary>
        protected bool Reachable()
        {
            if (!interactable || !isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out Canvas canvas) && !canvas.enabled) return false;
                if (t.TryGetComponent(out CanvasGroup group) && group.enabled && !group.blocksRaycasts) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>The host's click: invokes onClick when the button can be reached; returns whether it did.</summary>
        public bool Press()
        {
            if (!Reachable()) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string _text = "";

        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text
        {
            get => _text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == _text) return;
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField() { }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float _value, _minValue, _maxValue = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => _minValue; set { _minValue = value; this.value = _value; } }
        public float maxValue { get => _maxValue; set { _maxValue = value; this.value = _value; } }
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, _minValue, _maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => _value;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0));
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
