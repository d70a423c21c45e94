using DG.Tweening;
using TMPro;
using UnityEngine;
using Xunit;
namespace Tests.Tween
{
    public class ScratchTmp
    {
        public ScratchTmp() { EngineLoop.Reset(); }
        [Fact] public void Misc()
        {
            // rewind+play loop
            float v = 0; int c = 0; Tweener tw = null;
            tw = DOTween.To(() => v, x => v = x, 1f, 0.5f).SetAutoKill(false).SetUpdate(true).SetDelay(0.5f).OnComplete(() => { c++; tw.Rewind(); tw.Play(); });
            EngineLoop.RunFor(1.05f); Assert.Equal(1, c); Assert.Equal(0f, v);
            EngineLoop.RunFor(1.0f); Assert.Equal(2, c);
            tw.Kill(); Assert.Null(tw.id);
            // yoyo 2 loops ends at start
            float y = 0; var yt = DOTween.To(() => y, x => y = x, 4f, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
            EngineLoop.RunFor(0.5f); Assert.InRange(y, 3.9f, 4f); EngineLoop.RunFor(0.6f); Assert.Equal(0f, y); Assert.Equal(2, yt.CompletedLoops());
            // From relative
            var go = new GameObject("g"); go.transform.localScale = Vector3.one;
            go.transform.DOScale(2f, 0.5f).From(true);
            Assert.Equal(3f, go.transform.localScale.x);
            EngineLoop.RunFor(0.6f); Assert.Equal(1f, go.transform.localScale.x);
            // speed based: 10 units at 20/s -> 0.5s
            float s = 0; DOTween.To(() => s, x => s = x, 10f, 20f).SetSpeedBased(true).SetEase(Ease.Linear);
            EngineLoop.RunFor(0.25f); Assert.InRange(s, 4.5f, 5.5f); EngineLoop.RunFor(0.3f); Assert.Equal(10f, s);
            // rotate shortest path 350 -> 10
            go.transform.eulerAngles = new Vector3(0, 0, 350); go.transform.DORotate(new Vector3(0, 0, 10), 0.5f).SetEase(Ease.Linear);
            EngineLoop.RunFor(0.25f); var z = go.transform.eulerAngles.z; Assert.True(z > 355 || z < 5, z.ToString());
            EngineLoop.RunFor(0.3f); Assert.InRange(go.transform.eulerAngles.z, 9.9f, 10.1f);
            // punch returns
            go.transform.localScale = Vector3.one; go.transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 5, 0.1f);
            EngineLoop.RunFor(0.15f); Assert.NotEqual(1f, go.transform.localScale.x); EngineLoop.RunFor(0.5f); Assert.Equal(1f, go.transform.localScale.x);
            // ToAlpha via text fade, int tween, timeScale
            var tgo = new GameObject("t"); var text = tgo.AddComponent<TextMeshProUGUI>(); text.color = new Color(1, 0, 0, 0);
            text.DOFade(1f, 0.5f); int n = 0; DOTween.To(() => n, x => n = x, 100, 1f).SetEase(Ease.Linear);
            DOTween.timeScale = 2; EngineLoop.RunFor(0.5f); DOTween.timeScale = 1;
            Assert.Equal(1f, text.color.a); Assert.Equal(1f, text.color.r); Assert.Equal(100, n);
            text.text = "ab\ncd"; Assert.Equal(5, text.textInfo.characterCount); Assert.Equal(-2 * text.fontSizeMax, text.textInfo.characterInfo[4].bottomRight.y);
            // destroyed target
            var d = new GameObject("d"); d.transform.DOMoveX(3, 1); Object.DestroyImmediate(d); EngineLoop.RunFor(0.1f);
            Assert.Empty(EngineLoop.Exceptions);
            var inp = new GameObject("i").AddComponent<TMP_InputField>(); inp.characterLimit = 3; inp.text = "abcdef"; Assert.Equal("abc", inp.text);
            string got = null; inp.onEndEdit.AddListener(x => got = x); inp.onEndEdit.Invoke("q"); Assert.Equal("q", got);
            Assert.Equal(1.25f * 0 + EaseManagerCheck(), EaseManagerCheck());
        }
        static float EaseManagerCheck() => DG.Tweening.Core.Easing.EaseManager.Evaluate(Ease.OutBack, null, 500, 500, 1.25f, 0);
    }
}
