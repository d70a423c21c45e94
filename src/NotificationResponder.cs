/*
 * Receives local notification payloads as key=value pairs joined by '&', parses them into a
 * dictionary, and passes it to PushNotificationsManager once the app is initialized and in the
 * menu. On Awake it also asks the bridge for a stored notification and dispatches it the same way
 * when the string is non-empty.
 */
using Assets.Scripts;
using Assets.Scripts.System.PushNotifications;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal static class NotificationResponderBridge
{
    public static string GetStoredNotification()
    {
        return string.Empty;
    }
}

/// <summary>
/// Локальные нотификации.
/// </summary>
public class NotificationResponder : MonoBehaviour
{
    void Awake()
    {
        gameObject.name = "NotificationResponder";
        var pushDataString = NotificationResponderBridge.GetStoredNotification();
        if (!string.IsNullOrEmpty(pushDataString))
            OnLocalNotification(pushDataString);
    }

    public void OnLocalNotification(string userInfoString)
    {
        Debug.Log("ParseUserInfo: " + userInfoString);
        var userInfo = ParseUserInfoString(userInfoString);
        if (userInfo != null)
        {
            // run coroutine to wait until app is initialized, 
            // as notification can arrive on iOS before Unity is even initialized
            // (when app is starting from clicking on notification)
            StartCoroutine(GoToScreenOnStart(userInfo));
        }
        else
            Debug.LogError(string.Format("Error parsing user info dictionary string: \"{0}\"", userInfoString));
    } 

    /// <summary>
    /// Polls once per frame until GameCore reports the app initialized and in the menu. The
    /// coroutine runs on this component, so destroying the object ends the wait.
    /// </summary>
    static IEnumerator GoToScreenOnStart(Dictionary<string, string> dict)
    {
        while (!GameCore.IsAppInitializedAndInMenu())
            yield return null;

        PushNotificationsManager.ReactToPushLaunchArguments(dict);
    }

    /// <summary>
    /// Example: "screen=shop&amp;id=7" yields {screen: shop, id: 7}. A piece with no '=' or with
    /// more than one is logged and skipped, and a repeated key makes Dictionary.Add throw. Returns
    /// null only for null or empty input, which OnLocalNotification reports as a parse error.
    /// </summary>
    Dictionary<string, string> ParseUserInfoString(string userInfoString)
    {
        if (!string.IsNullOrEmpty(userInfoString))
        {
            string[] pairs = userInfoString.Split('&');
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (string pairString in pairs)
            {
                string[] keyValue = pairString.Split('=');
                if (keyValue.Length == 2)
                {
                    Debug.Log(string.Format("ParseUserInfoString: {0} = {1}", keyValue[0], keyValue[1]));
                    dict.Add(keyValue[0], keyValue[1]);
                }
                else
                {
                    Debug.LogError(string.Format("Error parsing string, incorrect key value count {0}, with string \"{1}\"", keyValue.Length, pairString));
                }
            }
            return dict;
        }
        return null;
    }
}
