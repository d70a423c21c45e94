/*
 * Plays the reveal of cards bought from the shop and confirms the purchase with the server. OnInit
 * fades in a dark overlay and creates one empty layout pivot per card entry; after 0.05 s it
 * instantiates a card in each pivot and sends the cards to their presentation pivots. OnClick
 * speeds all cards up while the first is still moving and starts finalization once it rests.
 * Finalization exchanges the cards and sends a FinalizePreparedAction message. A zero result
 * applies the exchange and withdraw, moves the cards to the collect pivots and fades the overlay
 * before closing; any other result reverts the exchange and closes.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.PurchasedProducts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.TakeCardsFromShop
{
    public class PopupTakeCardsFromShop : PopupBase
    {
        [UnityEngine.Header("UI")]
        [SerializeField] private Image _darkAlpha;
        
        [UnityEngine.Header("Cards")]
        [SerializeField] private RectTransform _grid;
        [SerializeField] private GameObject _purchasedCardPrefab;
        
        [UnityEngine.Header("Cards movement")]
        [SerializeField] private RectTransform _collectPivot;
        [SerializeField] private RectTransform _coinsCollectPivot;

        /// <summary>
        /// Only cards whose card data was found are added, so this list can be shorter than _pivots
        /// and _cardsData.
        /// </summary>
        private List<PurchasedCard> _purchasedCards;
        private CurrencyDelta _currencyDelta;
        private List<PurchasedCardData> _cardsData;
        private List<RectTransform> _pivots;
        /// <summary>
        /// Start positions keyed by rarity; every card's rarity must be a key, or the dictionary
        /// lookup in CreatePurchasedCard throws.
        /// </summary>
        private Dictionary<CardRarityTypeEnum, StartPivotData> _startPivots;
        /// <summary>
        /// Makes repeated taps send the finalize message only once.
        /// </summary>
        private bool _finalizationStarted;
        
        public void OnClick()
        {
            // The first card's state decides for all cards; taps in any other state do nothing.
            switch (_purchasedCards[0].State)
            {
                case PurchasedCardStateEnum.MovingToPresentationPivot:
                    IncreasePurchasedCardsSpeed();
                    break;
                case PurchasedCardStateEnum.StayingOnPresentationPivot:
                    Finalize();
                    break;
            }
        }
        
        protected override void OnInit(PopupInitArgs args)
        {
            var initArgs = args as PopupTakeCardsFromShopInitArgs;
            if (initArgs != null)
            {
                _cardsData = initArgs.Product.Cards;
                _startPivots = initArgs.StartPivots;
                _currencyDelta = initArgs.Product.CurrencyDelta;
                _pivots = new List<RectTransform>(_cardsData.Count);
                _purchasedCards = new List<PurchasedCard>(_cardsData.Count);
                
                // Fades the overlay to alpha 0.7 over 0.2 s, starting after 0.1 s.
                DOTween.ToAlpha(() => _darkAlpha.color, x => _darkAlpha.color = x, 0.7f, 0.2f).SetDelay(0.1f);

                CreatePivots();
                StartCoroutine(CreateCardsWithDelay());
            }
        }
        
        /// <summary>
        /// Destroys each card together with the pivot at the same index, then empties the lists;
        /// _cardsData is the product's own list, so the product's card list is emptied too.
        /// </summary>
        protected override void SelfClose()
        {
            for (var i = 0; i < _purchasedCards.Count; i++)
            {
                Destroy(_purchasedCards[i].gameObject);
                Destroy(_pivots[i].gameObject);
            }
            
            _purchasedCards.Clear();
            _pivots.Clear();
            _cardsData.Clear();
        }
        
        private void Finalize()
        {
            if (_finalizationStarted) return;
            _finalizationStarted = true;
            
            // Every card performs its exchange before the finalize message is sent.
            foreach (var card in _purchasedCards)
            {
                card.ExchangeCards();
            }
            
            // The handler is registered before sending; it removes itself on the reply, and
            // OnDestroy removes it again in case no reply came.
            MessageManager.Instance.MessageReceived += OnMessageReceived;
            MessageManager.Instance.SendMessage(MessageTypeEnum.FinalizePreparedAction, new SendingMessageData(GameCore.Instance.RewardCardsExchangeManager.CardsUpgradeDict));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.FinalizePreparedAction:
                    // Unsubscribes on the first FinalizePreparedAction reply, so any later reply
                    // is ignored.
                    MessageManager.Instance.MessageReceived -= OnMessageReceived;
                    var message = e.Message as MessageFinalizePreparedAction;
                    // Zero takes the apply path: the overlay fades to 0 over 0.3 s and
                    // OnFadeCompleted closes the popup while the cards fly to their collect
                    // pivots.
                    if (message.Result == 0)
                    {
                        ChangeAlpha(0, 0.3f, OnFadeCompleted);
                        MovePurchasedCardsToCollectPivots();
                        GameCore.Instance.RewardCardsExchangeManager.ApplyExchangeActions();
                        GameCore.Instance.PreparedActionsManager.ApplyWithdraw();
                    }
                    else
                    {
                        // A nonzero code undoes the card exchange, closes at once and reports
                        // through SomethingBadHappened.
                        GameCore.Instance.RewardCardsExchangeManager.RevertExchangeActions();
                        Close();
                       
                        Debug.LogError($"Finalization prepared action failed with code: {message.Result}");
                        GameCore.Instance.SomethingBadHappened();
                    }
                    break;
            }
        }

        /// <summary>
        /// Cards are created 0.05 s after their pivots were parented to the grid.
        /// </summary>
        private IEnumerator CreateCardsWithDelay()
        {
            yield return new WaitForSeconds(0.05f);
            
            CreateCards();
            MovePurchasedCardsToPresentationPivots();
        }

        private void CreatePivots()
        {
            for (var i = 0; i < _cardsData.Count; i++)
            {
                CreatePivot();
            }
        }
        
        private void CreateCards()
        {
            for (var i = 0; i < _cardsData.Count; i++)
            {
                CreatePurchasedCard(_pivots[i], _cardsData[i]);
            }
        }

        /// <summary>
        /// Empty RectTransform under the grid that serves as a card's layout slot.
        /// </summary>
        private RectTransform CreatePivot()
        {
            var go = new GameObject("Pivot");
            var rectTransform = go.AddComponent<RectTransform>();
            rectTransform.SetParent(_grid);
            rectTransform.localScale = Vector3.one;
            
            _pivots.Add(rectTransform);
            return rectTransform;
        }
        
        private void CreatePurchasedCard(RectTransform pivot, PurchasedCardData purchasedCrdData)
        {
            var go = Instantiate(_purchasedCardPrefab);
            var rectTransform = go.GetComponent<RectTransform>();
            
            rectTransform.SetParent(pivot);
            rectTransform.localScale = Vector3.one;
            
            var card = go.GetComponent<PurchasedCard>();
            
            // If no card data is found, an error is logged and the instantiated card stays in
            // place but is not tracked or initialized.
            var cardData = GameCore.Instance.CardManager.GetCardDataById((CardIdEnum) purchasedCrdData.CardId);
            
            if (cardData != null)
            {
                // The start pivot is picked by the card's rarity, and the card gets its own pivot
                // plus the shared collect and coins-collect pivots.
                card.Init(purchasedCrdData, _startPivots[cardData.Rarity], pivot, _collectPivot, _coinsCollectPivot);
                _purchasedCards.Add(card);
            }
            else
            {
                Debug.LogError($"PopupTakeCardsFromShop. Can not find card data by id: {purchasedCrdData.CardId}");
            }
        }
        
        private void MovePurchasedCardsToPresentationPivots()
        {
            for (var i = 0; i < _purchasedCards.Count; i++)
            {
                _purchasedCards[i].MoveCardToPresentationPivot();
            }
        }
        
        private void IncreasePurchasedCardsSpeed()
        {
            for (var i = 0; i < _purchasedCards.Count; i++)
            {
                _purchasedCards[i].IncreaseSpeed();
            }
        }
        
        private void MovePurchasedCardsToCollectPivots()
        {
            for (var i = 0; i < _purchasedCards.Count; i++)
            {
                _purchasedCards[i].MoveCardToCollectPivot();
            }
        }

        /// <summary>
        /// Tweens the overlay alpha to the target and invokes the callback when the tween
        /// completes.
        /// </summary>
        private void ChangeAlpha(float targetAlpha, float time, TweenCallback callback)
        {
            DOTween.ToAlpha(() => _darkAlpha.color, x => _darkAlpha.color = x, targetAlpha, time)
                .OnComplete(callback);
        }

        private void OnFadeCompleted()
        {
            Close();
        }
    }
}
