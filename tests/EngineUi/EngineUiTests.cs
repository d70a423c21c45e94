/*
 * Exercises UI components under simulated input. A Button and an EventTrigger are driven through
 * their pointer handler interfaces, AnimationCurve is evaluated between and outside its keys, and
 * a ScrollRect's normalized position is checked against its content geometry and a drag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.EngineUi
{
    public class EngineUiTests
    {
        /// <summary>
        /// Each test begins with a fresh global loop, because UI objects live in that shared host.
        /// </summary>
        public EngineUiTests() { EngineLoop.Reset(); }

        [Fact]
        public void PointerEventsReachTheListeners()
        {
            var go = new GameObject("button");
            var button = go.AddComponent<Button>();
            int clicks = 0;
            UnityAction count = () => clicks++;
            button.onClick.AddListener(count);
            IPointerClickHandler handler = button;

            handler.OnPointerClick(new PointerEventData());
            button.interactable = false;
            handler.OnPointerClick(new PointerEventData());
            button.interactable = true;
            go.SetActive(false);
            handler.OnPointerClick(new PointerEventData());
            go.SetActive(true);
            // Only the first of the three clicks counts: a non-interactable button and a button on
            // an inactive object both ignore the click.
            Assert.Equal(1, clicks);
            button.onClick.RemoveListener(count);
            handler.OnPointerClick(new PointerEventData());
            Assert.Equal(1, clicks);

            var trigger = go.AddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            int downs = 0;
            entry.callback.AddListener(e => downs++);
            trigger.triggers.Add(entry);
            // PointerUp matches no entry, since the only entry listens for PointerDown.
            trigger.OnPointerUp(new PointerEventData());
            trigger.OnPointerDown(new PointerEventData());
            Assert.Equal(1, downs);
        }

        [Fact]
        public void CurveEvaluatesBetweenAndBeyondItsKeys()
        {
            // The keys are given out of time order and still evaluate correctly; slopes of 1 at
            // both ends make the curve the line y = x.
            var linear = new AnimationCurve(new Keyframe(1f, 1f, 1f, 1f), new Keyframe(0f, 0f, 1f, 1f));
            Assert.Equal(0.25f, linear.Evaluate(0.25f), 5);
            // Outside its keys the curve clamps to the first and last values.
            Assert.Equal(0f, linear.Evaluate(-3f));
            Assert.Equal(1f, linear.Evaluate(5f));

            var eased = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(2f, 10f, 0f, 0f));
            // Zero slopes make a Hermite ease: at t = 0.5/2 = 0.25, 10 * (3*0.0625 - 2*0.015625) =
            // 1.5625.
            Assert.Equal(1.5625f, eased.Evaluate(0.5f), 5);
            // An infinite out-tangent holds the first key's value until the next key.
            var stepped = new AnimationCurve(new Keyframe(0f, 3f, 0f, float.PositiveInfinity), new Keyframe(1f, 7f, 0f, 0f));
            Assert.Equal(3f, stepped.Evaluate(0.9f));
            // A curve with no keys evaluates to 0.
            Assert.Equal(0f, new AnimationCurve().Evaluate(1f));
        }

        [Fact]
        public void ScrollPositionFollowsTheContentAndTheDrag()
        {
            var view = new GameObject("view");
            var scroll = view.AddComponent<ScrollRect>();
            var viewRect = (RectTransform)view.transform;
            viewRect.sizeDelta = new Vector2(100f, 100f);
            var content = new GameObject("content").AddComponent<RectTransform>();
            content.SetParent(viewRect, false);
            // The viewport is 100 high and the content 300 high with a top pivot, which leaves 200
            // units of scroll range.
            content.sizeDelta = new Vector2(100f, 300f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = new Vector2(0f, 50f);
            scroll.content = content;
            scroll.horizontal = false;

            // At anchored y 50 the content's top sits at the viewport's top, which is normalized
            // 1.
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 4);
            scroll.verticalNormalizedPosition = 0f;
            // Normalized 0 moves the content up by the whole range: 50 + 200 = 250.
            Assert.Equal(250f, content.anchoredPosition.y, 3);

            scroll.OnBeginDrag(new PointerEventData { position = new Vector2(0f, 0f) });
            scroll.OnDrag(new PointerEventData { position = new Vector2(30f, -100f) });
            scroll.OnEndDrag(new PointerEventData { position = new Vector2(30f, -100f) });
            // Only the y part of the drag counts: -100 moves the content from 250 to 150, which is
            // (250 - 150) / 200 = 0.5; x stays 0 because horizontal scrolling is off.
            Assert.Equal(new Vector2(0f, 0.5f), scroll.normalizedPosition);
        }
    }
}
