// Stand-in for the AppsFlyer attribution SDK: it accepts the calls and sends nothing.
using System.Collections.Generic;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        public static void init(string devKey) { }
        public static void setAppID(string appId) { }
        public static void loadConversionData(string callbackObjectName) { }
        public static void trackEvent(string eventName, string eventValue) { }
        public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
    }
}
