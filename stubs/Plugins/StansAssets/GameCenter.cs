// Stand-in for Stan's Assets' Game Center (GameCenterManager, GK_Player, GK_AchievementTemplate): signs in the one local player and keeps achievements.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugins;
using SA.Common.Models;
using UnityEngine;

public class GameCenterManager : MonoBehaviour
{
    public static Action<Result> OnAuthFinished = delegate { };
    public static Action<Result> OnAchievementsLoaded = delegate { };

    static bool mFailNextSignIn;
    static GK_Player mPlayer;
    static List<GK_AchievementTemplate> mAchievements = StandInRunner.StoreAchievementIds.Select(x => new GK_AchievementTemplate() { Id = x }).ToList();

    public static bool IsPlayerAuthenticated { get { return mPlayer != null; } }
    public static GK_Player Player { get { return mPlayer; } }
    public static List<GK_AchievementTemplate> Achievements { get { return mAchievements; } }

    // For tests only: the next sign-in fails.
    public static void FailNextSignInForTest()
    {
        mFailNextSignIn = true;
    }

    // The app's process ended: the player is signed out and its listeners go.
    internal static void EndProcess()
    {
        mPlayer = null;
        OnAuthFinished = delegate { };
        OnAchievementsLoaded = delegate { };
    }

    // Signs in the local player, as Game Center does when the app starts it.
    public static void Init()
    {
        bool fail = mFailNextSignIn;
        mFailNextSignIn = false;
        StandInRunner.Later(0, () =>
        {
            if (!fail)
                mPlayer = new GK_Player(StandInRunner.PlayerId, StandInRunner.PlayerName);
            OnAuthFinished(new Result(!fail));
        });
    }

    public static void LoadAchievements()
    {
        StandInRunner.Later(0, () => OnAchievementsLoaded(new Result(IsPlayerAuthenticated)));
    }

    // Keeps the highest progress (percent) reported for the achievement.
    public static void SubmitAchievement(float percent, string achievementId, bool isCompleteNotification)
    {
        var achievement = mAchievements.Find(x => x.Id == achievementId);
        if (achievement == null)
        {
            achievement = new GK_AchievementTemplate() { Id = achievementId };
            mAchievements.Add(achievement);
        }
        achievement.Progress = Math.Max(achievement.Progress, percent);
    }
}

public class GK_Player
{
    string mId;
    string mAlias;

    public GK_Player(string id, string alias)
    {
        mId = id;
        mAlias = alias;
    }

    public string Id { get { return mId; } }
    public string Alias { get { return mAlias; } }
}

public class GK_AchievementTemplate
{
    public string Id;
    public float Progress;
}
