/*
 * Base for actions the server prepares for the client. Init passes the JSON to the subclass
 * ParseProduct, then separately reads an optional withdrawn block of oil, coins and premium into
 * Withdraw. Init reports success only when the subclass produced a product, but the withdrawal is
 * parsed either way. Subclasses fix Type through the protected constructor and call the two
 * logging helpers when a field is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Purchases.PurchasedProducts;
using UnityEngine;


namespace Assets.Scripts.System.PreparedActions
{
	public abstract class PreparedAction
	{
		public readonly PreparedActionTypeEnum Type;

		public PurchasedProduct Product { get; private set; }
		public List<uint> LoyaltyItemIds;

		public List<int> Withdraw;

		protected PreparedAction(PreparedActionTypeEnum type)
		{
			Type = type;
		}

		public bool Init(JSONObject json)
		{
			Product = ParseProduct(json);

			if (json.HasField("withdrawn"))
			{
				int oil = 0, coins = 0, premium = 0;

				var jWithdraw = json["withdrawn"];
				DataParser.ParseJsonField(jWithdraw, ref oil, "oil");
				DataParser.ParseJsonField(jWithdraw, ref coins, "coins");
				DataParser.ParseJsonField(jWithdraw, ref premium, "premium");
				// Four slots, indexed by ResourceTypeEnum values; the three filled here start at 0
				// before parsing.
				Withdraw = Enumerable.Repeat(0, 4).ToList();
				Withdraw[(int)ResourceTypeEnum.Coins] = coins;
				Withdraw[(int)ResourceTypeEnum.Oil] = oil;
				Withdraw[(int)ResourceTypeEnum.Premium] = premium;
			}

			return Product != null;
		}

		/// <summary>
		/// Requires Init to have seen a withdrawn field; otherwise Withdraw is null and indexing it
		/// throws.
		/// </summary>
		public void ResetWithdraw()
		{
			Withdraw[(int)ResourceTypeEnum.Coins] = 0;
			Withdraw[(int)ResourceTypeEnum.Oil] = 0;
			Withdraw[(int)ResourceTypeEnum.Premium] = 0;
		}

		protected abstract PurchasedProduct ParseProduct(JSONObject json);


		protected void JsonParseError(string fieldName)
		{
			Debug.LogError($"{nameof(PreparedAction)}. Can not parse product Json. Json does not have a field with name: {fieldName}");
		}

		protected void JsonInNullError()
		{
			Debug.LogError($"{nameof(PreparedAction)}. Can not parse product Json. Json is null");
		}
	}
}
