/*
 * Classifies card parameter ids: IsTimeUnit returns true only for the charge time min and max,
 * deploy, freeze, stun and lifetime ids, and false for every other id.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.CardInfo
{
	public static class ParametersExtension
	{
		public static bool IsTimeUnit(this CardInfoDataStorage.ParameterIDs id)
		{
			return id == CardInfoDataStorage.ParameterIDs.ChargeTimeMin ||
				id == CardInfoDataStorage.ParameterIDs.ChargeTimeMax ||
				id == CardInfoDataStorage.ParameterIDs.DeployTime ||
				id == CardInfoDataStorage.ParameterIDs.FreezeTime ||
				id == CardInfoDataStorage.ParameterIDs.StunTime ||
				id == CardInfoDataStorage.ParameterIDs.Lifetime;
		}
	}
}
