/*
 * Turns backend prepared-action messages into a pending action and later shows it to the player.
 * The constructor subscribes OnMessageReceived to the message manager. Each PreparedActionData
 * message is parsed as JSON, its "type" field picks a PreparedAction subclass, and Init on that
 * JSON decides whether the action is pending. CheckPreparedAction then opens the shop-cards popup
 * or the loyalty popup once and clears the pending flag. The withdraw amounts stay readable until
 * ApplyWithdraw charges them to user storage and drops the action.
 */
using System.Collections.Generic;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Popups.Loyalty;
using Assets.Scripts.UI_new.Popups.TakeCardsFromShop;
using UnityEngine;

namespace Assets.Scripts.System.PreparedActions
{
	public class PreparedActionsManager
	{
		private PreparedAction _preparedAction;
		/// <summary>
		/// Set from Init's result on each new message and cleared by CheckPreparedAction. It is
		/// kept apart from _preparedAction so the withdraw getters still work after the popup has
		/// been shown.
		/// </summary>
		private bool _hasPreparedAction;

		public PreparedActionsManager()
		{
			MessageManager.Instance.MessageReceived += OnMessageReceived;
		}

		public int CoinsWithdraw()
		{
			// Withdraw is indexed by the resource enum's integer value. With no action held, the
			// amount is 0.
			return _preparedAction == null ? 0 : _preparedAction.Withdraw[(int)ResourceTypeEnum.Coins];
		}

		public int OilWithdraw()
		{
			return _preparedAction == null ? 0 : _preparedAction.Withdraw[(int)ResourceTypeEnum.Oil];
		}

		public int PremiomWithdraw()
		{
			return _preparedAction == null ? 0 : _preparedAction.Withdraw[(int)ResourceTypeEnum.Premium];
		}

		public void ApplyWithdraw()
		{
			if (_preparedAction == null)
				return;

			var userStorage = GameCore.Instance.UserStorage;

			// The amounts are read before ResetWithdraw and before the field is cleared, since the
			// getters return 0 once _preparedAction is null.
			userStorage.UpdatePremium(-PremiomWithdraw());
			userStorage.UpdateCoins(-CoinsWithdraw());
			userStorage.SpendOil((byte) OilWithdraw());

			_preparedAction.ResetWithdraw();
			_preparedAction = null;
		}

		public static Dictionary<CardRarityTypeEnum, StartPivotData> DummyPivots()
		{
			var result = new Dictionary<CardRarityTypeEnum, StartPivotData>();

			// Every rarity gets a zero position and size, so the shop-cards popup has a start
			// pivot for each rarity without real layout data.
			result.Add(CardRarityTypeEnum.Common, new StartPivotData(Vector3.zero, Vector2.zero));
			result.Add(CardRarityTypeEnum.Rare, new StartPivotData(Vector3.zero, Vector2.zero));
			result.Add(CardRarityTypeEnum.Epic, new StartPivotData(Vector3.zero, Vector2.zero));
			result.Add(CardRarityTypeEnum.Legendary, new StartPivotData(Vector3.zero, Vector2.zero));

			return result;
		}

		public bool CheckPreparedAction()
		{
			// Returns true at most once per received action, because the flag is cleared after the
			// type's popup is created.
			if (_hasPreparedAction)
			{
				switch (_preparedAction.Type)
				{
					case PreparedActionTypeEnum.ExternalPurchase:
					case PreparedActionTypeEnum.InternalPurchase:
					case PreparedActionTypeEnum.DailyTaskCompletion:

						var pivots = DummyPivots();
						GameCore.Instance.PopupManager.CreatePopup<PopupTakeCardsFromShop>(
							new PopupTakeCardsFromShopInitArgs(_preparedAction.Product, pivots),
							false);

						break;

					case PreparedActionTypeEnum.Loyalty:
						GameCore.Instance.LoyaltyManager.SetPreparedLoyaltyItems(_preparedAction);
						GameCore.Instance.PopupManager.CreatePopup<PopupLoyalty>(null, false);
						break;
				}

				_hasPreparedAction = false;

				return true;
			}

			return false;
		}

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			switch (e.MessageType)
			{
				case ReceivedMessageTypeEnum.PreparedActionData:
					var message = e.Message as MessageBackendPreparedActionData;
					var json = new JSONObject(message.Data);

					switch (GetPreparedActionType(json))
					{
						case PreparedActionTypeEnum.InternalPurchase:
							_preparedAction = new PreparedActionInternal();
							break;
						case PreparedActionTypeEnum.ExternalPurchase:
							_preparedAction = new PreparedActionExternal();
							break;
						case PreparedActionTypeEnum.Loyalty:
							_preparedAction = new PreparedActionLoyalty();
							break;
						case PreparedActionTypeEnum.DailyTaskCompletion:
							_preparedAction = new PreparedActionDailyTaskReward();
							break;
					}

					if (_preparedAction != null)
						_hasPreparedAction = _preparedAction.Init(json);

					break;
			}
		}

		private PreparedActionTypeEnum GetPreparedActionType(JSONObject json)
		{
			var type = PreparedActionTypeEnum.Unknown;

			if (json != null && json.Count > 0)
			{
				if (json.HasField("type"))
				{
					var value = 255;
					DataParser.ParseJsonField(json, ref value, "type");

					type = (PreparedActionTypeEnum) value;
				}
				else
					Debug.LogError($"{nameof(PreparedActionsManager)}. Can not parse product Json. Json does not have a field with name: type");
			}

			return type;
		}
	}
}
