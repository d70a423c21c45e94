// Replacement for the DOTween library: the static entry points, the settings and control extensions, and the eases.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Holds only some of DOTween's eases and lacks DOTween's leading Unset member, so the numeric
    /// values differ from DOTween's. Code that names any other DOTween ease will not build against
    /// this stub.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InExpo, OutExpo, OutBack, InOutBack, OutBounce, Flash }

    public static class DOTween
    {
        public static float timeScale = 1;
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenDriver _driver;

        internal static readonly Ops<float> FloatOps = new Ops<float>
        { Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Distance = (a, b) => Math.Abs(b - a), Snap = v => (float)Math.Round(v) };
        static readonly Ops<int> IntOps = new Ops<int>
        { Lerp = (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), Add = (a, b) => a + b, Distance = (a, b) => Math.Abs(b - a) };
        internal static readonly Ops<Vector2> Vector2Ops = new Ops<Vector2>
        {
            Lerp = (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t), Add = (a, b) => new Vector2(a.x + b.x, a.y + b.y),
            Distance = (a, b) => new Vector2(b.x - a.x, b.y - a.y).magnitude, Snap = v => new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y))
        };
        internal static readonly Ops<Vector3> Vector3Ops = new Ops<Vector3>
        {
            Lerp = (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
            Add = (a, b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z),
            Distance = (a, b) => new Vector3(b.x - a.x, b.y - a.y, b.z - a.z).magnitude,
            Snap = v => new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z))
        };
        static readonly Ops<Color> ColorOps = new Ops<Color>
        {
            Lerp = (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            Add = (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            Distance = (a, b) => Math.Max(Math.Max(Math.Abs(b.r - a.r), Math.Abs(b.g - a.g)), Math.Max(Math.Abs(b.b - a.b), Math.Abs(b.a - a.a)))
        };

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) => Make(getter, setter, endValue, duration, FloatOps);
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) => Make(getter, setter, endValue, duration, IntOps);
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) => Make(getter, setter, endValue, duration, Vector2Ops);
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) => Make(getter, setter, endValue, duration, Vector3Ops);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) => Make(getter, setter, endValue, duration, ColorOps);

        /// <summary>Tweens only the alpha of a colour; the other channels keep what the getter reads each step.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
            => To(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration);

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the tweens whose id or target is <paramref name="targetOrId"/>, completing them first if asked.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !(Equals(t.id, targetOrId) || Equals(t.target, targetOrId))) continue;
                t.DoKill(complete);
                count++;
            }
            return count;
        }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Ops<T> ops)
            => Add(new TweenerCore<T>(getter, setter, endValue, duration, ops));

        internal static T Add<T>(T tween) where T : Tween
        {
            if (_driver == null)
            {
                var go = new GameObject("[DOTween]");
                _driver = go.AddComponent<DOTweenDriver>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            tweens.Add(tween);
            return tween;
        }

        /// <summary>Advances the playing tweens of one update type by this frame's time.</summary>
        internal static void Step(UpdateType type)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing || t.complete || t.updateType != type) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.DoKill(false); continue; }
                float dt = (t.independent ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale * t.timeScale;
                try { t.Goto(t.elapsed + dt); }
                catch (Exception e)
                {
                    // As DOTween's safe mode: the failing tween is killed and the others go on; the engine records the error.
                    EngineLoop.Exceptions.Add(e);
                    Debug.LogException(e);
                    t.DoKill(false);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < 0 ? -1 : Math.Max(1, loops); return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        { t.updateType = updateType; t.independent = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween { t.speedBased = isSpeedBased; return t; }
        public static T From<T>(this T t, bool isRelative) where T : Tweener { t.SetFrom(isRelative); return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.AppendInterval(interval);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.AppendCallback(callback);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);
        public static void Complete(this Tween t) => t.DoComplete();
        public static void Rewind(this Tween t, bool includeDelay = true) => t.DoRewind(includeDelay);
        public static T Play<T>(this T t) where T : Tween { if (t.active) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static bool IsPlaying(this Tween t) => t.active && t.playing && !t.complete;
        public static bool IsComplete(this Tween t) => t.complete;
        public static int CompletedLoops(this Tween t) => t.completedLoops;
        public static float Duration(this Tween t, bool includeLoops = true)
            => !includeLoops ? t.duration : t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
    }

    public static class DOVirtual
    {
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
            => from + (to - from) * Core.Easing.EaseManager.Evaluate(easeType, null, lifetimePercentage, 1, 1.70158f, 0);
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2);

        /// <summary>The eased fraction (0 at the start, 1 at the end) of <paramref name="time"/> within <paramref name="duration"/>.</summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (customEase != null) return customEase(time, duration, overshootOrAmplitude, period);
            float t = duration > 0 ? time / duration : 1, s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1; return t * t * t + 1;
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
                case Ease.InExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.InOutBack:
                    s *= 1.525f; t *= 2;
                    if (t < 1) return 0.5f * (t * t * ((s + 1) * t - s));
                    t -= 2; return 0.5f * (t * t * ((s + 1) * t + s) + 2);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.Flash:
                    // Flashes between start and end (overshootOrAmplitude times, at least once) and ends at the end.
                    int flashes = Math.Max(1, (int)Math.Round(s));
                    // In DOTween, an even overshootOrAmplitude makes Flash end on the start value,
                    // and period shapes the flashes. This stub always ends on the end value and
                    // ignores period.
                    return t >= 1 ? 1 : Math.Abs((float)Math.Sin(t * (2 * flashes + 1) * HalfPi));
                default: return t;
            }
        }
    }
}
