/*
 * Parses a daily task completion reward: the id from the daily_task_completion object, then
 * currency and cards from reward.added into an internal PurchasedProduct.
 */
using System.Collections.Generic;

using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.PurchasedProducts;


namespace Assets.Scripts.System.PreparedActions
{
	public class PreparedActionDailyTaskReward : PreparedAction
	{
		public int id;

		public PreparedActionDailyTaskReward() : base(PreparedActionTypeEnum.DailyTaskCompletion)
		{
		}

		protected override PurchasedProduct ParseProduct(JSONObject json)
		{
			var product = new PurchasedProduct(PurchaseTypeEnum.Internal);
			// Success depends only on a cards field. A missing currency field is logged but the
			// product is still returned, while a missing cards field yields null.
			var hasError = true;

			if (json != null && !json.IsNull)
			{
				if (json.HasField("daily_task_completion"))
				{
					var jField = json["daily_task_completion"];
					int idFromJson = 0;
					DataParser.ParseJsonField(jField, ref idFromJson, "id");
					// Stored before the reward is read, so id is set even when parsing later
					// fails.
					id = idFromJson;
					// No presence check here: reward and added are expected once
					// daily_task_completion exists.
					var reward = jField["reward"]["added"];
					if (reward.HasField("currency"))
					{
						var jCurrency = reward["currency"];
						DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Coins, "coins");
						DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Oil, "oil");
						DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Premium, "premium");
					}
					else
					{
						JsonParseError("currency");
					}

					if (reward.HasField("cards"))
					{
						List<JSONObject> jCards = reward["cards"].list;
						for (int i = 0; i < jCards.Count; i++)
						{
							uint id = 0;
							ushort quantity = 0;
							DataParser.ParseJsonField(jCards[i], ref id, "id");
							DataParser.ParseJsonField(jCards[i], ref quantity, "quantity");
							// Each card entry adds its id and quantity; an empty cards list still
							// counts as success.
							product.AddCard(id, quantity);
						}

						hasError = false;
					}
					else
					{
						JsonParseError("cards");
					}
				}
				else
				{
					JsonParseError("daily_task_completion");
				}
			}
			else
			{
				JsonInNullError();
			}

			return hasError ? null : product;
		}
	}
}
