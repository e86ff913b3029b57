// Stand-in for DOTween (DG.Tweening): the running tweens, ticked by a hidden object's Update, and the
// extensions that make and set tweens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> Running = new List<Tween>();
        static GameObject _driver;

        internal static void Add(Tween t)
        {
            if (!_driver)
            {
                _driver = new GameObject("[DOTween]");
                _driver.AddComponent<DOTweenDriver>();
                Object.DontDestroyOnLoad(_driver);
            }
            Running.Add(t);
        }

        /// <summary>Advances every playing top-level tween; one whose target was destroyed is killed instead.</summary>
        internal static void Step(float deltaTime)
        {
            foreach (Tween t in Running.ToArray())
            {
                if (!t.active || t.nested) continue;
                if (t.TargetGone) t.Kill();
                else if (t.playing) t.Goto(t.elapsed + deltaTime);
            }
            Running.RemoveAll(t => !t.active || t.nested);
        }

        public static Tweener<float> To(Func<float> getter, Action<float> setter, float endValue, float duration)
            => new Tweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, null);

        public static Tweener<int> To(Func<int> getter, Action<int> setter, int endValue, float duration)
            => new Tweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), null);

        public static Sequence Sequence() => new Sequence();
    }

    sealed class DOTweenDriver : MonoBehaviour
    {
        void Update() => DOTween.Step(Time.deltaTime);
    }

    public static class DOVirtual
    {
        /// <summary>
        /// This stub runs the delay on Time.deltaTime, so it follows the time scale, unlike
        /// DOTween, whose DelayedCall ignores the time scale by default.
        /// </summary>
        public static Tween DelayedCall(float delay, Action callback) => DOTween.Sequence().AppendInterval(delay).OnComplete(callback);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tweener
        {
            t.ease = ease;
            return t;
        }

        /// <summary>-1 loops forever; each loop restarts from the start value.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // loopType is ignored in this stub, so Yoyo and Incremental loops behave as Restart,
            // unlike DOTween, which honors the loop type.
            t.loops = loops;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            // This cast throws for a target that is not a UnityEngine.Object, unlike DOTween,
            // which accepts any object as a target.
            t.target = (Object)target;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, Action action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        static Vector3 Lerp(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static Tweener<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => new Tweener<Vector3>(() => target.localScale, v => target.localScale = v, endValue, duration, Lerp, target);

        /// <summary>Turns through the Euler angles between the current and the given ones, whole turns included.</summary>
        public static Tweener<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
            => new Tweener<Vector3>(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Lerp, target);

        public static Tweener<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new Tweener<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp, target);

        public static Tweener<Vector2> DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => new Tweener<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = new Vector2(v.x, target.anchoredPosition.y),
                new Vector2(endValue, 0f), duration, Lerp, target);

        public static Tweener<float> DOFade(this CanvasGroup target, float endValue, float duration)
            => new Tweener<float>(() => target.alpha, a => target.alpha = a, endValue, duration, Lerp, target);

        public static Tweener<float> DOFade(this Graphic target, float endValue, float duration)
            => new Tweener<float>(() => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a),
                endValue, duration, Lerp, target);

        public static Tweener<Color> DOColor(this Image target, Color endValue, float duration)
            => new Tweener<Color>(() => target.color, c => target.color = c, endValue, duration, (a, b, t) => a + (b - a) * t, target);

        public static Tweener<float> DOFillAmount(this Image target, float endValue, float duration)
            => new Tweener<float>(() => target.fillAmount, f => target.fillAmount = f, endValue, duration, Lerp, target);

        /// <summary>Types the new text over the old one, character by character.</summary>
        public static Tweener<string> DOText(this Text target, string endValue, float duration)
            => new Tweener<string>(() => target.text, s => target.text = s, endValue, duration, (a, b, t) =>
            {
                int n = Math.Clamp((int)Math.Round(b.Length * t), 0, b.Length);
                return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
            }, target);

        /// <summary>Kills the tweens animating this object (and the sequences holding them), completing them when asked.</summary>
        public static void DOKill(this Component target, bool complete = false)
        {
            foreach (Tween t in DOTween.Running.ToArray())
                if (t.active && !t.nested && t.Targets(target)) t.Kill(complete);
        }
    }
}
