/*
 * Runs the card-exchange step at the start of a battle. Open resets the menu and lets the player
 * toggle cards by clicking them. Update counts time while the menu is open. SwapCards sends the
 * selection as a bitmask, either from the button or when the time runs out, and then stops further
 * clicks. CloseWithDelay fades the menu and flies each card to the deck or back to the hand. The
 * replaced cards are revealed only after both the CombatStart message and the end of the close
 * animation have been recorded in _state.
 */
using System;
using System.Collections;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.InBattle.Cards;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
// ReSharper disable NotAccessedField.Local
// ReSharper disable NotAccessedField.Global

namespace Assets.Scripts.UI_new.InBattle.SwapMenu
{
    public class SwapMenu : MonoBehaviour
    {
        #region Editor

        /// <summary>
        /// Seconds allowed for choosing, compared against the sum of Time.deltaTime since Open.
        /// </summary>
        [UnityEngine.Header("General")]
        [SerializeField]
        private float _timeToSwap;

        [UnityEngine.Header("UI")]
        [SerializeField]
        private CardsExchangeTimer _timer;

        [SerializeField]
        private GameObject _background;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private Transform _okButton;

        [SerializeField]
        private TMPro.TextMeshProUGUI _titleText;

        /// <summary>
        /// The array order sets the bit order of the mask: entry i maps to bit i.
        /// </summary>
        [UnityEngine.Header("Swapping")]
        [SerializeField]
        private CardSwapData[] _swapData;

        /// <summary>
        /// Selected cards fly here and shrink to zero when the menu closes.
        /// </summary>
        [SerializeField]
        private RectTransform _deckPivot;

        /// <summary>
        /// Used as the duration, in seconds, of every card move and scale tween.
        /// </summary>
        [SerializeField]
        private float _swapSpeed;

        #endregion

        #region Private fields

        /// <summary>
        /// Current time for swapping
        /// </summary>
        private float _currentTime;

        /// <summary>
        /// Is menu showing
        /// </summary>
        private bool _opened;

        /// <summary>
        /// State of menu before close
        /// </summary>
        private SwapFinishedState _state;

        /// <summary>
        /// Swapping now
        /// </summary>
        private bool _swapped;

        /// <summary>
        /// Is closing now
        /// </summary>
        private bool closing;

        #endregion

        #region Updator

