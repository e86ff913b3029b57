/*
 * Wraps a Button so a click is re-raised as OnClickEvent carrying this component, letting
 * listeners read the CountPlayerMax set through SetCountPlayerMax; the outline image starts
 * hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class ButtonCountPlayer : MonoBehaviour
    {
        [SerializeField] private Image _imageOutline;

        private Button _button;

        public event Action<ButtonCountPlayer> OnClickEvent;

        public int CountPlayerMax { get; private set; }
        public Button Button => _button;
        public Image ImageOutline => _imageOutline;

        private void Awake()
        {
            _button = GetComponent<Button>();

            _imageOutline.enabled = false;


            // Removing first means OnClick sits on the button's listener list once, even if it was
            // already there.
            _button.onClick.RemoveListener(OnClick);
            _button.onClick.AddListener(OnClick);
        }

        public void SetCountPlayerMax(int countPlayerMax)
        {
            CountPlayerMax = countPlayerMax;
        }

        public void OnClick()
        {
            OnClickEvent?.Invoke(this);
        }
    }
}
