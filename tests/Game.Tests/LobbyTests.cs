/*
 * Drives the lobby through a TestGame by text commands (tap, type, key, wait and show) and checks
 * what the screens print, what the server logged, and the account and local state. Each scenario
 * starts from Lobby(), which gives the server a fresh log and waits out login. Tap follows every
 * tap with a one-second wait so the screen has settled before the next show. The server log is
 * plain text, so requests are asserted by their names appearing in it. Restart, NewDevice and the
 * GAME_PLAYER_ID variable give a second launch or a second player against the same server.
 */
using System.IO;
using System.Linq;
using GameServerStandIn;
using GunStrider;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// NGUI object paths of the lobby's three layers; tests append child names to reach a
        /// button or label.
        /// </summary>
        const string Main = "NGUI/Layers/MainUI(Clone)";
        const string Setting = "NGUI/Layers/Setting(Clone)";
        const string PopUp = "NGUI/Layers/PopUp(Clone)";

        static TestGame Lobby()
        {
            var game = new TestGame();
            // A new StringWriter per game, so log asserts see only this game's requests.
            game.Server.Log = new StringWriter();
            // Five seconds covers startup and the login round trip before the first tap.
            game.Do("wait 5");
            return game;
        }

        static void Tap(TestGame game, string path)
        {
            game.Do("tap " + path);
            game.Do("wait 1");
        }

        [Fact]
        public void AButtonThatActsOnPressActsOncePerTap()
        {
            // No TestGame here: after Host.Reset the button is a bare GameObject with a
            // BoxCollider, so only the click wiring is exercised.
            Host.Reset();
            var button = new GameObject("Pause_Icon");
            button.AddComponent<BoxCollider>();
            int taps = 0;
            // With the last argument true, a single Host.Click must run the action exactly once,
            // leaving taps at 1.
            GunClickable.SetAction(button, string.Empty, () => ++taps, true);
            Host.Click(button);
            Assert.Equal(1, taps);
        }

        [Fact]
        public void SettingsTogglesPersistAcrossARestart()
        {
            using (var game = Lobby())
            {
                Tap(game, Main + "/Button/System/Setting");
                // Each of the three rows is toggled by tapping its label.
                foreach (var row in new[] { "Sound_Effect", "BGM", "Push" })
                    Tap(game, Setting + "/Setting/" + row + "/Label");
                // Once the settings modal is closed the log must hold a SyncFlags request.
                Tap(game, Setting + "/Modal");
                Assert.Contains("SyncFlags", game.Server.Log.ToString());

                // The same account logs in again after the restart: no row shows its check icon,
                // push stays off, and the local flags equal the account's.
                game.Restart();
                game.Do("wait 5");
                Tap(game, Main + "/Button/System/Setting");
                Assert.DoesNotContain("Icon_Check", game.Do("show " + Setting + "/Setting"));
                Assert.True(LocalBitFlags.NoPush.IsOn());
                Assert.Equal(Gun.LocalData.BitFlags, Gun.Account.BitFlags);
            }
        }

        [Fact]
        public void ChoosingALanguageRelabelsTheOpenScreens()
        {
            using (var game = Lobby())
            {
                Tap(game, Main + "/Button/System/Setting");
                Tap(game, Setting + "/Setting/Language/Background");
                // The language picker lists KOR among its entries.
                Assert.Contains("Label \"KOR\"", game.Do("show " + Setting + "/Select_Language"));
                // Picking this grid entry must relabel the lobby that is already open, whose name
                // plate then shows the Korean label, and store KOR as the local language.
                Tap(game, Setting + "/Select_Language/ScrollView/Grid/Child0(Clone)#2/Background");
                Assert.Contains("Character_ID \"건맨\"", game.Do("show " + Main + "/Character_Model/Background_ID"));
                Assert.Equal("KOR", Gun.LocalData.Language);
            }
        }

        [Fact]
        public void RenameSendsAFreeNameAndRefusesATakenOrEmptyOne()
        {
            using (var game = Lobby())
            {
                Rename(game, "Ace");
                Assert.Contains("Label \"Ace\"", game.Do("show " + Main + "/Character_Model/Background_ID"));

                // another player
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                // With GAME_PLAYER_ID set, NewDevice logs in as a second player with its own
                // account; the variable is cleared once login is done.
                System.Environment.SetEnvironmentVariable("GAME_PLAYER_ID", "2");
                game.NewDevice();
                game.Do("wait 5");
                System.Environment.SetEnvironmentVariable("GAME_PLAYER_ID", null);
                Rename(game, "");
                // Only the log after the last Login, the second player's, is searched: an empty
                // name must send no Rename request.
                Assert.DoesNotContain("Rename", game.Server.Log.ToString().Split("Login").Last());
                game.Do("tap " + Setting + "/Modal");
                // "ace" differs from the first player's "Ace" only in case, yet it is refused as
                // taken.
                Rename(game, "ace");
                Assert.Contains("That name is already taken.", game.Do("show " + PopUp + "/Message"));
                Tap(game, PopUp + "/Texture");
                // The rename box is still open after the refusal popup, so typing into it again
                // renames the second player, whose name becomes Bee.
                game.Do("type " + Setting + "/Change_Name/Text_Box/Text_Label B<e>e");
                game.Do("wait 1");
                Assert.Equal("Bee", Gun.Account.UserInfo.Name);

                Tap(game, Main + "/Button/System/Setting");
                // After a rename the Settings rename button is disabled.
                Assert.False(GameObject.Find(Setting + "/Setting/Change_Name/Background").GetComponent<UIButton>().isEnabled);
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            }
        }

        // A rename from the lobby's name plate: the name typed, then Return.
        static void Rename(TestGame game, string name)
        {
            // The name plate opens the rename box, then the given text is typed into its label.
            Tap(game, Main + "/Character_Model/Background_ID");
            game.Do("type " + Setting + "/Change_Name/Text_Box/Text_Label " + name);
            game.Do("wait 1");
        }

        [Fact]
        public void TheFirstVisitToTheCreditsSetsTheFlagAndTheRewardAddsGold()
        {
            using (var game = Lobby())
            {
                Tap(game, Main + "/Button/System/Setting");
                Tap(game, Setting + "/Setting/Credit/Background");
                Tap(game, "NGUI/Layers/Credit(Clone)/Navigation/Back");
                // A second credits visit, which must add no further AchieveFlag request.
                Tap(game, Setting + "/Setting/Credit/Background");
                Tap(game, "NGUI/Layers/Credit(Clone)/Navigation/Back");
                // Assert.Single with a value requires exactly one log line equal to AchieveFlag,
                // so only the first visit sent it.
                Assert.Single(game.Server.Log.ToString().Split("\n"), "AchieveFlag");
                Assert.True(Gun.Account.AchieveMeasure.HaveFlag(AchievementCondition.SeeCredit));
                Tap(game, Setting + "/Modal");

                Tap(game, Main + "/Button/System/Achieve");
                // The second achievement unit is the one whose reward is collected here.
                Tap(game, "NGUI/Layers/Achievement(Clone)/AchievementList/AchiementPage/Achievement_Unit2/Button/Background");
                Assert.Contains("Reward_Label \"50 gold\"", game.Do("show " + PopUp));
                // 550 is the 500 gold a new account shows, as the login retry test also checks,
                // plus the 50-gold reward.
                Assert.Equal(550, Gun.Account.Gold);
            }
        }

        [Fact]
        public void TheBackKeyClosesAScreenAndOnTheLobbyAsksToQuit()
        {
            using (var game = Lobby())
            {
                Tap(game, Main + "/Button/System/Setting");
                // Escape on an open screen closes it, so the Setting layer disappears.
                game.Do("key escape");
                game.Do("wait 1");
                Assert.DoesNotContain("Setting(Clone)", game.Do("show NGUI/Layers"));

                // A second escape, now on the lobby itself, opens the quit question instead.
                game.Do("key escape");
                game.Do("wait 1");
                Assert.Contains("Label \"Quit the game?\"", game.Do("show " + PopUp + "/YesNo"));
                Tap(game, PopUp + "/YesNo/Button/OK/Button");
                Assert.True(Host.QuitRequested);
            }
        }

        [Fact]
        public void ALoginServerErrorAsksToRetryAndRetryLogsInOnceTheServerIsBack()
        {
            using (var game = Lobby())
            {
                // With the server stopped, the relaunch's login cannot get through and an error
                // message is shown.
                game.Server.Stop();
                game.Restart();
                game.Do("wait 5");
                Assert.Contains("Cannot reach the server", game.Do("show " + PopUp + "/Message"));
                Tap(game, PopUp + "/Texture");
                Assert.Contains("Label \"Try again?\"", game.Do("show " + PopUp + "/YesNo"));

                // The server is started again before OK, so the retry logs in and the lobby shows
                // its 500 gold.
                game.Server.Start();
                Tap(game, PopUp + "/YesNo/Button/OK/Button");
                game.Do("wait 5");
                Assert.Contains("Label \"500\"", game.Do("show " + Main + "/Gold"));
            }
        }
    }
}
