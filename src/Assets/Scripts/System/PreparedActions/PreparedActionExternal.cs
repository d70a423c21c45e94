/*
 * Parses a store purchase reply into an external PurchasedProduct. The product id comes from
 * productId on the top-level object, and the granted currency and cards come from inapp.product.
 */
using System.Collections.Generic;

using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.PurchasedProducts;


namespace Assets.Scripts.System.PreparedActions
{
	public class PreparedActionExternal : PreparedAction
	{
		public ExternalProductId Id { get; private set; }

		public PreparedActionExternal() : base(PreparedActionTypeEnum.ExternalPurchase)
		{
		}

		protected override PurchasedProduct ParseProduct(JSONObject json)
		{
			var product = new PurchasedProduct(PurchaseTypeEnum.External);
			// Only the cards branch clears this flag, so a missing product or cards field returns
			// null, while a missing currency field is only logged.
			var hasError = true;

			if (json != null && !json.IsNull)
			{
				if (json.HasField("inapp"))
				{
					var jField = json["inapp"];
					var sIdFromJson = string.Empty;
					DataParser.ParseJsonField(json, ref sIdFromJson, "productId");
					// Id is set as soon as inapp is present, even if the product itself then fails
					// to parse.
					Id = new ExternalProductId(sIdFromJson);
					// Unlike a missing inapp field, a missing product field returns null with no
					// log message.
					if (jField.HasField("product"))
					{
						var jField2 = jField["product"];
						if (jField2.HasField("currency"))
						{
							var jCurrency = jField2["currency"];
							DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Coins, "coins");
							DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Oil, "oil");
							DataParser.ParseJsonField(jCurrency, ref product.CurrencyDelta.Premium, "premium");
						}
						else
						{
							JsonParseError("currency");
						}

						if (jField2.HasField("cards"))
						{
							List<JSONObject> jCards = jField2["cards"].list;
							for (int i = 0; i < jCards.Count; i++)
							{
								uint id = 0;
								ushort quantity = 0;
								DataParser.ParseJsonField(jCards[i], ref id, "id");
								DataParser.ParseJsonField(jCards[i], ref quantity, "quantity");
								// Each card entry adds its id and quantity; an empty cards list
								// still yields a product.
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
				else
				{
					JsonParseError("inapp");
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
