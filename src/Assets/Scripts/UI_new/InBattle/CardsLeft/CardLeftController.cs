/*
 * Drives one slot of a three-position cards-left stack. Each slot stores its position, 1, 2 or 3,
 * and on every move it cycles to the next position and plays the matching animator state. The top
 * card's icon is set on a slot only when it is at position 1 in Init, or when it arrives at
 * position 1 in Move.
 */
using Assets.Scripts.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle.CardsLeft
{
    [RequireComponent(typeof(Animator))]
    public class CardLeftController : MonoBehaviour, ICardLeftController
    {
        [SerializeField] private Image _imageCardIcon;

        // change in editor!
        [SerializeField] private int _currentPos;

        private Animator _animator;

        private const string AnimatorKeyMoveToPos1 = "MoveToPos1";
        private const string AnimatorKeyMoveToPos2 = "MoveToPos2";
        private const string AnimatorKeyMoveToPos3 = "MoveToPos3";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Init(CardData topCard)
        {
            if (_currentPos == 1) SetIconSprite(topCard);
        }

        /// <summary>
        /// The cycle is 2→1, 3→2, 1→3: the front slot goes to the back and the others move up one
        /// step. Example: slots at 1, 2 and 3 become 3, 1 and 2, and the slot now at 1 takes
        /// topCard's icon. Values outside 1–3 match no case, so nothing happens.
        /// </summary>
        public void Move(CardData topCard)
        {
            switch (_currentPos)
            {
                case 1:
                    _currentPos = 3;
                    _animator.Play(AnimatorKeyMoveToPos3);
                    break;
                case 2:
                    _currentPos = 1;
                    SetIconSprite(topCard);
                    _animator.Play(AnimatorKeyMoveToPos1);
                    break;
                case 3:
                    _currentPos = 2;
                    _animator.Play(AnimatorKeyMoveToPos2);
                    break;
            }
        }

        private void SetIconSprite(CardData topCard)
        {
            // A null card clears the sprite but leaves the Image enabled. A card with no icon in
            // storage leaves the previous sprite in place.
            if(topCard==null)
            {
                Debug.Log("setting top card sprite to null");
                _imageCardIcon.sprite = null;
                return;
            }
            Debug.Log("setting top card sprite: " + topCard.Id);
            var icon = CardGraphicDataStorage.GetCardIconByCardId(topCard.Id);
            if (icon == null) return;
            _imageCardIcon.enabled = true;
            _imageCardIcon.sprite = icon;
        }

        private void ResetIconSprite()
        {
            _imageCardIcon.sprite = null;
            _imageCardIcon.enabled = false;
        }

        /// <summary>
        /// Hides the icon and moves the slot to the first sibling index, so the UI draws it behind
        /// its siblings.
        /// </summary>
        private void SetZeroSiblingIndex()
        {
            ResetIconSprite();
            transform.SetSiblingIndex(0);
        }
    }
}
