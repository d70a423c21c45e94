using Assets.Scripts.Cards;
using Assets.Scripts.System.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.RewardCardsExchange
{
	/// <summary>
	/// Holds exchange-mode choices until Accept applies them or closing reverts them.
	/// </summary>
	public class RewardCardsExchangeManager 
	{
		//<Id, Count> id of card and count that was exchanged
		private readonly Dictionary<uint, ushort> _exchangedCardsDict;

		public RewardCardsExchangeManager()
		{
			_exchangedCardsDict = new Dictionary<uint, ushort>(9);
			CardsUpgradeDict = new Dictionary<uint, uint>(9);
		}

		public void Reset()
		{
			_exchangedCardsDict.Clear();
			CardsUpgradeDict.Clear();
		}

		/// <summary>
		/// Card cache that are used to show cards under the progress bar AFTER change have been made 
		/// </summary>
		public Dictionary<uint, uint> CardsUpgradeDict { get; private set; }

		/// <summary>
		/// Get count of cards that can be merged with rewarded cards
		/// </summary>
		public uint GetAvailableCardsForAdd(CardIdEnum cardId)
		{
			ushort cardQuantityInExchangedCardsDict;
			// A card with no entry yields 0, since TryGetValue leaves the default.
			_exchangedCardsDict.TryGetValue((uint)cardId, out cardQuantityInExchangedCardsDict);
			return cardQuantityInExchangedCardsDict;
		}

		/// <summary>
		/// Add user card cuantity
		/// </summary>
		public void AddCardQuantity(CardIdEnum cardId, ushort quantity)
		{
			GameCore.Instance.CardManager.AddCardQuantity(cardId, quantity, true);
		}

		/// <summary>
		/// upgrade card 
		/// </summary>
		public void UpgradeCard(CardIdEnum cardId)
		{
			// Exchanged copies up to the upgrade cost are taken back first, as the upgrade uses
			// them instead of turning them into coins.
			RemoveCardsFromExchangedCardsDict(cardId);
			GameCore.Instance.CardManager.UpgradeCardInExchangeMode(cardId);
			AddCardIntoCardUpgradeDict(cardId);
		}

		/// <summary>
		/// Exhcange card for coins
		/// </summary>
		public void ExchangeCard(CardIdEnum cardId, ushort cardsCount)
		{
			UpdateExchangedCardsDict(cardId, cardsCount);
			AddExchangeInfoIntoCardUpgradeDict(cardId);
		}

		/// <summary>
		/// apply all changes that were made in exchange mode. Call that function when player tap Accept button 
		/// </summary>
		public void ApplyExchangeActions()
		{
			// apply all actions
			GameCore.Instance.CardManager.ApplyExchangeActions();
			// Card manager changes are applied first, and the coin payout then uses the cards'
			// current rarity.
			ExchangeCardsForCoins();
			CardsUpgradeDict.Clear();
		}

		/// <summary>
		/// revert eхchange actions. Call that function when player close window without Accept button
		/// </summary>
		public void RevertExchangeActions()
		{	
			GameCore.Instance.CardManager.RevertExchangeActions();
			_exchangedCardsDict.Clear();
			CardsUpgradeDict.Clear();
		}

		private void RemoveCardsFromExchangedCardsDict(CardIdEnum cardId)
		{
			if (_exchangedCardsDict.ContainsKey((uint)cardId))
			{
				//remove exchange coins infoo for that card
				UserCard card = GameCore.Instance.CardManager.GetUserCardDataById(cardId);
				CardUpgradingData nextData = GameCore.Instance.DataStorage.GetCardUpgradingData(card.Level, card.CardData.Rarity);
				if (nextData != null)
				{										
					// Only as many copies as this level's upgrade needs are removed; any rest
					// stays exchanged. With no upgrade data for the level, nothing changes.
					ushort cardsCountToRemove = (ushort)Mathf.Clamp(_exchangedCardsDict[(uint)cardId], 0, nextData.CardsCount);					
					_exchangedCardsDict[(uint)cardId] = (ushort)(_exchangedCardsDict[(uint)cardId] - cardsCountToRemove);
					if (_exchangedCardsDict[(uint)cardId] == 0)
					{
						_exchangedCardsDict.Remove((uint)cardId);
					}
				}
			}
		}

		private void UpdateExchangedCardsDict(CardIdEnum cardId, ushort cardsCount)
		{
			if (!_exchangedCardsDict.ContainsKey((uint)cardId))
			{
				_exchangedCardsDict.Add((uint)cardId, 0);
			}

			// The ushort sum wraps to a small value once the total passes 65535.
			_exchangedCardsDict[(uint)cardId] = (ushort)(_exchangedCardsDict[(uint)cardId] + cardsCount);
		}

		public bool IsCardExchangeDecisionWasMade(CardIdEnum cardId)
		{
			return _exchangedCardsDict.ContainsKey((uint)cardId);
		}

		/// <summary>
		/// Coins are copies times the rarity return cost per card; the dictionary is emptied
		/// afterwards, so a second apply pays nothing.
		/// </summary>
		private void ExchangeCardsForCoins()
		{
			UserCard card = null;
			uint cardExchangeCost = 0;
			foreach (KeyValuePair<uint, ushort> kvp in _exchangedCardsDict)
			{
				card = GameCore.Instance.CardManager.GetUserCardDataById((CardIdEnum)kvp.Key);
				cardExchangeCost = (uint)kvp.Value * GameCore.Instance.DataStorage.GetCardReturnCostByRarity(card.CardData.Rarity);
				
				GameCore.Instance.UserStorage.UpdateCoins((int)cardExchangeCost);				
			}
			_exchangedCardsDict.Clear();
		}

		private void AddCardIntoCardUpgradeDict(CardIdEnum cardId)
		{		
			if (!CardsUpgradeDict.ContainsKey((uint)cardId))
			{
				CardsUpgradeDict.Add((uint)cardId, 0);
			}			

			CardsUpgradeDict[(uint)cardId] = CardsUpgradeDict[(uint)cardId] + 1;
		}

		/// <summary>
		/// Adds only a zero entry so the card is listed under the progress bar without counting as
		/// an upgrade.
		/// </summary>
		private void AddExchangeInfoIntoCardUpgradeDict(CardIdEnum cardId)
		{
			if (!CardsUpgradeDict.ContainsKey((uint)cardId))
			{
				CardsUpgradeDict.Add((uint)cardId, 0);
			}

		}
	}
}
