/*
 * Holds the data for one local notification: alert texts, launch image, badge number, fire time,
 * sound, time zone and extra user info.
 */
using System.Collections;
using System;
using UnityEngine;

namespace Assets.Scripts.System.PushNotifications.Data
{
    public class NotificationData
    {
        public bool HasAction;
        public string AlertAction;
        public string AlertBody;
        public string AlertLaunchImage;
        public int IconBadgeNumber;
        public DateTime FireDate;
        public string SoundName;
        public string TimeZone;
        public IDictionary UserInfo;
    }
}
