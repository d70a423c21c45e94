/*
 * Popup for a card won from a daily task. Init loads the card's icon, rarity border and localized
 * name, then splits the reward: cards up to the amount still missing for the next upgrade are
 * queued with the rewards exchange manager, and the rest becomes gold. An upgrade made in the card
 * info popup reruns the split on what remains. On close it applies the queued exchanges, sends the
 * upgrade dictionary as a FinalizePreparedAction message, resets the exchange manager and credits
 * coins for the leftover cards.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using LorbeRen;
using DG.Tweening;
using GeneratedModel;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class PopupDailyTaskCardReward : PopupBase
{
	UserCard _userCard;
	uint _extraCards;
	public TextMeshProUGUI title;
	public Image cardIcon;
	public Image border;
	public GameObject goldNode;
	public GameObject cardsNode;
	public TextMeshProUGUI goldCount;
	public TextMeshProUGUI cardsCount;
	public RectTransform badgeRect;
	public TextMeshProUGUI upgradeBadge;
	public ParticleSystem effectNode;
	public RectTransform glow;

	protected override void OnInit(PopupInitArgs args)
	{
		var reward = (args as PopupDailyTaskCardRewardInitArgs).reward;
		cardIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId((CardIdEnum) reward.auxId);
		border.sprite = CardGraphicDataStorage.GetCardExpeditionBackGroundByRarity((CardRarityTypeEnum) reward.rarity);

		_userCard = GameCore.Instance.CardManager.GetUserCardDataByIdSoft((CardIdEnum) reward.auxId);
		_extraCards = reward.count;

		title.text = LanguageManager.Instance.GetTextValue("CardName_" + reward.auxId);
		UpdateCardState();

		// SetLoops(-1) repeats the glow punch without end.
		glow.DOPunchScale(Vector3.one * .5f, 2f, 1).SetLoops(-1);

		SoundManager.PlaySound(SoundTypes.UI, PersistentRefs.instance.openCardSoundByRarity[(int) reward.rarity]);
	}

	private void UpdateCardState()
	{
		var cardsCount = 0u;
		var goldCount = 0u;

		var upgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);
		// Without upgrading data both counts stay 0, so the gold node, the cards node and the
		// badge are all hidden.
		if (upgradingData != null)
		{
			// Cards still missing for the next level, floored at 0; e.g. 10 required and 7 held
			// give 3.
			var cardDelta = (uint)Mathf.Max(0, (int)upgradingData.CardsCount - _userCard.Quantity);
			// With 5 reward cards and a delta of 3, 3 are queued toward the upgrade and 2 stay in
			// _extraCards, shown as 2 times the rarity's return cost in gold.
			var imputCards = _extraCards <= cardDelta ? _extraCards : cardDelta;
			_extraCards -= imputCards;
			cardsCount += imputCards;
			// _extraCards is consumed here, so a later call after an upgrade splits only the
			// remainder.
			_userCard.Extra = (int)_extraCards;
			GameCore.Instance.RewardCardsExchangeManager.AddCardQuantity(_userCard.CardId, (ushort)imputCards);
			goldCount = _extraCards * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity);
		}

		goldNode.SetActiveSafe(goldCount != 0);
		cardsNode.SetActiveSafe(cardsCount != 0);
		badgeRect.SetActiveSafe(upgradingData != null && goldCount != 0);
		this.upgradeBadge.text = (_userCard.Level + 1).ToString();
		this.cardsCount.text = "+" + cardsCount;
		this.goldCount.text = "+" + goldCount;
	}

	public void OpenPopup()
	{
		// The quantity shown in the info popup counts the leftover cards on top of those held.
		var card = GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(_userCard.CardData, true, 3, null, _userCard.Level, (ushort) (_userCard.Quantity + _extraCards)));
		card.Changed += OnPopupCardsInfoChanged;
	}

	private void OnPopupCardsInfoChanged(object sender, PopupCardsInformationEventArgs e)
	{
		switch (e.EventType)
		{
			case PopupCardsInformationEventTypeEnum.Upgrade:
				UpdateCardState();
				break;
		}
	}

	protected override void SelfClose()
	{
		//Commit exchanges from last rewards view
		GameCore.Instance.CardManager.ApplyExchangeActions();

		var cards = GameCore.Instance.RewardCardsExchangeManager.CardsUpgradeDict;
		// With no queued upgrades the card is still sent with 0, so the message carries at least
		// this card.
		if (cards.Count == 0) cards[(uint) _userCard.CardId] = 0;

		MessageManager.Instance.SendMessage(MessageTypeEnum.FinalizePreparedAction, new SendingMessageData(cards));

		GameCore.Instance.RewardCardsExchangeManager.Reset();

		// Coins are paid for whatever remains in _extraCards at close, matching the gold shown by
		// the last UpdateCardState.
		var coins = _extraCards * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_userCard.CardData.Rarity);
		GameCore.Instance.UserStorage.UpdateCoins((int)coins);
	}
}
