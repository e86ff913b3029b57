/*
 * Shows one hero as a clickable card. Hovering swaps between the config's enabled and disabled
 * full icons. A click locks the card into the selected look and raises OnClickEvent with the hero
 * config and index. Init must supply the config before hover or click handlers run, since they all
 * read it. Deselect, called from outside, returns the card to the disabled icon and normal scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class HeroCollectorPreview : MonoBehaviour
    {
        [SerializeField] private Image _imageMain;
        [SerializeField] private HoverScaleEffect _hoverScaleEffect;
        [SerializeField] private Button _button;

        private HeroConfig _heroConfig;
        private int _heroIndex;

        public event Action<HeroConfig, int> OnClickEvent;

        public bool IsSelected { get; private set; }

        public void Init(HeroConfig heroConfig, int heroIndex)
        {
            _heroConfig = heroConfig;
            _imageMain.sprite = _heroConfig.IconFullDisable;
            _heroIndex = heroIndex;
            IsSelected = false;

            // Subscribing drops the card's own handlers first, so calling Init again attaches them
            // once.
            Subscribe();
        }

        private void OnEnable()
        {
            Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Unsubscribing first makes Subscribe idempotent, so OnEnable followed by Init, or the
        /// reverse, leaves one handler per source.
        /// </summary>
        private void Subscribe()
        {
            Unsubscribe();
            _hoverScaleEffect.OnPointerEnterEvent += OnPointerEnter;
            _hoverScaleEffect.OnPointerExitEvent += OnPointerExit;
            _button.onClick.AddListener(OnClick);
        }

        private void Unsubscribe()
        {
            _hoverScaleEffect.OnPointerEnterEvent -= OnPointerEnter;
            _hoverScaleEffect.OnPointerExitEvent -= OnPointerExit;
            _button.onClick.RemoveListener(OnClick);
        }

        /// <summary>
        /// A selected card keeps its enabled icon whatever the pointer does.
        /// </summary>
        private void OnPointerEnter()
        {
            if (!IsSelected)
            {
                _imageMain.sprite = _heroConfig.IconFullEnable;
            }
        }

        private void OnPointerExit()
        {
            if (!IsSelected)
            {
                _imageMain.sprite = _heroConfig.IconFullDisable;
            }
        }

        private void OnClick()
        {
            // A second click on a selected card does nothing, so the event fires only on the
            // transition to selected.
            if (IsSelected) return;

            IsSelected = true;
            _imageMain.sprite = _heroConfig.IconFullEnable;
            _hoverScaleEffect.SetSelected(true);
            OnClickEvent?.Invoke(_heroConfig, _heroIndex);
        }

        public void Deselect()
        {
            IsSelected = false;
            _imageMain.sprite = _heroConfig.IconFullDisable;
            _hoverScaleEffect.SetSelected(false);
        }

        public int GetHeroIndex() => _heroIndex;
    }
}
