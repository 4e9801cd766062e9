// Stands in for UnityEngine.Social (the Social API over Game Center). Sign-in is not rebuilt: no
// platform is here, so the local user's sign-in answers "not available" (false) and stays signed out,
// and reports answer false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly LocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser
        {
            get { return s_localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(false);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: no achievements UI on this platform.");
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public string id
            {
                get { return null; }
            }

            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social: sign-in is not available on this platform.");
                callback(false);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }
}
