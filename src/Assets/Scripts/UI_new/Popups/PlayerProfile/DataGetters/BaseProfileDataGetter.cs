/*
 * Base class for profile sources: a subclass starts a fetch in GetPlayerProfileData and reports
 * the result, at once or later, through Changed by calling OnChanged.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters
{
    public abstract class BaseProfileDataGetter : IDisposable
    {
        public abstract void GetPlayerProfileData();

        public event EventHandler<ProfileDataGetterEventArgs> Changed;

        protected void OnChanged(ProfileDataGetterEventArgs e)
        {
            var handler = this.Changed;
            if (handler != null) handler(this, e);
        }

        public abstract void Dispose();
    }
}
