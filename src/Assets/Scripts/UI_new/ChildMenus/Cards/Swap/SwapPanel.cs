/*
 * Holds the card being swapped in a panel while a swap is in progress. Open saves the card's
 * parent, anchored position and anchors, re-anchors it to the centre and moves it under
 * _cardAnchor. Close puts those values back; when the swap was canceled it animates the card back
 * and can remove it once it arrives. The _opened flag turns repeated Open or Close calls into
 * no-ops. Init must run before Close, because Close resets the manager.
 */
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Swap
{
    public class SwapPanel : ConnectableObject
    {
        [SerializeField] RectTransform _cardAnchor;
        [SerializeField] Animator _animator;

        MenuCardControllerFlat _swappingCard;
        MenuCardControllerFlat _menuCard;
        MenuCardManager _menuCardManager;

        /// <summary>
        /// Layout state saved by Open and restored by Close.
        /// </summary>
        Transform _menuCardLastParent;
        Vector2 _menuCardLastPosition;
        Vector2 _menuCardLastAnchorMin;
        Vector2 _menuCardLastAnchorMax;

        const string AnimationOpenKey = "Opened";

        bool _opened;
        bool _destroyIfSwapCanceled;

        public void Init(MenuCardManager menuCardManager)
        {
            _menuCardManager = menuCardManager;
        }

        public void Open(MenuCardControllerFlat menuCard, MenuCardControllerFlat swappingCard, bool destroyIfSwapCanceled)
        {
            if (_opened)
                return;

            _opened = true;

            _destroyIfSwapCanceled = destroyIfSwapCanceled;
            _menuCard = menuCard;
            _swappingCard = swappingCard;

            _menuCardLastParent = _swappingCard.RectTransform.parent;
            _menuCardLastPosition = _swappingCard.AnchoredPosition;

            // The world position is captured before the anchors change and written back after, so
            // the card does not jump on screen. It then slides to the centre of _cardAnchor.
            var originalPos = _swappingCard.RectTransform.position;
            _menuCardLastAnchorMin = _swappingCard.RectTransform.anchorMin;
            _menuCardLastAnchorMax = _swappingCard.RectTransform.anchorMax;

            _swappingCard.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            _swappingCard.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);

            _swappingCard.RectTransform.position = originalPos;

            _swappingCard.RectTransform.SetParent(_cardAnchor);

            _swappingCard.LerpMoveTo(Vector2.zero, false);

            PlayOpenAnimation();
        }

        public void Close(bool swapped)
        {
            if (!_opened)
                return;

            _opened = false;

                // Stops any tweens still running on the card before it is moved back.
                DOTween.Kill(_swappingCard);

           
            _swappingCard.RectTransform.SetParent(_menuCardLastParent);

            var originalPos = _swappingCard.RectTransform.position;
            _swappingCard.RectTransform.anchorMin = _menuCardLastAnchorMin;
            _swappingCard.RectTransform.anchorMax = _menuCardLastAnchorMax;

            _swappingCard.RectTransform.position = originalPos;

            // On cancel, the card animates back to its saved anchored position over 0.3 s.
            if (!swapped)
            {
                _swappingCard.LerpMoveTo(_menuCardLastPosition, 0.3f, false);

                if (_destroyIfSwapCanceled)
                {
                    // A local copy is captured because _swappingCard is set to null just below,
                    // before the movement finishes.
                    var menuCardCopy = _swappingCard;

                    // The listener is kept through collect and dropped by DisconnectAll once the
                    // card has been removed.
                    collect = _swappingCard.movementFinished.Listen(() => OnMenuCardMovementFinished(menuCardCopy));
                }

                _swappingCard = null;
            }

            _menuCardManager.Reset();
            PlayCloseAnimation();
        }

        void PlayOpenAnimation()
        {
            _animator.SetInteger(AnimationOpenKey, 1);
        }

        void PlayCloseAnimation()
        {
            _animator.SetInteger(AnimationOpenKey, 0);
        }

        /// <summary>
        /// Removes the card from the manager, refreshes the other card if it is set, and
        /// disconnects every collected listener.
        /// </summary>
        void OnMenuCardMovementFinished(MenuCardControllerFlat swappingCard)
        {
            _menuCardManager.RemoveMenuCardControllerFlat(swappingCard);

            if (_menuCard != null)
            {
                _menuCard.UpdateCard();
            }

            DisconnectAll();
        }
    }
}
