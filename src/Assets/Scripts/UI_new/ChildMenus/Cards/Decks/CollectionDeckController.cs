/*
 * Sizes the collection deck panel to fit its card count and anchors its cards at the bottom-left
 * corner, reusing the base class's four-column grid layout.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Decks
{

    public class CollectionDeckController : DeckController
    {
        [SerializeField]
        protected float BottomBackHeight = 150f;

        public override void UpdateSizeAndPos(float topShift, List<MenuCardControllerFlat> cards)
        {
            // With the defaults, 10 cards make ceil(2.5) = 3 rows. The panel target is then 150 +
            // 386.2 * 3 + 150 + 25 = 1483.6 and the background target is 1333.6, so the panel is
            // BottomBackHeight taller than the background.
            var mod = Mathf.Ceil((float)cards.Count / 4);
            _NewRectTransformSize = Header + (MenuCardHeight + VertSpaceBetweenCards) * mod + BottomBackHeight + 25;
            _NewBackSize = Header + (MenuCardHeight + VertSpaceBetweenCards) * mod + 25;

            // Killing tweens by the game object id cancels any unfinished resize so the new
            // targets replace it. The flags stay true until each tween's OnComplete clears them.
            DG.Tweening.DOTween.Kill(gameObject);

            DG.Tweening.DOTween.Kill(gameObject);
            DOTween.To(() => RectTransform.sizeDelta, x => { RectTransform.sizeDelta = x; }, new Vector2 (RectTransform.sizeDelta.x, _NewRectTransformSize), 0.3f)
                .SetEase(Ease.InOutSine)
                .OnComplete(() => {
                    NeedToUpdateDeckPos = false;
                })
                .SetId(gameObject);

            DOTween.To(() => Background.sizeDelta, x => { Background.sizeDelta = x; }, new Vector2 (Background.sizeDelta.x, _NewBackSize), 0.3f).SetEase(Ease.InOutSine)
                .OnComplete(() => {
                    NeedToUpdateBackPos = false;
                })
                .SetId(gameObject);

            NeedToUpdateDeckPos = true;
            NeedToUpdateBackPos = true;
        }

        protected override void SetMenuCardAnchors(MenuCardControllerFlat MenuCardControllerFlat)
		{
			MenuCardControllerFlat.SetAnchors(new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f));
		}
    }
}
