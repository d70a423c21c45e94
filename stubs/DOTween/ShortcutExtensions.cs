// Replacement for the DOTween library: the shortcut tweens on transforms, UI parts and sprites that src/ calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener On(Tweener t, object target, bool snapping = false) { t.target = target; t.snapping = snapping; return t; }

        static float Vibration(float t, int vibrato, float elasticity)
        {
            float wave = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato)) * (1 - t);
            return wave < 0 ? wave * elasticity : wave;
        }

        static Tweener Punch<T>(DG.Tweening.Core.DOGetter<T> get, DG.Tweening.Core.DOSetter<T> set, T punch, float duration, Func<T, T, float, T> offset)
        {
            var ops = new Ops<T> { Lerp = (a, b, t) => t >= 1 ? a : offset(a, b, t) };
            var tw = DOTween.Make(get, set, punch, duration, ops);
            tw.ease = Ease.Linear;
            return tw;
        }

        static float Shake(float strength, float t, bool fadeOut) => UnityEngine.Random.Range(-strength, strength) * (fadeOut ? 1 - t : 1);

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }

        static readonly Ops<Vector3> RotateOps = new Ops<Vector3>
        {
            Lerp = (a, b, t) => new Vector3(a.x + DeltaAngle(a.x, b.x) * t, a.y + DeltaAngle(a.y, b.y) * t, a.z + DeltaAngle(a.z, b.z) * t),
            Add = DOTween.Vector3Ops.Add,
            Distance = (a, b) => new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)).magnitude
        };

        // Transform
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.position, v => t.position = v, endValue, duration), t, snapping);
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.position.x, x => { var p = t.position; p.x = x; t.position = p; }, endValue, duration), t, snapping);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.position.y, y => { var p = t.position; p.y = y; t.position = p; }, endValue, duration), t, snapping);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.localPosition, v => t.localPosition = v, endValue, duration), t, snapping);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration), t, snapping);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
            => On(DOTween.To(() => t.localScale, v => t.localScale = v, endValue, duration), t);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
            => On(DOTween.To(() => t.localScale.y, y => { var s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration), t);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => On(DOTween.Make(() => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, RotateOps), t);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => On(DOTween.Make(() => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, RotateOps), t);

        /// <summary>Swings the scale out by <paramref name="punch"/> and back, <paramref name="vibrato"/> half-waves dying away.</summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
            => On(Punch(() => t.localScale, v => t.localScale = v, punch, duration,
                (a, b, k) => { float w = Vibration(k, vibrato, elasticity); return new Vector3(a.x + b.x * w, a.y + b.y * w, a.z + b.z * w); }), t);

        /// <summary>Jitters the local position by up to <paramref name="strength"/> each step, back at the start when done.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => On(Punch(() => t.localPosition, v => t.localPosition = v, Vector3.zero, duration,
                (a, b, k) => new Vector3(a.x + Shake(strength, k, fadeOut), a.y + Shake(strength, k, fadeOut), a.z + Shake(strength, k, fadeOut))), t, snapping);
        /// <summary>
        /// Here vibrato and randomness are ignored, and each step adds a fresh random offset of up
        /// to strength on every axis, fading with fadeOut. DOTween instead uses vibrato for the
        /// number of shakes and randomness for how far their direction varies. DOShakePosition
        /// above behaves the same way.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform t, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => On(Punch(() => t.localEulerAngles, v => t.localEulerAngles = v, Vector3.zero, duration,
                (a, b, k) => new Vector3(a.x + Shake(strength, k, fadeOut), a.y + Shake(strength, k, fadeOut), a.z + Shake(strength, k, fadeOut))), t);

        // RectTransform
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration), t, snapping);
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.anchoredPosition.x, x => { var p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }, endValue, duration), t, snapping);
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => t.anchoredPosition.y, y => { var p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, endValue, duration), t, snapping);
        public static Tweener DOPivot(this RectTransform t, Vector2 endValue, float duration)
            => On(DOTween.To(() => t.pivot, v => t.pivot = v, endValue, duration), t);
        public static Tweener DOPunchAnchorPos(this RectTransform t, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
            => On(Punch(() => t.anchoredPosition, v => t.anchoredPosition = v, punch, duration,
                (a, b, k) => { float w = Vibration(k, vibrato, elasticity); return new Vector2(a.x + b.x * w, a.y + b.y * w); }), t, snapping);

        // UI and sprites
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
            => On(DOTween.To(() => g.alpha, a => g.alpha = a, endValue, duration), g);
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
            => On(DOTween.ToAlpha(() => g.color, c => g.color = c, endValue, duration), g);
        public static Tweener DOColor(this Graphic g, Color endValue, float duration)
            => On(DOTween.To(() => g.color, c => g.color = c, endValue, duration), g);
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
            => On(DOTween.ToAlpha(() => r.color, c => r.color = c, endValue, duration), r);
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
            => On(DOTween.To(() => r.color, c => r.color = c, endValue, duration), r);
        public static Tweener DONormalizedPos(this ScrollRect s, Vector2 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => s.normalizedPosition, v => s.normalizedPosition = v, endValue, duration), s, snapping);
        public static Tweener DOHorizontalNormalizedPos(this ScrollRect s, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => s.horizontalNormalizedPosition, v => s.horizontalNormalizedPosition = v, endValue, duration), s, snapping);
        public static Tweener DOVerticalNormalizedPos(this ScrollRect s, float endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => s.verticalNormalizedPosition, v => s.verticalNormalizedPosition = v, endValue, duration), s, snapping);

        /// <summary>Kills the tweens that target this component.</summary>
        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
    }
}
