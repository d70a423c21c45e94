/*
 * Static entry points for combat logging; calls to Log are removed at compile time unless the
 * CONFIGURATION_DEBUG symbol is defined.
 */
using System.Diagnostics;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Log
{
	public sealed class CombatLog : Singleton<CombatLog> 
	{
		public static void Start() {}

		public static void Stop() {}

		[Conditional("CONFIGURATION_DEBUG")]
		public static void Log(params string[] values)
		{
		}

		public static void Flush()
		{
		}
	}
}