        /// <summary>
        /// The update.
        /// </summary>
        private void Update()
        {
            // The check on _swapped stops Update from sending the exchange a second time after
            // SwapCards has run.
            if (!_opened || _swapped)
            {
                return;
            }

            // Counts up while open and not yet sent; once _currentTime reaches _timeToSwap the
            // current selection is sent automatically. Open resets _currentTime.
            if (_currentTime < _timeToSwap)
            {
                _currentTime += Time.deltaTime;
            }
            else
            {
                SwapCards();
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Open menu
        /// </summary>
        public void Open()
        {
            // Every field that a previous open changed is reset here, because the same object is
            // reused each time it is shown.
            _canvasGroup.alpha = 1;
            _currentTime = 0;
            _swapped = false;
            closing = false;
            // Clears both finish flags so that a reveal can only follow events from this round.
            _state = 0;
            Utils.SetActiveSafe(gameObject, true);
            MoveCardsToStartPivots();
            foreach (CardSwapData t in _swapData)
            {
                t.Selected = false;
                // The subscription is removed again in GoIntoWaitingState once the selection is
                // sent.
                t.Card.Changed += OnCardControllerChanged;
            }

            GameCore.Instance.Analytics.LogShowExchangeCards(GameCore.Instance.BattleManager.CombatId, _swapData);
            // Removing before adding keeps at most one subscription, even when Open runs again on
            // a menu whose handler is still attached.
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
            MessageManager.Instance.MessageReceived += OnMessageReceived;
            _timer.PlayTickAnimation(11, 10);
            _opened = true;
        }

        public void OnButtonSwapClick()
        {
            SwapCards();
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// On messages received
        /// </summary>
        /// <param name="sender">
        /// Sender
        /// </param>
        /// <param name="e">
        /// Data of event
        /// </param>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.CombatStart:
                    // The flag is OR-ed into _state, so it combines with the flag that Close sets,
                    // whichever of the two arrives first.
                    _state |= SwapFinishedState.CombatStarted;
                    // The reveal starts only when the combined state equals Finished. Whichever of
                    // the two events completes the state triggers it.
                    if (_state == SwapFinishedState.Finished)
                    {
                        ShowExchangedCards();
                    }

                    break;
            }
        }

        private void OnDestroy()
        {
            // Close does not unsubscribe, so the message subscription has to be removed here.
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
        }

        #endregion

        /// <summary>
        /// Swap cards and close menu
        /// </summary>
        private void SwapCards()
        {
            // This is set before sending, so Update returns early from the next frame on and does
            // not send again.
            _swapped = true;
            var marker = GetExchangeMask();
            // The mask is built from the current Selected flags. If nothing is selected it is 0.
            MessageManager.Instance.SendMessage(MessageTypeEnum.ExchangeCards, SendingMessageData.CreateExchangeCardsData(marker));
            GoIntoWaitingState();
        }

        /// <summary>
        /// Wait for another player
        /// </summary>
        private void GoIntoWaitingState()
        {
            foreach (CardSwapData t in _swapData)
            {
                // Detaching the click handlers freezes the selection that was just sent.
                t.Card.Changed -= OnCardControllerChanged;
            }

            // Shrinks the OK button to nothing over 0.2 s.
            _okButton.DOScale(0, 0.2f);
            StartCoroutine(SetWaitingText());
        }

        /// <summary>
        /// Changing text
        /// </summary>
        /// <returns> Wait </returns>
        private IEnumerator SetWaitingText()
        {
            yield return new WaitForSeconds(0.5f);
            // If CloseWithDelay started during the 0.5 s wait, the title is left alone while the
            // menu fades out.
            if (closing)
            {
                yield break;
            }

            _titleText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Battle_Swap_Cards_Wait_For_Opponent");
        }

        /// <summary>
        /// Close window with delaying
        /// </summary>
        public void CloseWithDelay()
        {
            // Setting this stops a pending SetWaitingText from changing the title.
            closing = true;
            // Fades the whole menu to transparent over 0.5 s, then calls Close.
            DOTween.To(() => _canvasGroup.alpha, x => _canvasGroup.alpha = x, 0, 0.5f).OnComplete(Close);
            var progression = 0f;
            foreach (CardSwapData swapData in _swapData)
            {
                swapData.ImageSelected.gameObject.SetActive(false);
                if (swapData.Selected)
                {
                    // Each tween is tagged with its card as the id, so DOTween.Kill(card) in
                    // MoveCardsToStartPivots and ShowExchangedCards stops it.
                    DOTween.To(() => swapData.Card.RectTransform.position, x => swapData.Card.RectTransform.position = x,
                            _deckPivot.position, _swapSpeed).SetId(swapData.Card).SetDelay(progression);
                    DOTween.To(() => swapData.Card.RectTransform.localScale, x => swapData.Card.RectTransform.localScale = x,
                            Vector3.zero, _swapSpeed).SetId(swapData.Card).SetDelay(progression);
                }
                else
                {
                    // Cards that were not selected return to their hand slot at full scale.
                    DOTween.To(() => swapData.Card.RectTransform.position, x => swapData.Card.RectTransform.position = x,
                            swapData.HandPivot.position, _swapSpeed).SetId(swapData.Card).SetDelay(progression);
                    DOTween.To(() => swapData.Card.RectTransform.localScale, x => swapData.Card.RectTransform.localScale = x,
                            Vector3.one, _swapSpeed).SetId(swapData.Card).SetDelay(progression);
                }

                // Staggers the cards. With three cards, the tweens start after 0, 0.1 and 0.2 s.
                progression += 0.1f;
            }
        }

        /// <summary>
        /// Close window
        /// </summary>
        private void Close()
        {
            GameCore.Instance.Analytics.LogCloseExchangeCards(GameCore.Instance.BattleManager.CombatId, _swapData);
            // Records that the close animation has ended. Together with CombatStarted this can
            // trigger the reveal.
            _state |= SwapFinishedState.SwapMovementFinished;
            if (_state == SwapFinishedState.Finished)
            {
                ShowExchangedCards();
            }

            _opened = false;
            Utils.SetActiveSafe(gameObject, false);
        }

        #region Logic

        /// <summary>
        /// Get selected cards mask
        /// </summary>
        /// <returns>
        /// Mask
        /// </returns>
        private uint GetExchangeMask()
        {
            uint mask = 0;
            for (var i = 0; i < _swapData.Length; i++)
            {
                if (_swapData[i].Selected)
                {
                    // Sets bit i for each selected slot. For example, selecting slots 0 and 2
                    // gives 1 | 4 = 5.
                    mask = mask | (uint)(1 << i);
                }
            }

            return mask;
        }

        /// <summary>
        /// On card clicked
        /// </summary>
        /// <param name="sender">
        /// Sender
        /// </param>
        /// <param name="e">
        /// Data of event
        /// </param>
        private void OnCardControllerChanged(object sender, CardControllerEventArgs e)
        {
            switch (e.EventType)
            {
                // Other card events are ignored, and so is a sender that is not a CardController.
                case CardControllerEventType.Clicked:
                    var contoller = sender as CardController;
                    if (contoller != null)
                    {
                        OnCardControllerClicked(contoller);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mark card as active/unactive
        /// </summary>
        /// <param name="cardController">
        /// Card controller
        /// </param>
        private void OnCardControllerClicked(CardController cardController)
        {
            foreach (CardSwapData t in _swapData)
            {
                if (t.Card != cardController) continue;
                // The cost is set from the old Selected value before the toggle. Selecting a card
                // hides its cost, and deselecting it shows the cost again.
                t.CardCost.SetActive(t.Selected);
                t.Selected = !t.Selected;
                t.ImageSelected.gameObject.SetActive(t.Selected);
                // Only the first slot holding this controller is toggled.
                break;
            }
        }

        private void MoveCardsToStartPivots()
        {
            for (var i = 0; i < _swapData.Length; i++)
            {
                // Kills tweens left from an earlier close, so they cannot move the card away from
                // the reset position.
                DOTween.Kill(_swapData[i].Card);
                _swapData[i].Card.RectTransform.position = _swapData[i].StartPivot.position;
                _swapData[i].Card.RectTransform.localScale = new Vector3(0.93f, 0.93f, 1f);
            }
        }

        /// <summary>
        /// Only selected slots animate. Each one is refreshed, shown at full scale 300 units below
        /// its anchor, and then slid up to its anchored origin.
        /// </summary>
        private void ShowExchangedCards()
        {
            var progression = 0f;
            foreach (CardSwapData swapData in _swapData)
            {
                if (swapData.Selected)
                {
                    swapData.Card.UpdateCardUi(false);
                    swapData.CardCost.SetActive(true);
                    swapData.Card.RectTransform.localScale = Vector3.one;
                    swapData.Card.RectTransform.anchoredPosition = new Vector2(0, -300);
                    DOTween.Kill(swapData.Card);
                    DOTween.To(() => swapData.Card.RectTransform.anchoredPosition, x => swapData.Card.RectTransform.anchoredPosition = x,
                        Vector2.zero, _swapSpeed).SetId(swapData.Card).SetDelay(progression);
                }

                // The delay grows for unselected slots too. With slots 0 and 2 selected, the
                // delays are 0 and 0.2 s.
                progression += 0.1f;
            }
        }

        #endregion
    }

    /// <summary>
    /// Per-slot data for one card set up in the editor: the card, its cost display, its start and
    /// hand positions, and its selection marker.
    /// </summary>
    [Serializable]
    public class CardSwapData
    {
        public CardController Card;
        public GameObject CardCost;
        public RectTransform StartPivot;
        public RectTransform HandPivot;
        public Image ImageSelected;
        /// <summary>
        /// Selected is not serialized, so it always starts false, and Open clears it each round.
        /// </summary>
        [NonSerialized]
        public bool Selected;
    }
}
