/*
 * Exercises the platform layer (Google Play and Game Center sign-in and binding, Facebook,
 * achievement reporting, the daily lobby job and video ads) through TestGame commands, checking
 * the account, local data and the server's request log. PlayGamesPlatform.FailNextSignInForTest
 * makes the next sign-in fail, which gives an account not yet bound to a platform. Tests that
 * replace Gun.Platform do it right after Restart and before the login wait, so that launch uses
 * the replacement. Sent counts requests by log line, and OfferStage reaches a late stage through
 * developer commands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using GunStrider;
using Xunit;

namespace Game.Tests
{
    public class PlatformTests
    {
        const string Setting = "NGUI/Layers/Setting(Clone)/Setting/";

        // The Android platform, counting what it reports to the achievements service.
        class CountingGooglePlay : GunGooglePlay
        {
            /// <summary>
            /// Achievement ids in the order they were reported, duplicates included, so a repeated
            /// report would show up.
            /// </summary>
            public readonly List<string> Reported = new List<string>();

            public override void ReportAchievement(string achievementId, int percentage)
            {
                // The id is recorded before the base platform handles the report.
                Reported.Add(achievementId);
                base.ReportAchievement(achievementId, percentage);
            }
        }

        // How many requests of that path the server answered since the log was set.
        static int Sent(StringWriter log, string path)
        {
            // A log line counts only when, trimmed, it equals the path exactly, so a longer
            // request name does not match.
            return log.ToString().Split('\n').Count(x => x.Trim() == path);
        }

        // Either ad network may play the ad.
        static void SetAdLength(float seconds)
        {
            // Both ad networks get the same length, so the result does not depend on which one
            // plays.
            UnityEngine.Advertisements.Advertisement.SetAdLengthForTest(seconds);
            AdColony.SetAdLengthForTest(seconds);
        }

        static void OpenSettings(TestGame game)
        {
            game.Do("tap NGUI/Layers/MainUI(Clone)/Button/System/Setting");
            game.Do("wait 1");
        }

        [Fact]
        public void GoogleSignInAtStartSendsThePlatformIdAndAFailedOneIsBypassedNextTime()
        {
            using (var game = new TestGame())
            {
                // The failed sign-in leaves the new account without platform ids and marks the
                // failure in local data.
                PlayGamesPlatform.FailNextSignInForTest();
                game.Restart();
                game.Do("wait 5");
                var unbound = Gun.Account.Id;
                Assert.Empty(Gun.Account.PlatformIds);
                Assert.True(Gun.LocalData.LastPlatformLoginFailed);

                // Bypassed: no sign-in, the same account.
                game.Restart();
                game.Do("wait 5");
                Assert.False(Gun.Platform.IsLogin);
                Assert.Equal(unbound, Gun.Account.Id);

                // FailNextSignInForTest covered one sign-in only, so the new device signs in, gets
                // GPG:1 and a different account.
                game.NewDevice();
                game.Do("wait 5");
                Assert.Equal(new[] { "GPG:1" }, Gun.Account.PlatformIds);
                Assert.NotEqual(unbound, Gun.Account.Id);
            }
        }

        [Fact]
        public void SettingsBindsThePlatformAndABoundIdLogsInAgain()
        {
            using (var game = new TestGame())
            {
                PlayGamesPlatform.FailNextSignInForTest();
                game.Restart();
                game.Do("wait 5");
                var first = Gun.Account.Id;
                // The log is set after the first login, so only requests from the Settings steps
                // are counted.
                var log = new StringWriter();
                game.Server.Log = log;

                OpenSettings(game);
                game.Do("tap " + Setting + "Google/Background");
                game.Do("wait 1");
                // Tapping Google in Settings binds the signed-in id with exactly one Bind request.
                Assert.Equal(1, Sent(log, "Bind"));
                Assert.Equal(new[] { "GPG:1" }, Gun.Account.PlatformIds);
                Assert.Contains("On", game.Do("show " + Setting + "Google"));

                // Signed in, the button signs out.
                game.Do("tap " + Setting + "Google/Background");
                Assert.Contains("Off", game.Do("show " + Setting + "Google"));
                Assert.True(Gun.LocalData.LastPlatformLoginFailed);

                // Another device's account binding the same id (error 1) logs in to the first.
                PlayGamesPlatform.FailNextSignInForTest();
                game.NewDevice();
                game.Do("wait 5");
                Assert.NotEqual(first, Gun.Account.Id);
                OpenSettings(game);
                game.Do("tap " + Setting + "Google/Background");
                game.Do("wait 3");
                // The three-second wait covers the Bind error and the login to the first account
                // that follows, which returns to the lobby.
                Assert.Equal(first, Gun.Account.Id);
                Assert.Contains("MainUI(Clone)", game.Do("show NGUI/Layers"));
            }
        }

        [Fact]
        public void ACompletedAchievementStepWithAStoreIdIsReportedOnce()
        {
            using (var game = new TestGame())
            {
                // A fresh counter per launch, so each check counts only its own launch's reports.
                var platform = new CountingGooglePlay();
                game.Restart();
                Gun.Platform = platform;
                game.Do("wait 5");
                OpenSettings(game);

                // The fan page sets FBLike, whose step has a store id; later updates report nothing more.
                game.Do("tap " + Setting + "FanPage/Background");
                game.Do("wait 1");
                // Signing out and back in must not report the fan page step a second time.
                game.Do("tap " + Setting + "Google/Background");
                game.Do("tap " + Setting + "Google/Background");
                game.Do("wait 1");
                // Exactly one report, of the fan page's store id.
                Assert.Equal(new[] { "achievement_fan_page" }, platform.Reported);

                platform = new CountingGooglePlay();
                game.Restart();
                Gun.Platform = platform;
                game.Do("wait 5");
                // A relaunch with the step already complete reports nothing.
                Assert.Empty(platform.Reported);
            }
        }

        [Fact]
        public void TheDailyJobRegistersPushOnceAndRunsItsDailyPartOnceADay()
        {
            using (var game = new TestGame())
            {
                var log = new StringWriter();
                game.Server.Log = log;
                game.Do("wait 5");
                // The first login registers push with a single RegPush request and stamps today's
                // date as the last lobby job.
                Assert.Equal(1, Sent(log, "RegPush"));
                Assert.Equal(IxriVo.LDateTime.DateNum, Gun.LocalData.LastLobbyJobDate);

                // Facebook connected from Settings: the bind sends the social info.
                OpenSettings(game);
                game.Do("tap " + Setting + "Facebook/Background");
                game.Do("wait 1");
                // Binding Facebook from Settings adds FB:1 to the account.
                Assert.Contains("FB:1", Gun.Account.PlatformIds);

                game.Restart();
                game.Do("wait 5");
                // The restart is on the same day, so the daily part is skipped and no SocialInfo
                // is sent.
                Assert.Equal(0, Sent(log, "SocialInfo"));

                // The next day.
                Gun.LocalData.LastLobbyJobDate -= 1;
                Gun.LocalData.Save();
                game.Restart();
                game.Do("wait 5");
                game.Restart();
                game.Do("wait 5");
                // Of the two launches only the first sends SocialInfo, and push is not registered
                // again, so the total RegPush count stays 1.
                Assert.Equal(1, Sent(log, "SocialInfo"));
                Assert.Equal(1, Sent(log, "RegPush"));

                OpenSettings(game);
                game.Do("tap " + Setting + "Facebook/Background");
                // Tapping Facebook again while connected logs out.
                Assert.False(Gun.LocalData.FacebookLoggedIn);
            }
        }

        // Opens story stage 9 (Normal, whose type has the datasheet's ad offer) of an account that cleared all.
        static string OfferStage(TestGame game)
        {
            game.Do("wait 5");
            // The developer panel's code and its stage all-clear.
            Gun.ServerComm.Send<S_Dev>("Dev", new C_Dev { Command = "AuthDev", IntArg = 7 }, null);
            // The all-clear response replaces the local account, so the stage list shows every
            // stage open.
            Gun.ServerComm.Send<S_Dev>("Dev", new C_Dev { Command = "StageAllClear" }, (pkt, ud) => Gun.Account.UpdateWithEvent(pkt.Account));
            game.Do("tap NGUI/Layers/MainUI(Clone)/Button/StoryMode");
            game.Do("wait 2");
            game.Do("tap NGUI/Layers/StoryMode(Clone)/StageList/Stage_Normal/Stage_Button_09/Background");
            game.Do("wait 1");
            // The text of the ad offer popup, if it opened, for the caller to check.
            return game.Do("show NGUI/Layers/PopUp(Clone)/Ad_Video");
        }

        [Fact]
        public void ThePreStageAdOfferPassesItsIdWhenWatchedAndNoneWhenCancelled()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 7;
                Assert.Contains("Ad_Video_Button", OfferStage(game));
                game.Do("tap NGUI/Layers/PopUp(Clone)/Ad_Video/Ad_Video_Button/Button");
                game.Do("wait 8");
                // Watching the whole ad starts the stage with the offer's id, Atk.
                Assert.Equal("Atk", Gun.Stage.StartInfo.VideoAdsId);

                // Cancelling starts the stage without it.
                game.Restart();
                OfferStage(game);
                game.Do("tap NGUI/Layers/PopUp(Clone)/Ad_Video/Cancel/Button");
                game.Do("wait 3");
                // A cancelled offer starts the stage with no ad id.
                Assert.Null(Gun.Stage.StartInfo.VideoAdsId);
            }
        }

        [Fact]
        public void TheResultsAdAddsItsGoldATooShortAdNoneAndShareSetsItsFlag()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                // Story stage 1 cleared without guides, hearts kept (the developer panel's invincibility).
                for (var f = LocalBitFlags.Guide_EnemyAppear; f <= LocalBitFlags.Guide_EnemyKill; ++f)
                    f.Set();
                // The invincibility switch is a static property reached by reflection, so SetValue
                // takes null as its target.
                var invincible = typeof(Gun).Assembly.GetType("GunStrider.GunDevCommand").GetProperty("Invincible");
                invincible.SetValue(null, true);
                try
                {
                    game.Do("tap NGUI/Layers/MainUI(Clone)/Button/StoryMode");
                    game.Do("wait 2");
                    game.Do("tap NGUI/Layers/StoryMode(Clone)/StageList/Stage_Easy/Stage_Button_01/Background");
                    game.Do("wait 50");
                }
                finally
                {
                    // Resetting it in finally keeps a failed step from leaving the player
                    // invincible in later tests.
                    invincible.SetValue(null, false);
                }
                const string Button = "NGUI/Layers/StageClear(Clone)/StageClear/Reward/Reward/Ad_Video_Button/Button";
                int gold = Gun.Account.Gold;

                // A 3-second ad counts as too short: tapping and waiting out the ad leaves gold
                // unchanged.
                SetAdLength(3);
                game.Do("tap " + Button);
                game.Do("wait 8");
                Assert.Equal(gold, Gun.Account.Gold);
                SetAdLength(6);

                // At 6 seconds the watched ad adds gold, and the results screen's label shows the
                // added amount after a plus sign.
                game.Do("tap " + Button);
                game.Do("wait 10");
                Assert.True(Gun.Account.Gold > gold);
                Assert.Contains("AdsGold_Label \"+ " + (Gun.Account.Gold - gold), game.Do("show NGUI/Layers/StageClear(Clone)"));

                // Share goes through the Facebook stand-in and sends its achievement flag.
                game.Do("tap NGUI/Layers/StageClear(Clone)/Button/Share/Background_button");
                game.Do("wait 1");
                Assert.True(Gun.Account.AchieveMeasure.HaveFlag(AchievementCondition.FBShare));
            }
        }

        [Fact]
        public void GameCenterSignInGivesTheUserInfoTheLoginSends()
        {
            using (var game = new TestGame())
            {
                game.Restart();
                // The App Store platform replaces the default before login, so Game Center signs
                // in and its user is bound.
                Gun.Platform = new GunAppStore();
                game.Do("wait 5");
                Assert.True(Gun.Platform.IsLogin);
                var user = Gun.Platform.UserInfo;
                // The user's id merges the App Store type with "1", and that id is the account's
                // only platform id.
                Assert.Equal(PlatformId.Merge(PlatformType.AppStore, "1"), user.Id);
                Assert.Equal(new[] { user.Id }, Gun.Account.PlatformIds);
                Assert.Equal(user.Name, Gun.Account.UserInfo.Name);

                // Its achievements and its store: the fan page's step reported, a purchase unpaid.
                OpenSettings(game);
                game.Do("tap " + Setting + "FanPage/Background");
                game.Do("wait 1");
                // The fan page step reaches 100 percent progress in Game Center's achievement
                // list.
                Assert.Equal(100f, GameCenterManager.Achievements.Find(x => x.Id == "achievement_fan_page").Progress);
                // bought starts non-null, so the null check shows the callback was called with no
                // purchase result.
                var bought = new IAPPurchaseResult();
                Gun.Platform.InAppPurchase.Purchase("gold_1", "key", x => bought = x);
                game.Do("wait 1");
                Assert.Null(bought);
            }
        }
    }
}
