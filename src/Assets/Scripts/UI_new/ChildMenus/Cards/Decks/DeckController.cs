/*
 * Base class for deck panels: it places cards on a grid of four columns, while each subclass
 * supplies the target heights and the card anchors. Init must run before RectTransform, Height or
 * PosY are read, because it fetches the RectTransform they rely on. NewRectTransformSize and
 * NewBackSize hold the targets from the last UpdateSizeAndPos, so they already have their final
 * values while the resize tween is still running.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Decks {
	
	public abstract class DeckController : MonoBehaviour {
		#region Variables---

		[Header ("Sizes")]
		[SerializeField] protected float Header = 150f;
		[SerializeField] protected float MenuCardHeight = 356.2f;
		[SerializeField] protected float MenuCardWidth = 234.2f;
		[SerializeField] protected float VertSpaceBetweenCards = 30f;
		[SerializeField] protected float HorSpaceBetweenCards = 25f;
		[SerializeField] protected float LeftCardPositionX = 74f;
		[SerializeField] protected float LeftCardPositionY = -186.78f;
		[SerializeField] protected float BackgroundWidth = 1070f;

		[SerializeField] protected RectTransform Background = null;
		[SerializeField] protected RectTransform CardsRoot = null;

		protected RectTransform DeckRectTransform;

		public RectTransform RectTransform { get { return DeckRectTransform; } }
		public float Height { get { return DeckRectTransform.rect.height; } }
		public float PosY { get { return DeckRectTransform.localPosition.y; } }

		protected float _NewBackSize;
		public float NewRectTransformSize { get { return _NewRectTransformSize; } }
		protected float _NewRectTransformSize;

		private float _topObjecLastHeight;
		private float _topObjecLastPosY;

		#endregion

		public void Init(float resizingSpeed) {
			DeckRectTransform = gameObject.GetComponent<RectTransform>();

			NeedToUpdateBackPos = false;
			NeedToUpdateDeckPos = false;
		}

		protected bool NeedToUpdateDeckPos;
		protected bool NeedToUpdateBackPos;

		public abstract void UpdateSizeAndPos(float topShift, List<MenuCardControllerFlat> cards);

        /// <summary>
        /// Card i (counted from 1) goes in row ceil(i / 4), and the column counter cycles from 1 to
        /// 4, so the two stay in step. With the defaults, the sixth card lands in row 2 at Y =
        /// -186.78 - 386.2 = -572.98 and in column index 1 at X = 74 + (25 + 234.2) * 1 = 333.2.
        /// </summary>
        public void LocateCards(List<MenuCardControllerFlat> cards, bool lerp) {
			float currentCardIndex = 1;
			var currentCardIndexInLine = 1;

			for (int i = 0; i < cards.Count; i++) {
				// Anchors are set before positioning, so each position is measured from the corner
				// the subclass chose.
				SetMenuCardAnchors(cards[i]);
				var position = GetMenuCardPosition(currentCardIndex, ref currentCardIndexInLine);
				// lerp decides between LerpMoveTo and MoveTo for every card in the call.
				if (lerp) {
					cards[i].LerpMoveTo(position, false);
				} else {
					cards[i].MoveTo(position, false);
				}
				currentCardIndex++;
			}
        }

        public float NewBackSize { get { return _NewBackSize; } }

		private void LateUpdate() {
		}

		/// <summary>
		/// The switch turns the running counter into a zero-based column and advances it, wrapping
		/// back to 1 after the fourth card. The first row uses LeftCardPositionY unchanged.
		/// </summary>
		private Vector3 GetMenuCardPosition(float currentCardIndex, ref int currentCardIndexInLine) {
			var lineIndex = Mathf.Ceil(currentCardIndex / 4);
			var cardTopShift = lineIndex != 1 ? LeftCardPositionY - (MenuCardHeight + VertSpaceBetweenCards) * (lineIndex - 1) : LeftCardPositionY;

			int currentCardPosInRow = 0;
			float cardLeftShift = 0;

			switch (currentCardIndexInLine) {
				case 1:
					currentCardIndexInLine = currentCardIndexInLine + 1;
					break;
				case 2:
					currentCardPosInRow = 1;
					currentCardIndexInLine = currentCardIndexInLine + 1;
					break;
				case 3:
					currentCardPosInRow = 2;
					currentCardIndexInLine = currentCardIndexInLine + 1;
					break;
				case 4:
					currentCardPosInRow = 3;
					currentCardIndexInLine = 1;
					break;
			}

			cardLeftShift = LeftCardPositionX + (HorSpaceBetweenCards + MenuCardWidth) * currentCardPosInRow;

			return new Vector3(cardLeftShift, cardTopShift, 0);
		}

		protected abstract void SetMenuCardAnchors(MenuCardControllerFlat MenuCardControllerFlat);
	}
}
