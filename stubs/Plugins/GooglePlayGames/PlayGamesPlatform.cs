// Stand-in for the Google Play Games plugin's PlayGamesPlatform: signs in the one local player, keeps achievements, answers auth codes.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using Plugins;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform mInstance;
        static bool mFailNextSignIn;

        PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();
        List<PlayGamesAchievement> mAchievements = StandInRunner.StoreAchievementIds.Select(x => new PlayGamesAchievement() { id = x }).ToList();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new PlayGamesPlatform();
                return mInstance;
            }
        }

        // Makes this platform the one Social answers for.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // For tests only: the next sign-in fails.
        public static void FailNextSignInForTest()
        {
            mFailNextSignIn = true;
        }

        internal static bool TakeFailNextSignIn()
        {
            bool fail = mFailNextSignIn;
            mFailNextSignIn = false;
            return fail;
        }

        public ILocalUser localUser { get { return mLocalUser; } }

        public bool IsAuthenticated()
        {
            return mLocalUser.authenticated;
        }

        public void SignOut()
        {
            mLocalUser.SignOut();
        }

        public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
        {
            // Always Success with a code built from the local id, where the plugin gets a one-time
            // code from Google's servers.
            StandInRunner.Later(0, () => callback(CommonStatusCodes.Success, "auth-code-" + mLocalUser.id));
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            StandInRunner.Later(0, () => callback(mAchievements.ToArray()));
        }

        // Keeps the highest progress (percent); 100 completes the achievement.
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool signedIn = IsAuthenticated();
            if (signedIn)
            {
                var achievement = mAchievements.Find(x => x.id == achievementID);
                if (achievement == null)
                {
                    achievement = new PlayGamesAchievement() { id = achievementID };
                    mAchievements.Add(achievement);
                }
                achievement.percentCompleted = Math.Max(achievement.percentCompleted, progress);
            }
            StandInRunner.Later(0, () => callback(signedIn));
        }
    }

    public class PlayGamesAchievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get { return percentCompleted >= 100; } }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        /// <summary>
        /// The plugin's enum also has failure codes; none are given here.
        /// </summary>
        Success = 0,
    }
}

