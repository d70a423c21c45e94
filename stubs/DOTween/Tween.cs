// Replacement for the DOTween library: tweens, tweeners and sequences stepped by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// Only Normal and Late exist here. DOTween also has Fixed and Manual.
    /// </summary>
    public enum UpdateType { Normal, Late }
    /// <summary>
    /// Only Fast exists here, and DORotate and DOLocalRotate take no other path than the shortest.
    /// DOTween also offers FastBeyond360, WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    /// <summary>A tween's clock: delay, then loops of its duration; Apply moves the values to a point in a loop.</summary>
    public abstract class Tween
    {
        public object id;
        public float timeScale = 1;
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool independent, autoKill = true, playing = true, complete, active = true, started, relative, speedBased, nested;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        internal virtual void Startup() { }
        internal abstract void Apply(int loop, float position);
        internal float TotalTime => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        internal float EaseAt(float p) => curve != null ? curve.Evaluate(p) : Core.Easing.EaseManager.Evaluate(ease, null, p, 1, 1.70158f, 0);

        /// <summary>Moves the tween to <paramref name="time"/> seconds after its creation (delay included).</summary>
        internal void Goto(float time)
        {
            if (!active || complete) return;
            elapsed = time;
            float t = time - delay;
            if (t < 0) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
                if (!active) return;
            }
            bool done = loops >= 0 && t >= duration * loops;
            int loop = done ? loops - 1 : duration > 0 ? (int)(t / duration) : 0;
            completedLoops = done ? loops : loop;
            Apply(loop, done ? duration : t - loop * duration);
            onUpdate?.Invoke();
            if (!done || !active) return;
            complete = true;
            onComplete?.Invoke();
            if (autoKill && complete && !nested) DoKill(false);
        }

        internal void DoComplete()
        {
            if (active && !complete && loops >= 0) Goto(TotalTime);
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst) DoComplete();
            if (!active) return;
            active = false;
            playing = false;
            DOTween.tweens.Remove(this);
            onKill?.Invoke();
            id = null;
            target = null;
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            playing = false;
            complete = false;
            completedLoops = 0;
            elapsed = includeDelay ? 0 : delay;
            if (started) Apply(0, 0);
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool snapping;
        internal abstract void SetFrom(bool isRelative);
    }

    /// <summary>The arithmetic a tweener needs on its value type.</summary>
    internal sealed class Ops<T>
    {
        public Func<T, T, float, T> Lerp;
        public Func<T, T, T> Add;
        public Func<T, T, float> Distance;
        public Func<T, T> Snap;
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _get;
        readonly DOSetter<T> _set;
        readonly Ops<T> _ops;
        readonly T _endValue;
        T _start, _end;
        bool _fromSet;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Ops<T> ops)
        {
            _get = getter; _set = setter; _endValue = endValue; _ops = ops;
            this.duration = duration;
        }

        void Set(T v) => _set(snapping && _ops.Snap != null ? _ops.Snap(v) : v);

        internal override void SetFrom(bool isRelative)
        {
            T current = _get();
            _start = isRelative ? _ops.Add(current, _endValue) : _endValue;
            _end = current;
            _fromSet = true;
            Set(_start);
        }

        internal override void Startup()
        {
            if (!_fromSet)
            {
                _start = _get();
                _end = relative ? _ops.Add(_start, _endValue) : _endValue;
            }
            if (speedBased) duration = duration > 0 ? _ops.Distance(_start, _end) / duration : 0;
        }

        internal override void Apply(int loop, float position)
        {
            float p = duration > 0 ? position / duration : 1;
            float e = EaseAt(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - p : p);
            Set(_ops.Lerp(_start, _end, loopType == LoopType.Incremental ? loop + e : e));
        }
    }

    /// <summary>Tweens and callbacks placed on one timeline, run in the order they were added.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item { public float At; public Tween Tween; public TweenCallback Callback; public bool Fired; }
        readonly List<Item> _items = new List<Item>();
        float _lastStart;

        internal Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                DOTween.tweens.Remove(tween);
                tween.nested = true;
                duration = Math.Max(duration, at + tween.TotalTime);
            }
            _items.Add(new Item { At = at, Tween = tween, Callback = callback });
            _lastStart = at;
            return this;
        }

        internal Sequence Append(Tween tween) => Add(duration, tween, null);
        internal Sequence Join(Tween tween) => Add(_lastStart, tween, null);
        internal Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);
        internal Sequence AppendInterval(float interval) { duration += interval; return this; }

        /// <summary>
        /// Looping affects this method only through position, because the loop index and loopType
        /// are ignored. A Yoyo sequence therefore replays forward, where DOTween plays it
        /// backwards. A callback's Fired flag is never reset, not even by a rewind, so each
        /// callback runs once. DOTween calls it again on each pass.
        /// </summary>
        internal override void Apply(int loop, float position)
        {
            foreach (var item in _items.ToArray())
            {
                if (position < item.At) continue;
                if (item.Tween != null) item.Tween.Goto(position - item.At);
                else if (!item.Fired) { item.Fired = true; item.Callback?.Invoke(); }
                if (!active) return;
            }
        }
    }

    /// <summary>Hidden object whose frame messages step the running tweens; the tweens end with it.</summary>
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        void Update() => DOTween.Step(UpdateType.Normal);
        void LateUpdate() => DOTween.Step(UpdateType.Late);
        void OnDestroy() => DOTween.tweens.Clear();
    }
}
