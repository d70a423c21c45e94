/*
 * Gathers build and runtime constants in nested static classes: version numbers, app identifiers,
 * CI build settings, server endpoints, analytics IDs and platform toolchain settings. Most members
 * are const and so compile into callers, while BundleID, CI.Configuration and Server.Sockets are
 * static fields that code can change at runtime.
 */
using Eppy;
using System.Collections.Generic;

namespace Core
{
	public static class Options
    {
        #region Project Version

        public static class Version
        {
            public const int Major = 1;
            public const int Minor = 5;
            public const int Maintenance = 0;
            public const int Build = 171;

            /// <summary>
            /// Joins only Major and Minor, so the values here give "1.5"; Build is not part of
            /// either version string.
            /// </summary>
            public static string GetVersion()
            {
                return Major + "." + Minor;
            }

            /// <summary>
            /// Adds Maintenance to the short form, giving "1.5.0" with the current values.
            /// </summary>
            public static string GetFullVersion()
            {
                return Major + "." + Minor + "." + Maintenance;
            }
        }

        #endregion

        #region App

        public static class App
        {
            public const string DisplayName = "Boom Day";
            public const string ProjectName = "BoomDay";

            public static string BundleID = "com.ixtetia.boomday";
        }

	    #endregion

		#region CI

		public static class CI
		{
			public const string BuildPath = "/Users/Shared/Jenkins/Build";

			/// <summary>
			/// Defaults to Release and, being a static field rather than a const, can be reassigned
			/// at runtime.
			/// </summary>
			public static BuildConfiguration Configuration = BuildConfiguration.Release;

			public enum BuildConfiguration
			{
				Debug,
				Release,
			}
		}
		#endregion

		#region Server

		public static class Server
        {
            /// <summary>
            /// Plain integers whose unit is set by the code that reads them.
            /// </summary>
            public const int PingTimeout = 5;
            public const int DisconnectTimeout = 10;

            /// <summary>
            /// Each entry pairs a host name with a port; the list is shared and mutable, so entries
            /// can be added or replaced at runtime.
            /// </summary>
            public static List<Tuple<string, int>> Sockets = new List<Tuple<string, int>>()
            {
				new Tuple<string, int>("game-server.example", 31337),
                new Tuple<string, int>("game-server.example", 41337), 
            };
        }

        #endregion

        #region Analytics

        public static class Analytics
        {
            public const string AppsFlyerID = "YOUR_APPSFLYER_ID";
            public const string AppleAppID = "YOUR_APPLE_APP_ID";
        }

        #endregion

        #region Platform

        public static class Platform
        {
            #region Android 

            public static class Android
            {
                public const string SDKRoot = "/Users/Shared/Jenkins/Library/Android/sdk";
                public const string NDKRoot = "/Users/Shared/Jenkins/Library/Android/android-ndk-r13b";
                public const string JDKRoot = "";
            }

            #endregion

            #region iOS

            public static class iOS
            {
                public const string TeamID      = "YOUR_TEAM_ID";
                public const bool IsEnabledBitcode = false;
            }

            #endregion
        }

        #endregion
    }
}
