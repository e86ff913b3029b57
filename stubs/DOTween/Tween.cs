// Stand-in for DOTween (DG.Tweening): tweens, tweeners, sequences and eases, advanced on the peer's clock.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InBack, OutBack }
    public enum LoopType { Restart }
    public enum RotateMode { FastBeyond360 }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1;
        internal bool active = true, playing = true, completed, nested;
        internal Object target;
        internal Action onComplete, onUpdate;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal bool TargetGone => target is not null && !target;
        internal virtual bool Targets(Object o) => ReferenceEquals(target, o);

        /// <summary>Sets what the tween animates to its state at a time within one loop.</summary>
        internal abstract void Render(float time);

        /// <summary>Moves to a time counted over all loops; on reaching the end, OnComplete runs once and a top-level tween dies.</summary>
        internal void Goto(float time)
        {
            float full = FullDuration;
            elapsed = Math.Min(time, full);
            Render(elapsed >= full ? duration : duration > 0 ? elapsed % duration : 0);
            onUpdate?.Invoke();
            if (elapsed < full || completed) return;
            completed = true;
            onComplete?.Invoke();
            if (!nested) active = false;
        }

        public bool IsActive() => active;
        public void Pause() => playing = false;

        public void Kill(bool complete = false)
        {
            if (active && complete && loops >= 0) Goto(FullDuration);
            active = false;
        }

        public void Restart()
        {
            if (!active) return;
            playing = true;
            completed = false;
            Goto(0);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return t * (2 - t);
            }
        }
    }

    /// <summary>Tweens a value from its start (read when the tween first runs, or given by From) to its end.</summary>
    public sealed class Tweener<T> : Tweener
    {
        readonly Func<T> _getter;
        readonly Action<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly T _end;
        T _start;
        bool _started;

        internal Tweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp, Object target)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
            this.duration = duration;
            this.target = target;
            DOTween.Add(this);
        }

        public Tweener<T> From(T from, bool setImmediately = true)
        {
            _start = from;
            _started = true;
            if (setImmediately && !TargetGone) _setter(from);
            return this;
        }

        internal override void Render(float time)
        {
            if (TargetGone) return;
            if (!_started)
            {
                _start = _getter();
                _started = true;
            }
            _setter(_lerp(_start, _end, Evaluate(ease, duration > 0 ? time / duration : 1)));
        }
    }

    /// <summary>Tweens placed on a timeline: Append after what is there, Join alongside the last one placed.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _items = new List<(float, Tween)>();
        float _lastAt;

        internal Sequence() => DOTween.Add(this);

        public Sequence Append(Tween t) => Insert(_lastAt = duration, t);
        public Sequence Join(Tween t) => Insert(_lastAt, t);

        public Sequence AppendInterval(float interval)
        {
            _lastAt = duration;
            duration += interval;
            return this;
        }

        Sequence Insert(float at, Tween t)
        {
            DOTween.Running.Remove(t);
            t.nested = true;
            _items.Add((at, t));
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal override bool Targets(Object o) => base.Targets(o) || _items.Exists(i => i.tween.Targets(o));

        internal override void Render(float time)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                (float at, Tween t) = _items[i];
                if (time >= at && t.active && !t.completed) t.Goto(time - at);
            }
        }
    }
}
