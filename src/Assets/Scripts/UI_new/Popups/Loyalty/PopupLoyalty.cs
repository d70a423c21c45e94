/*
 * Runs a pick-a-card loyalty reward popup. On init it wraps the LoyaltyManager rewards, binds them
 * to card views and starts StateCoro, which loops while any reward is still available. Each pass
 * waits for a click on the first try or a paid TryAgain later, closes and shuffles the cards,
 * waits for the player to pick a face-down card, asks the manager which reward was won, and moves
 * that reward onto the clicked card. When the loop ends it finalizes picking and plays the collect
 * and close animations. The `state` cell is shared with the button bindings and click filters, and
 * StartPickLoyaltyItem feeds the loop by paying and sending TryAgain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.UI_new.Popups.SingleShop;
using Assets.Scripts.UI_new.RewardingSystem;
using Assets.Scripts.UI_new.RewardingSystem.RewardData;
using DG.Tweening;
using TMPro;
using ZergRush;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Random = UnityEngine.Random;
using LoyaltyType = Assets.Scripts.Shared.RewardType;

namespace Assets.Scripts.UI_new.Popups.Loyalty
{
	public class PopupLoyalty : PopupBase
	{

		[SerializeField]
		private RewardDataController _rewardDataController;

		[SerializeField]
		private RewardCardController[] _rewardCards;

		[SerializeField]
		private CardMixer _cardMixer;

		[Header("Ui")]
		[SerializeField]
		private GameObject _buttonClose;

		[Space(7)]
		[SerializeField]
		private TextMeshProUGUI _textTitle;

		[Space(7)]
		[SerializeField]
		private GameObject _buttonTry;

		[SerializeField]
		private TextMeshProUGUI _textButtonCostTitle;

		[SerializeField]
		private GameObject _goCostGroup;

		[SerializeField]
		private Image _imageCost;

		[SerializeField]
		private TextMeshProUGUI _textCost;

		[Header("Data")]
		[SerializeField]
		private Sprite _spriteCoins;
		[SerializeField]
		private Sprite _spriteOil;
		[SerializeField]
		private Sprite _spritePremium;

		/// <summary>
		/// Index i is shown on _rewardCards[i], and MixRewardsInCards reorders this list on every
		/// shuffle.
		/// </summary>
		private IList<LoyaltyRewardWrapper> _rewards;
		private Animator _animator;

		private const string AnimatorKeyMix = "Mix";
		private const string AnimatorKeyPrepareShowReward = "ShowReward";
		private const string AnimatorKeyPrepareProcessReward = "ProcessReward";
		private const string AnimatorKeyReopen = "Reopen";
		private const string AnimatorKeyClose = "Close";

		private const string LocalizationKeyTitleFirstAttempt = "Popup_Loyalty_Title_FirstAttempt";
		private const string LocalizationKeyTitleAnotherAttempt = "Popup_Loyalty_Title_AnotherAttempt";
		private const string LocalizationKeyTitleFinished = "Popup_Loyalty_Title_Finished";
		private const string LocalizationKeyButtonFirstAttempt = "Popup_Loyalty_ButtonTry_FirstAttempt";
		private const string LocalizationKeyButtonAnotherAttempt = "Popup_Loyalty_ButtonTry_AnotherAttempt";
		private const string LocalizationKeyButtonFinished = "Popup_Loyalty_ButtonTry_Finished";
		/// <summary>
		/// Read by the button bindings and the card-info filter in OnInit, so each assignment in
		/// StateCoro also shows, hides or enables UI.
		/// </summary>
		public Cell<PopupLoyaltyStateType> state = new Cell<PopupLoyaltyStateType>();
		public EventStream<LoyaltyUserAction> actionPerformed = new EventStream<LoyaltyUserAction>();
		public EventStream<RewardCardController> cardViewClicked = new EventStream<RewardCardController>();
		public EventStream backPressed = new EventStream();

		private RewardCardController _currentRewardCardController;
		private LoyaltyManager _manager;
		/// <summary>
		/// Set true when a reward is already prepared at init and after each pick.
		/// </summary>
		private bool _loyaltyItemsPicked;

		/// <summary>
		/// Seconds. closeDelay is also the duration of the button scale tween, and a full shuffle
		/// waits 0.4 + 1.5 + 0.5 = 2.4 s before selection opens.
		/// </summary>
		private const float closeDelay = 0.4f;
		private const float mixDelay = 1.5f;
		private const float afterMixDelay = 0.5f;
		private const float returnDelay = 0.8f;
		private const float cardSelectionDelay = 0.8f;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		protected override void SelfClose() {}

		protected override void OnInit(PopupInitArgs args)
		{
			_manager = GameCore.Instance.LoyaltyManager;

			_rewards = new List<LoyaltyRewardWrapper>();
			// A reward already prepared by the manager is marked picked right away, so a reopened
			// popup resumes with those cards face up.
			foreach (var reward in _manager.GetLoyaltyRewards())
			{
				var rewardWrapper = new LoyaltyRewardWrapper(reward);
				if (reward.IsPrepared)
				{
					_loyaltyItemsPicked = true;
					rewardWrapper.Pick();
				}
				_rewards.Add(rewardWrapper);
			}

			CheckUserCards();

			InitRewardCards();

			AppearCards();

			SetUi();
			foreach (var rewardCard in _rewardCards)
			{
				// Captures this card so each listener sends the view that was actually clicked.
				var copy = rewardCard;
				rewardCard.clicked.Listen(()=> { cardViewClicked.Send(copy); });
			}
			_buttonClose.GetComponent<Button>().ClickStream().Listen(() =>
			{
				SinkUserAction(LoyaltyUserAction.Exit);
			});

			collect = _manager.LoyaltyManagerEvents.pickFailed.Listen(() =>
			{
				GameCore.Instance.SomethingBadHappened();
			});

			// Try and close buttons are usable only in Opened after the first try; on the first
			// try any click starts the game instead.
			state.Map(s => s == PopupLoyaltyStateType.Opened && !FirstTry()).Bind(available => {
				HideButtonWithAnimation(_buttonTry.GetComponent<Button>(), !available);
			});

			state.Map(s => s == PopupLoyaltyStateType.Opened && !FirstTry()).Bind(available => {
				HideButtonWithAnimation(_buttonClose.GetComponent<Button>(), !available);
			});

			// Outside the first try, clicking a card while Opened opens its info popup rather than
			// starting a round.
			cardViewClicked.Filter(_=>state.value == PopupLoyaltyStateType.Opened && !FirstTry()).Listen(card => {
				card.OpenPopupcardsInfo();
			});

			StartCoroutine(StateCoro());

			GameCore.Instance.Analytics.LogLoyaltyShow();
		}

		private void HideButtonWithAnimation(Button button, bool hidden) {
			button.interactable = !hidden;
			// Kills any running scale tween so quick state changes end on the latest target scale
			// (0 when hidden, 1 when shown).
			button.transform.DOKill();
			button.transform.DOScale(hidden ? 0 : 1, closeDelay).SetEase(Ease.OutCubic);
		}

		private bool HasAvailableRewards()
		{
			return _rewards.Any(r => r.IsAvailable);
		}

		/// <summary>
		/// True only while nothing has been picked yet; on an empty list it is true, but
		/// HasAvailableRewards is false, so the loop never runs.
		/// </summary>
		private bool FirstTry()
		{
			return _rewards.All(r => r.IsAvailable);
		}

		public void SinkUserAction(LoyaltyUserAction action)
		{
			actionPerformed.Send(action);
		}

		IEnumerator StateCoro() {
			var userAction = new WaitResult<LoyaltyUserAction>();
			// Only TryAgain, sent by StartPickLoyaltyItem once a try is paid, and Exit end the wait
			// between tries.
			var tryOrCloseUserAction = actionPerformed.Filter(act => act == LoyaltyUserAction.TryAgain || act == LoyaltyUserAction.Exit);
			var closeUserAction = actionPerformed.Filter(act => act == LoyaltyUserAction.Exit);

			var somethingIsClicked = StreamAPI.MergeWith(backPressed, cardViewClicked);
			// Only face-down cards count as a choice; clicks on already won cards are ignored
			// here.
			var viewWithAvailableRewardClicked = cardViewClicked.Filter(view => view.LoyaltyRewardWrapper.IsAvailable);

			yield return new WaitForSeconds(0.5f);

			while (HasAvailableRewards())
			{
				state.value = PopupLoyaltyStateType.Opened;

				// The first try is free and starts on any click or back press; later tries wait
				// for a paid TryAgain or an Exit.
				if (FirstTry())
					yield return new WaitForEvent(somethingIsClicked);
				else
					yield return new WaitForEvent<LoyaltyUserAction>(tryOrCloseUserAction, userAction);
				if (userAction.value == LoyaltyUserAction.Exit) break;

				state.value = PopupLoyaltyStateType.Processing;

				_animator.SetTrigger(AnimatorKeyMix);

				CloseCards();
				yield return new WaitForSeconds(closeDelay);

				// The mixer calls MixRewardsInCards back, so rewards are reassigned while the
				// cards are hidden.
				_cardMixer.MixCards(MixRewardsInCards);
				yield return new WaitForSeconds(mixDelay);

				_animator.SetTrigger(AnimatorKeyPrepareShowReward);

				yield return new WaitForSeconds(afterMixDelay);

				state.value = PopupLoyaltyStateType.WaitingForUserSelection;

				var selectedView = new WaitResult<RewardCardController>();
				yield return new WaitForEvent<RewardCardController>(viewWithAvailableRewardClicked, selectedView);

				state.value = PopupLoyaltyStateType.Processing;

				_currentRewardCardController = selectedView.value;

				_animator.SetTrigger(AnimatorKeyPrepareProcessReward);

				// The manager decides the reward and reports it through loyaltyPicked; the clicked
				// card only chooses where it is shown.
				_manager.PickLoyalty();
				_loyaltyItemsPicked = true;

				var reward = new WaitResult<LoyaltyReward>();
				yield return new WaitForEvent<LoyaltyReward>(_manager.LoyaltyManagerEvents.loyaltyPicked, reward);
				HandleLoyaltyPicked(reward.value);

				_currentRewardCardController.Select();

				yield return new WaitForSeconds(cardSelectionDelay);

				state.value = PopupLoyaltyStateType.WaitingForResolveCard;

				_rewardDataController.Show(_currentRewardCardController);

				// Waits for the card's exchange to finish, then for any click or back press,
				// before the card goes back.
				var exchangeWaiting = new WaitForEvent(_currentRewardCardController.exchangeProcessFinished);
				_currentRewardCardController.StartExchangeProcess();
				yield return exchangeWaiting;

				yield return new WaitForEvent(somethingIsClicked);

				state.value = PopupLoyaltyStateType.Processing;

				_currentRewardCardController.Return();
				_rewardDataController.Hide();

				yield return new WaitForSeconds(returnDelay);

				// Marking the reward picked makes it unavailable, which feeds the next loop check,
				// FirstTry and the next SetUi.
				_currentRewardCardController.LoyaltyRewardWrapper.Pick();
				_currentRewardCardController.RestoreWiggle();
				_currentRewardCardController = null;

				SetUi();

				ReopenCards();

				_animator.SetTrigger(AnimatorKeyReopen);
			}

			// The loop ran out of rewards instead of the player leaving, so the popup stays open
			// until Exit.
			if (userAction.value != LoyaltyUserAction.Exit)
			{
				state.value = PopupLoyaltyStateType.Opened;
				yield return new WaitForEvent<LoyaltyUserAction>(closeUserAction, userAction);
			}

			state.value = PopupLoyaltyStateType.Processing;

			// The close animation starts only after the manager confirms finalization through
			// rewardFinalized.
			_manager.FinalizeLoyaltyPicking();
			yield return new WaitForEvent(_manager.LoyaltyManagerEvents.rewardFinalized);

			_animator.SetTrigger(AnimatorKeyClose);

			CollectCards();
		}

		/// <summary>
		/// Finds the wrapper holding the won reward by reference and stops at the first match.
		/// </summary>
		public void HandleLoyaltyPicked(LoyaltyReward reward)
		{
			for (int i = 0; i < _rewards.Count; i++)
			{
				if (_rewards[i].LoyaltyReward != reward) continue;

				SwapCardsRewards(_rewards[i]);
				break;
			}
		}

		public void OnBackPressed()
		{
			backPressed.Send();
		}

		/// <summary>
		/// A cost of 0 sends TryAgain at once. Otherwise the player's balance is checked: for a
		/// 50-coin try with 30 coins the shop popup opens for 50 and no try starts, while with 80
		/// coins 50 are spent and TryAgain is sent. The try analytics event is logged in every case
		/// except a null cost.
		/// </summary>
		public void StartPickLoyaltyItem()
		{
			var tryCost = _manager.GetCurrentTryCost();

			if (tryCost == null)
			{
				Debug.LogError("Try cost is null. This is unacceptable!");
				return;
			}

			var userStorage = GameCore.Instance.UserStorage;

			bool spended = false;

			if (tryCost.Cost == 0)
			{
				spended = true;
			}
			else
			{
				// Stays 0 for a resource type not listed, so any positive cost for it opens the
				// shop.
				uint resourceCount = 0;
				switch (tryCost.ResourceType)
				{
					case ResourceTypeEnum.Coins:
						resourceCount = userStorage.Coins;
						break;
					case ResourceTypeEnum.Oil:
						resourceCount = userStorage.Oil;
						break;
					case ResourceTypeEnum.Premium:
						resourceCount = userStorage.Premium;
						break;
				}
				
				if (resourceCount < tryCost.Cost)
				{
					GameCore.Instance.Analytics.AddCallPlace("Loyalty");

					GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(
						new PopupSingleShopInitArgs(tryCost.ResourceType, true, tryCost.Cost));
				}
				else
				{
					switch (tryCost.ResourceType)
					{
						case ResourceTypeEnum.Coins:
							userStorage.UpdateCoins(-tryCost.Cost);
							break;
						case ResourceTypeEnum.Oil:
							// Oil is spent as a byte, so the cost is narrowed here.
							userStorage.SpendOil((byte) tryCost.Cost);
							break;
						case ResourceTypeEnum.Premium:
							userStorage.UpdatePremium(-tryCost.Cost);
							break;
					}

					spended = true;
				}
			}

			if (spended)
			{
				SinkUserAction(LoyaltyUserAction.TryAgain);
			}

			GameCore.Instance.Analytics.LogLoyaltyStartTry(tryCost.TryNumber);
		}

		/// <summary>
		/// Closes the popup and logs the close; this is the only place in the class that calls
		/// Close.
		/// </summary>
		private void OnAnimationCloseFinished()
		{
			Close();

			GameCore.Instance.Analytics.LogLoyaltyClose();
		}

		/// <summary>
		/// The card currently showing the won reward takes the clicked card's old reward, and the
		/// clicked card takes the won one. If they are the same card, the result is unchanged.
		/// </summary>
		private void SwapCardsRewards(LoyaltyRewardWrapper reward)
		{
			for (int i = 0; i < _rewardCards.Length; i++)
			{
				if (_rewardCards[i].LoyaltyRewardWrapper != reward) continue;

				_rewardCards[i].Init(_currentRewardCardController.LoyaltyRewardWrapper);
				_currentRewardCardController.Init(reward);
			}
		}

		/// <summary>
		/// For each card-type reward whose card the user does not own yet, a zero quantity is added
		/// so the card has an entry. A card reward with no card only logs an error.
		/// </summary>
		private void CheckUserCards()
		{
			UserCard card = null;

			for (int i = 0; i < _rewards.Count; i++)
			{
				if (_rewards[i].Type != LoyaltyType.Card) continue;

				if (_rewards[i].Reward.Cards.Count > 0 && _rewards[i].Reward.Cards[0] != null)
				{
					card = GameCore.Instance.CardManager.GetUserCardDataById(_rewards[i].Reward.Cards[0].Id);
					if (card == null)
					{
						GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_rewards[i].Reward.Cards[0].Id, 0);
					}
				}
				else
				{
					Debug.LogError($"[PopupLoyalty] There is no card in reward. revenueId: {_rewards[i].Id}");
				}
			}
		}

		/// <summary>
		/// Rewards beyond the number of card views are left without a view.
		/// </summary>
		private void InitRewardCards()
		{
			for (int i = 0; i < _rewards.Count; ++i)
			{
				if (i < _rewardCards.Length)
				{
					_rewardCards[i].Init(_rewards[i]);
				}
			}
		}

		/// <summary>
		/// Picks one of three layouts. With nothing available it shows the finished texts and only
		/// the close button. With nothing picked yet it shows the first-attempt texts and hides
		/// close. Otherwise it shows the another-attempt texts and close. The cost group is hidden
		/// for a free try, and otherwise shows the resource icon and amount.
		/// </summary>
		private void SetUi()
		{
			var localizationManager = GameCore.Instance.LanguageManager;

			if (_manager.GetAvailableLoyaltyRewards().Count == 0)
			{

				_textTitle.text = localizationManager.GetTextValue(LocalizationKeyTitleFinished);
				_textButtonCostTitle.text = localizationManager.GetTextValue(LocalizationKeyButtonFinished);

				_buttonClose.SetActive(true);
				_buttonTry.SetActive(false);
			}
			else
			{
				if (_manager.GetUnavailableLoyaltyRewards().Count == 0)
				{
					_textTitle.text = localizationManager.GetTextValue(LocalizationKeyTitleFirstAttempt);
					_textButtonCostTitle.text = localizationManager.GetTextValue(LocalizationKeyButtonFirstAttempt);
					_buttonClose.SetActive(false);
				}
				else
				{
					_textTitle.text = localizationManager.GetTextValue(LocalizationKeyTitleAnotherAttempt);
					_textButtonCostTitle.text = localizationManager.GetTextValue(LocalizationKeyButtonAnotherAttempt);
					_buttonClose.SetActive(true);
				}

				var tryCost = _manager.GetCurrentTryCost();

				if (tryCost != null)
				{
					if (tryCost.Cost == 0)
					{
						_goCostGroup.SetActive(false);
					}
					else
					{
						_goCostGroup.SetActive(true);

						switch (tryCost.ResourceType)
						{
							case ResourceTypeEnum.Coins:
								_imageCost.sprite = _spriteCoins;
								break;
							case ResourceTypeEnum.Oil:
								_imageCost.sprite = _spriteOil;
								break;
							case ResourceTypeEnum.Premium:
								_imageCost.sprite = _spritePremium;
								break;
						}

						_textCost.text = tryCost.Cost.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Shuffles the rewards and rebinds every card. Still available rewards go face down with
		/// their icon hidden, and won ones stay open with their icon shown.
		/// </summary>
		private void MixRewardsInCards()
		{
			_rewards = Helper.MixList(_rewards);

			for (int i = 0; i < _rewards.Count; i++)
			{
				if (i < _rewardCards.Length)
				{
					_rewardCards[i].Init(_rewards[i]);

					if (_rewards[i].IsAvailable)
					{
						_rewardCards[i].IsOpened = false;
						_rewardCards[i].HideIcon();
					}
					else
					{
						_rewardCards[i].IsOpened = true;
						_rewardCards[i].ShowIcon();
					}
				}
			}

			CloseCards();
		}

		private void AppearCards()
		{
			for (int i = 0; i < _rewardCards.Length; i++)
			{
				_rewardCards[i].Appear();
			}
		}

		/// <summary>
		/// Only cards with an available reward flip closed; won cards stay face up.
		/// </summary>
		private void CloseCards()
		{
			Debug.Log("closing");
			for (int i = 0; i < _rewardCards.Length; i++)
			{
				if (_rewardCards[i].IsAvailable)
				{
					_rewardCards[i].Close();
				}
			}
		}

		private void ReopenCards()
		{
			Debug.Log("reopening");
			for (int i = 0; i < _rewardCards.Length; i++)
			{
				if (_rewardCards[i].IsAvailable)
				{
					_rewardCards[i].Reopen();
				}
			}
		}

		/// <summary>
		/// A card is collected when its reward is prepared, or when it has been won but not
		/// finalized; FinalizePick runs before the collect animation. Every other card plays the
		/// empty collect.
		/// </summary>
		private void CollectCards()
		{
			for (int i = 0; i < _rewardCards.Length; i++)
			{
				if (_rewardCards[i].LoyaltyRewardWrapper.IsPrepared || (!_rewardCards[i].IsAvailable && !_rewardCards[i].LoyaltyRewardWrapper.IsFinalized))
				{
					_rewardCards[i].LoyaltyRewardWrapper.FinalizePick();
					_rewardCards[i].Collect();
				}
				else
				{
					_rewardCards[i].EmptyCollect();
				}
			}
		}
	}

	public class PopupPopupLoyaltyInitArgs : PopupInitArgs
	{
	}

}
