/*
 * Holds two store link strings, each built during type initialization from the application's
 * identifier values.
 */
using UnityEngine;
using static Core.Options;

public static class SharedConst
{
	public static readonly string MARKET_URL = "market://search?q=pname:" + Application.identifier;
	public static readonly string RATEUS_URL = "http://play.google.com/store/apps/details?id=" + App.BundleID;
}
