/*
 * Parses a loyalty reward. The ids array of the loyalty object is copied into LoyaltyItemIds, and
 * reward.added supplies the currency and cards for an internal PurchasedProduct.
 */
using System.Collections.Generic;

using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.PurchasedProducts;


namespace Assets.Scripts.System.PreparedActions
{
	public class PreparedActionLoyalty : PreparedAction
	{
		public PreparedActionLoyalty() : base(PreparedActionTypeEnum.Loyalty)
		{
			// The base class leaves LoyaltyItemIds null; this constructor gives it room for nine
			// ids, and the list grows if more arrive.
			LoyaltyItemIds = new List<uint>(9);
		}


		protected override PurchasedProduct ParseProduct(JSONObject json)
		{
			var product = new PurchasedProduct(PurchaseTypeEnum.Internal);
			// Ids do not affect success. Null comes back when reward or its cards field is
			// missing, and a missing currency field is only logged.
			var hasError = true;

			if (json != null && !json.IsNull)
			{
				if (json.HasField("loyalty"))
				{
					var loyaltyField = json["loyalty"];
					if (loyaltyField.HasField("ids"))
					{
						List<JSONObject> jIds = loyaltyField["ids"].list;
						for (int i = 0; i < jIds.Count; i++)
						{
							// Ids are appended, so a second Init on the same instance adds to the
							// earlier ones.
							LoyaltyItemIds.Add((uint)jIds[i].n);
						}
					}

					if (loyaltyField.HasField("reward"))
					{
						var reward = loyaltyField["reward"]["added"];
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
								product.AddCard(id, quantity);
							}

							// An empty cards list still counts as success with only currency
							// granted.
							hasError = false;
						}
						else
						{
							JsonParseError("cards");
						}
					}
				}
				else
				{
					JsonParseError("loyalty");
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
