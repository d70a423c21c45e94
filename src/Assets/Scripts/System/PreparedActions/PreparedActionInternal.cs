/*
 * Parses an in-game store purchase. The numeric productId from the internal object becomes Id, and
 * internal.product.reward.added supplies the currency and cards for an internal PurchasedProduct.
 */
using System.Collections.Generic;

using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.PurchasedProducts;


namespace Assets.Scripts.System.PreparedActions
{
	public class PreparedActionInternal : PreparedAction
	{
		public InternalProductId Id { get; private set; }

		public PreparedActionInternal() : base(PreparedActionTypeEnum.InternalPurchase)
		{
		}

		protected override PurchasedProduct ParseProduct(JSONObject json)
		{
			var product = new PurchasedProduct(PurchaseTypeEnum.Internal);
			// Cleared only after the cards list is read. A missing product, reward or cards field
			// gives null, but only missing internal, cards or currency fields are logged.
			var hasError = true;

			if (json != null && !json.IsNull)
			{
				if (json.HasField("internal"))
				{
					var jField = json["internal"];
					uint idFromJson = 0;
					DataParser.ParseJsonField(jField, ref idFromJson, "productId");
					// Id is assigned before the nested fields are checked, so it is set even when
					// null is returned.
					Id = new InternalProductId(idFromJson);
					if (jField.HasField("product"))
					{
						var jfReward = jField["product"];
						if (jfReward.HasField("reward"))
						{
							// The added object under reward is read without a presence check.
							var reward = jfReward["reward"]["added"];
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
								// Each card entry contributes its id and quantity; an empty cards
								// list still counts as success with no cards added.
								for (int i = 0; i < jCards.Count; i++)
								{
									uint id = 0;
									ushort quantity = 0;
									DataParser.ParseJsonField(jCards[i], ref id, "id");
									DataParser.ParseJsonField(jCards[i], ref quantity, "quantity");
									product.AddCard(id, quantity);
								}

								hasError = false;
							}
							else
							{
								JsonParseError("cards");
							}
						}
					}
				}
				else
				{
					JsonParseError("internal");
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
