/*
 * Carries the outcome of a profile fetch. The two-argument constructor sets both the event type
 * and the profile, while the parameterless one marks UnsuccessfulDataObtaining and leaves
 * PlayerProfile null.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters
{
    public class ProfileDataGetterEventArgs : EventArgs
    {
        public ProfileDataGetterEventTypeEnum EventType;

        public PlayerProfileData PlayerProfile;

        public ProfileDataGetterEventArgs(ProfileDataGetterEventTypeEnum eventType, PlayerProfileData playerProfile)
        {
            EventType = eventType;
            PlayerProfile = playerProfile;
        }

        public ProfileDataGetterEventArgs()
        {
            EventType = ProfileDataGetterEventTypeEnum.UnsuccessfulDataObtaining;
        }
    }
}
