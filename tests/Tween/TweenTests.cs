/*
 * Runs DOTween tweens and sequences by advancing the engine loop in simulated seconds. The tests
 * check eased values at set times, that completion and kill callbacks run exactly once, and that
 * killing by id or by target works. They also check that a sequence's callbacks, tween and
 * interval run back to back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace Tests.Tween
{
    /// <summary>Tweens driven by the engine stand-in's frame loop (60 frames per simulated second).</summary>
    public class TweenTests
    {
        public TweenTests() { EngineLoop.Reset(); }

        [Fact]
        public void EasedTweenReachesEndAndCompletesOnce()
        {
            float v = 0;
            int completed = 0;
            // The tween runs from 0 to 10 over one second, and only starts after a half-second
            // delay.
            DOTween.To(() => v, x => v = x, 10f, 1f).SetEase(Ease.InQuad).SetDelay(0.5f).OnComplete(() => completed++);

            EngineLoop.RunFor(0.5f);
            Assert.InRange(v, 0f, 0.01f); // still in its delay
            EngineLoop.RunFor(0.5f);
            // At 1 s the tween is 0.5 s in, and InQuad gives 0.5² = 0.25 of 10 = 2.5. The range
            // allows for frame steps.
            Assert.InRange(v, 2.4f, 2.6f); // InQuad at half time: a quarter of the way
            Assert.Equal(0, completed);
            // At 2 s the tween is well past its end, so it must have finished and completed
            // exactly once.
            EngineLoop.RunFor(1f);
            Assert.Equal(10f, v);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void KillByIdStopsAndKillWithCompleteJumpsToEnd()
        {
            float v = 0;
            var id = new object();
            bool killed = false;
            DOTween.To(() => v, x => v = x, 10f, 1f).SetEase(Ease.Linear).SetId(id).OnKill(() => killed = true);
            var t = new GameObject("t").transform;
            int moved = 0;
            t.DOMoveX(5f, 1f).OnComplete(() => moved++);

            EngineLoop.RunFor(0.25f);
            float at = v;
            // A linear tween 0.25 s into one second gives about 2.5.
            Assert.InRange(at, 2f, 3f);
            Assert.Equal(1, DOTween.Kill(id));
            Assert.True(killed);
            // Passing true completes the move before killing it, so x jumps to 5 and OnComplete
            // runs once.
            Assert.Equal(1, t.DOKill(true));
            Assert.Equal(5f, t.position.x);
            Assert.Equal(1, moved);
            EngineLoop.RunFor(1f);
            // The killed tween no longer writes, so further frames leave v where it was killed.
            Assert.Equal(at, v);
        }

        [Fact]
        public void SequenceRunsItsPartsInOrder()
        {
            var log = new List<string>();
            float v = 0;
            var s = DOTween.Sequence();
            s.AppendCallback(() => log.Add("a"));
            s.Append(DOTween.To(() => v, x => v = x, 1f, 0.5f).OnComplete(() => log.Add("tween")));
            s.AppendInterval(0.5f);
            s.AppendCallback(() => log.Add("b"));
            s.OnComplete(() => log.Add("done"));

            EngineLoop.RunFor(0.25f);
            // The first callback runs at the start, and the half-second tween is midway.
            Assert.Equal(new[] { "a" }, log);
            Assert.InRange(v, 0.1f, 0.9f);
            EngineLoop.RunFor(0.5f);
            // At 0.75 s the tween has ended, but the interval that follows lasts until 1.0 s, so
            // "b" has not run yet.
            Assert.Equal(new[] { "a", "tween" }, log);
            Assert.Equal(1f, v);
            EngineLoop.RunFor(0.5f);
            // At 1.25 s the interval is over, so "b" runs and then the sequence's own OnComplete.
            Assert.Equal(new[] { "a", "tween", "b", "done" }, log);
        }
    }
}
