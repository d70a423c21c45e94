// Stand-in for the Google Analytics v4 plugin: a component that accepts the calls and sends nothing.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public string bundleVersion;
    public bool UncaughtExceptionReporting;

    public void StartSession() { }
    public void StopSession() { }
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) { }
    public void LogScreen(string title) { }
}
