/*
 * One reward: resource deltas plus card quantities, kept in a SortedList keyed by CardData.
 */
using Assets.Scripts.Cards;
using System.Collections.Generic;

namespace Assets.Scripts.System.RewardingSystem
{
	public class Reward
	{		
		public RewardResources ResourcesDelta;		
		public SortedList<CardData, uint> CardsQuantityData;
		
		public Reward()
		{
			ResourcesDelta = new RewardResources();			
			CardsQuantityData = new SortedList<CardData, uint>(9);
		}

		public IList<CardData> Cards
		{
			get { return CardsQuantityData.Keys; }
		}

		public void AddRewardCard(CardIdEnum cardId, uint count)
		{
			CardData card = GameCore.Instance.CardManager.GetCardDataById(cardId);
			if (card == null)
			{
				UnityEngine.Debug.LogError("[Reward] Can not find card data by id: " + cardId);
				return;
			}
			// SortedList.Add throws on a duplicate key, so each card may be added only once per
			// reward. Unknown ids are logged and skipped.
			CardsQuantityData.Add(card, count);
		}
	}
}
