/*
 * Runs the reward card pick for one expedition: it fills the card slots with the rewards, drives
 * an Animator through its states, and tells listeners when taking starts and when the panel
 * closes. Open sets up the reward icon, resets all state and opens the panel. The take button
 * fills the cards and asks the expedition manager to start the pick. Once every reward card has
 * finished its boom, clicks on cards or on free space select the cards one at a time. When all
 * cards are picked, a free-space click asks the manager to finish. A RewardPicked reply collects
 * the cards, and the last Collected event resets the panel and raises Closed.
 */
using System;
using System.Linq;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.RewardData;
using Assets.Scripts.UI_new.MenuMain;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards
{
    [RequireComponent(typeof(Animator))]
    public class PanelTakeCards : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Raised through OnChanged, with StartTakingCards when taking begins and with Closed after
        /// the cards are collected or the pick fails.
        /// </summary>
        public event EventHandler<PanelTakeCardsEventArgs> Changed;
        /// <summary>
        /// Fixed card slots, matched to rewards by index; slots beyond the reward count stay reset.
        /// </summary>
        [SerializeField]
        private RewardCard[] _cards;

        [SerializeField]
        private Image _rewardIcon;

        [SerializeField]
        private RewardDataController _rewardDataController;

        [Header("icon positions")]
        [SerializeField]
        private Vector2 _iconDefaultPos;
        [SerializeField]
        private Vector2 _iconMultiplePos;

        [Header("Hud")]
        [SerializeField]
        private Hud _hud;

        [Header("FX")]
        [SerializeField]
        private ParticleSystem _particleSystemBoom;
        [SerializeField]
        private ParticleSystem _particleSystemGlow;

        

        /// <summary>
        /// Set by Open and read by the pick, selection and collect steps, so Open must run before
        /// the take button is used.
        /// </summary>
        private ActiveExpeditionData _activeExpeditionData;
        private RewardCard _currentRewardCard;
        /// <summary>
        /// Set by the first selection that gets past the guard, so TakeCards and the show analytics
        /// fire once per round.
        /// </summary>
        private bool _cardTakeRunning;

        // Animator
        private Animator _animator;
        private const string AnimatorKeyEmpty = "Empty";
        private const string AnimatorKeyPanelOpened = "PanelOpened";
        private const string AnimatorKeyPrepare = "Prepare";
        private const string AnimatorKeyInstantlyPrepare = "InstantlyPrepare";
        private const string AnimatorKeyTakeCards = "TakeCards";
        private const string AnimatorKeyAllCardsTaken = "AllCardsTaken";
        private const string AnimatorKeyFinishTakingCards = "FinishTakingCards";
        /// <summary>
        /// Stays false until the count of BoomFinished events reaches the reward count; a pick
        /// result clears it again.
        /// </summary>
        private bool _canSelectCards;
        private bool _allCardsWerePicked = false;
        /// <summary>
        /// Both counters are compared with == against Rewards.Count; with 3 rewards, the third
        /// event is the one that acts.
        /// </summary>
        private int _readyCards;
        private int _collectedCards;
        /// <summary>
        /// Makes sure FinishPickExpeditionReward is called at most once per round.
        /// </summary>
        private bool _finalizationStarted;


        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            // Fetched before ResetState below, because ResetState writes the Animator parameters.
            _animator = GetComponent<Animator>();
            foreach (var card in _cards)
            {
                card.Init();
                card.Changed += OnRewardCardChanged;
            }

            ResetState();

            // Removed in OnDestroy, so the manager does not keep calling a destroyed panel.
            GameCore.Instance.ExpeditionManager.Changed += OnExpeditionManagerChanged;
        }

        private void Start()
        {
        }

        private void OnDestroy()
        {
            GameCore.Instance.ExpeditionManager.Changed -= OnExpeditionManagerChanged;
        }

        #endregion

        #region Methods

        public void Open(bool instantlyOpen, ActiveExpeditionData activeExpeditionData, bool multiExpedition, bool fromButton)
        {
            Utils.SetActiveSafe(gameObject, true);

            Debug.Log("Open called");

            // A panel that is already open keeps its rewards and state; only a call from a button
            // moves it to Prepare, and the other arguments are ignored.
            if (_animator.GetBool(AnimatorKeyPanelOpened))
            {
                Debug.Log("setting prepare state to true");
                if (fromButton)
                {
                    _animator.SetBool(AnimatorKeyPrepare, true);
                }
                return;
            }

            var expeditionData = GameCore.Instance.ExpeditionManager.GetExpeditionUiData(activeExpeditionData.LineId);

            _rewardIcon.sprite = expeditionData.RewardIcon;
            _rewardIcon.rectTransform.anchoredPosition = multiExpedition ? _iconMultiplePos : _iconDefaultPos;
            _rewardIcon.SetNativeSize();

            // ResetState clears PanelOpened, so it must run before PanelOpened is set again below.
            ResetState();

            _activeExpeditionData = activeExpeditionData;

            // anim
            _animator.SetBool(AnimatorKeyEmpty, false);
            // PanelOpened is set in both branches; an instant open also clears Prepare.
            if (instantlyOpen)
            {
                _animator.SetBool(AnimatorKeyPrepare, false);
                _animator.SetBool(AnimatorKeyPanelOpened, true);
            }
            else
            {
                _animator.SetBool(AnimatorKeyPanelOpened, true);
            }
        }


        private void SetRewards()
        {
            // With 5 cards and 3 rewards, cards 0–2 get rewards 0–2 and cards 3–4 are reset.
            for (int i = 0; i < _cards.Length; i++)
            {
                if (i < _activeExpeditionData.Rewards.Count)
                {
                    _cards[i].SetReward(_activeExpeditionData.Rewards[i]);
                }
                else
                {
                    _cards[i].ResetState();
                }
            }

            // The counters are reset here and not in ResetState, so they restart each time the
            // cards are filled.
            _readyCards = 0;
            _collectedCards = 0;
        }

        private void ResetCards()
        {
            for (int i = 0; i < _cards.Length; i++)
            {
                if (_cards[i] != null)
                {
                    _cards[i].ResetState();
                }
            }
        }

        private void ResetState()
        {
            // close particle system
            _particleSystemBoom.Stop();
            // This is the idle look: boom stopped and glow playing.
            _particleSystemGlow.Play();

            // cards
            _canSelectCards = false;
            _cardTakeRunning = false;
            _allCardsWerePicked = false;
            _finalizationStarted = false;
            _currentRewardCard = null;

            // anim
            _animator.SetBool(AnimatorKeyEmpty, true);
            _animator.SetBool(AnimatorKeyPanelOpened, false);
            _animator.SetBool(AnimatorKeyPrepare, false);
            _animator.SetBool(AnimatorKeyInstantlyPrepare, false);
            _animator.SetBool(AnimatorKeyTakeCards, false);
            _animator.SetBool(AnimatorKeyAllCardsTaken, false);
            _animator.SetBool(AnimatorKeyFinishTakingCards, false);
            ResetCards();
        }

        #region Events

        private void OnRewardCardChanged(object sender, RewardCardEventArgs e)
        {
            // Null when the sender is not a RewardCard, and SelectCard then treats it as a
            // free-space click.
            var rewardCard = sender as RewardCard;

            switch (e.EventType)
            {
                case RewardCardEventTypeEnum.BoomFinished:
                    _particleSystemGlow.Stop();
                    Debug.Log("BoomFinished");
                    _readyCards++;
                    // Selection is unlocked only when every reward card has finished its boom.
                    if (_readyCards == _activeExpeditionData.Rewards.Count)
                    {
                        _canSelectCards = true;
                    }
                    break;
                case RewardCardEventTypeEnum.Clicked:
                    SelectCard(rewardCard);
                    break;
                case RewardCardEventTypeEnum.CanShowRewardData:
                    _rewardDataController.Show(e.Reward);
                    break;
                case RewardCardEventTypeEnum.CanHideRewardData:
                    _rewardDataController.Hide();
                    break;
                case RewardCardEventTypeEnum.Collected:
                    _collectedCards++;
                    // The last collected card closes the panel.
                    if (_collectedCards == _activeExpeditionData.Rewards.Count)
                    {
                        CardsCollected();
                    }
                    break;
            }
        }

        private void SelectNextReward()
        {
            // Takes the first card, in array order, that holds a reward and has not been selected
            // yet.
            for (var i = 0; i < _cards.Length; i++)
            {
                if (!_cards[i].Initialized || _cards[i].IsSelected)
                {
                    continue;
                }

                SelectCard(_cards[i]);

                return;
            }

            // Reached only when no such card remains, so every reward has been taken.
            if (Tutor.Tutor.isTutorActive) {

                Tutor.Tutor.instance.SendTutorCustomMessage("all_cards_taken");
            }
            
            
            _animator.SetBool(AnimatorKeyAllCardsTaken, true);
            _allCardsWerePicked = true;
            _currentRewardCard = null;

            GameCore.Instance.Analytics.LogCloseTakeCards(_activeExpeditionData.LineId);
        }

        private void SelectCard(RewardCard rewardCard)
        {
            // Every click is ignored until all cards have finished their boom.
            if (!_canSelectCards)
            {
                return;
            }

            
            // After all cards are picked, only a free-space click (null) finishes the pick; clicks
            // on cards fall through.
            if (_allCardsWerePicked && rewardCard == null)
            {
                if (_finalizationStarted == false)
                {
                    _finalizationStarted = true;
                    GameCore.Instance.ExpeditionManager.FinishPickExpeditionReward(_activeExpeditionData);
                }
                else
                {
                    _finalizationStarted = true;
                }

                return;
            }

            
             
            // The first accepted click starts the taking phase.
            if (_cardTakeRunning == false)
            {
                if (Tutor.Tutor.isTutorActive) {

                    Tutor.Tutor.instance.SendTutorCustomMessage("start_pick_reward");
                }

                GameCore.Instance.Analytics.LogShowTakeCards(_activeExpeditionData.LineId, _cards);

                _animator.SetBool(AnimatorKeyTakeCards, true);
                _cardTakeRunning = true;
            }

            // A card that was already returned opens its info popup instead of being selected.
            if (rewardCard != null && rewardCard.IsReturned)
            {
                rewardCard.OpenPopupCardsInfo();
                return;
            }

            // If the current card is still opening, a click only speeds it up. Otherwise the card
            // is returned before the clicked card, or the next unpicked card, is selected.
            if (rewardCard != _currentRewardCard)
            {
                if (_currentRewardCard != null)
                {
                    if (!_currentRewardCard.IsOpened)
                    {
                        _currentRewardCard.IncreaseSpeed();
                        return;
                    }
                    _currentRewardCard.Return();
                }

                // A free-space click, or a click on a card already taken, moves on to the next
                // unpicked card in order.
                if (rewardCard == null || rewardCard.IsSelected)
                {
                    SelectNextReward();
                }
                else
                {
                    _currentRewardCard = rewardCard;
                    _currentRewardCard.Select();
                }
            }
            else
            {
                // A second click on the current card, or on free space with no current card,
                // speeds up or returns the card and then moves to the next one.
                if (_currentRewardCard != null)
                {
                    if (!_currentRewardCard.IsOpened)
                    {
                        _currentRewardCard.IncreaseSpeed();
                        return;
                    }
                    _currentRewardCard.Return();
                }

                SelectNextReward();
            }
        }

        private void OnChanged(PanelTakeCardsEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        #endregion

        #region Animator

        /// <summary>
        /// Called when the manager reports RewardPicked, and starts the animation of every card
        /// being collected.
        /// </summary>
        private void CollectCards()
        {
            foreach (var card in _cards)
            {
                card.Collect();
            }

            if (Tutor.Tutor.isTutorActive) {

                Tutor.Tutor.instance.SendTutorCustomMessage("start_collecting_cards");
            }
        }

        private void CardsCollected()
        {
            // ResetState does not clear _activeExpeditionData, so the Closed event below still
            // carries it.
            ResetState();

            if (Tutor.Tutor.isTutorActive) {

                Tutor.Tutor.instance.SendTutorCustomMessage("cards_collected");
            }

            _animator.SetTrigger("Reset");

            // close window
            OnChanged(new PanelTakeCardsEventArgs(PanelTakeCardsEventTypeEnum.Closed, _activeExpeditionData));
        }

        #endregion

        #region Buttons

        public void OnButtonTakeClick()
        {
           

            // The cards must hold their rewards before the manager starts the pick, because the
            // pick result leads to collecting them.
            SetRewards();

            GameCore.Instance.ExpeditionManager.StartPickExpeditionReward(_activeExpeditionData.InternalId, true);
        }

        public void FreeSpaceClicked()
        {
            // Null means "no card", which advances selection or finishes once all cards are
            // picked.
            SelectCard(null);
        }

        #endregion

        #region Animator events

        /// <summary>
        /// None of these three methods is called from this class.
        /// </summary>
        private void CardsPreparingStarted()
        {
            _hud.HideHud();
        }

        private void TakingCardsStarted()
        {
            OnChanged(new PanelTakeCardsEventArgs(PanelTakeCardsEventTypeEnum.StartTakingCards, _activeExpeditionData));
        }

        private void BoomCards() {

            _particleSystemBoom.Play();
            _particleSystemGlow.Stop();

            foreach (var card in _cards)
            {
                card.Boom();
            }
        }

        #endregion

        #region ExpeditionManager events

        private void OnExpeditionManagerChanged(object sender, ExpeditionManagerEventArgs e)
        {
            switch (e.EventType)
            {
                case ExpeditionManagerEventType.RewardPicked:
                    CollectCards();
                    // animate cards collecting
                    _canSelectCards = false;
                    _animator.SetBool(AnimatorKeyFinishTakingCards, true);
                    _hud.ShowHud();
                    break;
                // On failure the collect animation is skipped and the panel resets and closes at
                // once.
                case ExpeditionManagerEventType.RewardPickFailed:
                    _canSelectCards = false;
                    _hud.ShowHud();
                    CardsCollected();
                    break;
            }
        }

        #endregion

        #endregion
    }
}
