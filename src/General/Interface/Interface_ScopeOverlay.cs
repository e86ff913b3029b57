/*
 * Shows the scope overlay while aiming, plus a charge bar with a damage readout. Showing and
 * hiding fade the overlay's alpha over 0.1 s, killing any running fade first so only one tween
 * owns the color; the bar likewise keeps a single fill tween. Callers feed a 0–1 progress value
 * and can read it back with GetCurrentProgress.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ScopeOverlay : Interface_Base
    {
        [SerializeField] private Image _scopeOverlay;
        [SerializeField] private Image _scopeProgressBar;
        [SerializeField] private Text _scopeProgressText;
        
        private Tween _tween;
        private Tween _progressTween;
        private float _currentProgress = 0f;
        
        /// <summary>
        /// Starts hidden, fully transparent and with empty progress, so the first enable fades in
        /// from zero.
        /// </summary>
        private void Awake()
        {
            Disable();
            Color color = _scopeOverlay.color;
            color.a = 0f;
            _scopeOverlay.color = color;
            
            if (_scopeProgressBar != null)
            {
                _scopeProgressBar.fillAmount = 0f;
            }
            
            if (_scopeProgressText != null)
            {
                _scopeProgressText.text = "0";
            }
        }

        public void EnableScopeOverlay()
        {
            Enable();
            
            Color color =  _scopeOverlay.color;
            color.a = 1f;
            _tween?.Kill();
            _tween = _scopeOverlay.DOColor(color, 0.1f);
        }

        public void DisableScopeOverlay()
        {
            Disable();
            
            Color color = _scopeOverlay.color;
            color.a = 0f;
            _tween?.Kill();
            _tween = _scopeOverlay.DOColor(color, 0.1f).OnComplete(() => Disable());
            
            ResetScopeProgress();
        }

        /// <summary>
        /// Progress is clamped to 0–1 and mapped linearly onto the damage range. With the defaults
        /// 50 and 250, progress 0.5 shows 150, and 1.4 is clamped to 1 and shows 250.
        /// </summary>
        public void UpdateScopeProgress(float progress, int minDamage = 50, int maxDamage = 250)
        {
            _currentProgress = Mathf.Clamp01(progress);

            if (_scopeProgressBar != null)
            {
                _progressTween?.Kill();
                _progressTween = _scopeProgressBar.DOFillAmount(_currentProgress, 0.1f);
            }

            if (_scopeProgressText != null)
            {
                int currentDamage = Mathf.RoundToInt(Mathf.Lerp(minDamage, maxDamage, _currentProgress));
                _scopeProgressText.text = $"{currentDamage}";
            }
        }

        public void ResetScopeProgress()
        {
            _currentProgress = 0f;
            
            if (_scopeProgressBar != null)
            {
                // The fill tween is killed before the fill is zeroed, so a running tween cannot
                // overwrite the reset.
                _progressTween?.Kill();
                _scopeProgressBar.fillAmount = 0f;
            }
            
            if (_scopeProgressText != null)
            {
                _scopeProgressText.text = "0";
            }
        }

        public float GetCurrentProgress()
        {
            return _currentProgress;
        }
    }
}
