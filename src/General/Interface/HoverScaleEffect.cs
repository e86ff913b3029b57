/*
 * Scales its transform up on pointer enter and back down on exit with a DOTween tween, and
 * re-raises both pointer events for other components. The selected state pins the enlarged scale
 * and suppresses the hover tweens, though the events are still raised. All target scales derive
 * from the scale captured in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;

namespace General.Interface
{
    public class HoverScaleEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IHoverScaleEffect
    {
        [SerializeField] private float _scaleMultiplier = 1.1f; // Множитель увеличения размера
        [SerializeField] private float _scaleDuration = 0.2f;    // Длительность анимации

        private Vector3 _originalScale;
        private Tweener _scaleTween;
        private bool _isSelected;
        public event Action OnPointerEnterEvent;
        public event Action OnPointerExitEvent;
        private void Awake()
        {
            _originalScale = transform.localScale;
        }

        private void OnDestroy()
        {
            _scaleTween?.Kill();
        }

        public void SetSelected(bool isSelected)
        {
            _isSelected = isSelected;

            if (isSelected)
            {
                _scaleTween?.Kill();
                // Set directly without a tween; for example, an original scale of (1, 1, 1) with
                // the default multiplier 1.1 gives (1.1, 1.1, 1.1).
                transform.localScale = _originalScale * _scaleMultiplier;
            }
            else
            {
                _scaleTween?.Kill();
                transform.localScale = _originalScale;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_isSelected)
            {
                // Killing the running tween first stops enter and exit animations from fighting
                // over the scale.
                _scaleTween?.Kill();
                _scaleTween = transform.DOScale(_originalScale * _scaleMultiplier, _scaleDuration).SetEase(Ease.OutBack);
            }

            OnPointerEnterEvent?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isSelected)
            {
                _scaleTween?.Kill();
                _scaleTween = transform.DOScale(_originalScale, _scaleDuration).SetEase(Ease.OutBack);
            }

            OnPointerExitEvent?.Invoke();
        }
    }
}
