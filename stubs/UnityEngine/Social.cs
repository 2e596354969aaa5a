// Stand-in for UnityEngine.Social sign-in: no platform signs in, so Authenticate calls back false.
using System;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly SocialPlatforms.ILocalUser s_LocalUser = new NotSignedInUser();

        public static SocialPlatforms.ILocalUser localUser
        {
            get { return s_LocalUser; }
        }

        private sealed class NotSignedInUser : SocialPlatforms.ILocalUser
        {
            /// <summary>
            /// This stub always reports failure, whereas Unity's default local platform reports
            /// success.
            /// </summary>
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
        void Authenticate(Action<bool> callback);
    }
}
