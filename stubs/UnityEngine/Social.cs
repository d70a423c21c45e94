// Stand-in for the Unity engine: the social platform's local user, who is never signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get; } = new SignedOutUser();

        private class SignedOutUser : ILocalUser
        {
            public string id => string.Empty;
            public string userName => string.Empty;
            public bool authenticated => false;
            public bool underage => false;

            /// <summary>No sign-in service is reachable, so every attempt answers false at once.</summary>
            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        bool underage { get; }
        void Authenticate(Action<bool> callback);
    }
}
