/*
 * Loading overlay that, while enabled, cycles sprite frames on a spinner image and appends a
 * growing run of dots to a localized loading label. Enable starts both animations and a 30-second
 * timer that calls Disable. Disable stops the animations, restores the label without dots and
 * cancels the timer. Each animation is held in its own coroutine field so it can be stopped before
 * being restarted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class Interface_Load : Interface_Base
    {
        [SerializeField] private Image _loadingSpinner;
        [SerializeField] private Sprite[] _frames;
        [SerializeField, Min(0.01f)] private float _frameRate = 12f;
        [SerializeField] private bool _useNativeSize = false;
        [SerializeField] private Text _loadingText;
        [SerializeField, Min(0.05f)] private float _dotsInterval = 0.3f;
        [SerializeField, Range(1, 6)] private int _maxDots = 3;

        private Coroutine _animationCoroutine;
        private Coroutine _dotsCoroutine;
        private Coroutine _timeoutCoroutine;
        private string _baseLoadingText;

        private IEnumerator Wait(float time, System.Action action)
        {
            yield return new WaitForSeconds(time);

            action.Invoke();
        }
        private void Awake()
        {
            Disable();
        }
        private void OnDestroy()
        {
            StopFrameAnimation();
            StopDotsAnimation();
        }
        public override void Enable()
        {
            base.Enable();
            StartFrameAnimation();
            StartDotsAnimation();

            // The ??= keeps a pending timer, so enabling again does not extend it; the 30 seconds
            // count from the first Enable since the last Disable.
            _timeoutCoroutine ??= StartCoroutine(Wait(30, () => { Disable(); }));
        }
        public override void Disable()
        {
            base.Disable();
            StopFrameAnimation();
            StopDotsAnimation();

            if (_timeoutCoroutine != null)
            {
                StopCoroutine(_timeoutCoroutine);
                _timeoutCoroutine = null;
            }
        }
        private void StartFrameAnimation()
        {
            if (_loadingSpinner == null) return;
            if (_frames == null || _frames.Length == 0) return;

            // Stopping the previous coroutine first keeps only one frame loop running.
            StopFrameAnimation();
            _loadingSpinner.enabled = true;
            _animationCoroutine = StartCoroutine(AnimateFrames());
        }
        private void StopFrameAnimation()
        {
            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
                _animationCoroutine = null;
            }

            if (_loadingSpinner != null)
            {
                _loadingSpinner.enabled = false;
            }
        }
        private IEnumerator AnimateFrames()
        {
            // With the default 12 frames per second each frame lasts about 0.083 seconds; the
            // inspector minimum of 0.01 keeps the divisor above zero.
            float delay = 1f / _frameRate;
            int index = 0;

            while (_loadingSpinner != null && _frames != null && _frames.Length > 0)
            {
                _loadingSpinner.sprite = _frames[index];

                if (_useNativeSize)
                    _loadingSpinner.SetNativeSize();

                index++;
                // Wraps to the first frame, so with 4 frames the sequence is 0, 1, 2, 3, 0.
                if (index >= _frames.Length)
                    index = 0;

                yield return new WaitForSeconds(delay);
            }
        }
        private void StartDotsAnimation()
        {
            bool isActiveLoadingText = _loadingText != null;
            if (!isActiveLoadingText) return;

            StopDotsAnimation();

            _baseLoadingText = GetLocalizedLoadingBaseText();
            // The first coroutine step runs inside StartCoroutine, so this full-dots text is
            // replaced at once by a single dot.
            SetCurrentText(_baseLoadingText + new string('.', _maxDots));

            _dotsCoroutine = StartCoroutine(AnimateDots());
        }
        private void StopDotsAnimation()
        {
            if (_dotsCoroutine != null)
            {
                StopCoroutine(_dotsCoroutine);
                _dotsCoroutine = null;
            }

            // _baseLoadingText stays null until the dots first start, so the Disable called from
            // Awake leaves the label untouched.
            if (!string.IsNullOrEmpty(_baseLoadingText))
            {
                SetCurrentText(_baseLoadingText);
            }
        }
        private IEnumerator AnimateDots()
        {
            int count = 0;

            while (true)
            {
                // Cycles the dot count through 1 to _maxDots; with 3 it goes 1, 2, 3, 1.
                count = (count % _maxDots) + 1;
                string dots = new string('.', count);

                SetCurrentText(_baseLoadingText + dots);

                yield return new WaitForSeconds(_dotsInterval);
            }
        }
        private string GetCurrentText()
        {
            if (_loadingText != null)
            {
                return _loadingText.text;
            }

            return string.Empty;
        }
        private void SetCurrentText(string value)
        {
            if (_loadingText != null)
            {
                _loadingText.text = value;
            }
        }
        private string GetLocalizedLoadingBaseText()
        {
            // Russian when YG2.lang is "ru", English otherwise.
            return YG2.lang == "ru" ? "Загрузка" : "Loading";
        }
    }
}
