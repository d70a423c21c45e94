/*
 * Wraps one profile source behind a single event. The parameterless constructor uses the local
 * player's data; the constructor with an id, name and rank fetches another player. GetPlayerData
 * attaches to the inner Changed before starting the fetch, because the local source reports inside
 * the call itself. Results are raised again with this object as sender. Dispose passes on to the
 * inner source, which detaches the network listener.
 */
using System;
using Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile
{
    public class PlayerProfileDataGetter : IDisposable
    {
        public event EventHandler<ProfileDataGetterEventArgs> Changed;

        private BaseProfileDataGetter profileDataGetter;

        public PlayerProfileDataGetter()
        {
            this.profileDataGetter = new MyProfileDataGetter();
        }

        public PlayerProfileDataGetter(ulong playerId, string userName, ushort rank)
        {
            this.profileDataGetter = new OtherProfileDataGetter(playerId, userName, rank);
        }

        public void GetPlayerData()
        {
            this.profileDataGetter.Changed += this.OnProfileDataGetterChanged;
            this.profileDataGetter.GetPlayerProfileData();
        }

        private void OnProfileDataGetterChanged(object sender, ProfileDataGetterEventArgs e)
        {
            OnChanged(e);
        }

        private void OnChanged(ProfileDataGetterEventArgs e)
        {
            var handler = this.Changed;
            if (handler != null) handler(this, e);
        }

        public void Dispose()
        {
            this.profileDataGetter.Dispose();
        }
    }
}
