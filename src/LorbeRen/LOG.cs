/*
 * Console logging that prefixes each message with the logging object's name. The Conditional
 * attributes remove calls unless CONFIGURATION_DEBUG, or LOG_VERBOSE for verbose output, is
 * defined where the call is compiled, and then the arguments are not evaluated either. RaiseError
 * carries no such attribute and always runs.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LorbeRen
{
	/// <summary>
	/// Все файлы проекта обязаны использовать только этот класс для вывода информации в консоль
	/// </summary>
	public static class LOG
	{
		private const string _unknownObjName = "<unknown>";

		/// <summary>
		/// A null object or a null name both give "&lt;unknown&gt;: "; the pool's stacks, for
		/// example, log as "PoolArray: ".
		/// </summary>
		private static string GetObjName( ILoggable obj ) { return ( obj == null ? _unknownObjName : ( obj.logObjectName ?? _unknownObjName ) ) + ": "; }
		/// <summary>
		/// Empty names are treated like null.
		/// </summary>
		private static string GetObjName( string name ) { return ( string.IsNullOrEmpty( name ) ? _unknownObjName : name ) + ": "; }

		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void Log( ILoggable obj, string message )
		{
			Debug.Log( GetObjName( obj ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void Log( string logObjectName, string message )
		{
			Debug.Log( GetObjName( logObjectName ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void LogWarning( ILoggable obj, string message )
		{
			Debug.LogWarning( GetObjName( obj ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void LogWarning( string logObjectName, string message )
		{
			Debug.LogWarning( GetObjName( logObjectName ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void LogError( ILoggable obj, string message )
		{
			Debug.LogError( GetObjName( obj ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "CONFIGURATION_DEBUG" )]
		internal static void LogError( string logObjectName, string message )
		{
			Debug.LogError( GetObjName( logObjectName ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		[Conditional( "LOG_VERBOSE" )]
		internal static void LogVerbose( ILoggable obj, string message )
		{
			// Verbose output needs both the compile symbol and the object's own logEnableVerbose
			// flag.
			if( obj == null || !obj.logEnableVerbose ) return;

			// Game time in milliseconds and the fixed step number place each line within the
			// simulation.
			Debug.Log( AATime.intGameTime + " @ " + AATime.fixedUpdateNumber + ": " + GetObjName( obj ) + message );
		}
		//----------------------------------------------------------------------------------------------------------------
		internal static bool RaiseError( IInitializable obj, string message )
		{
			// Writes nothing to the console; it only flags the object. Always returns false, so a
			// bool method can return its result directly.
			if( obj != null ) obj.isError = true;

			return false;
		}
	}
}
