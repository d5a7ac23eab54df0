/*
 * Drives the game through TestGame's text commands ("wait", "tap", "type", "show") to test the
 * developer panel: a code typed after five taps on the settings screen's version label turns the
 * panel on only when it equals game.Server.DevCode, and the panel's buttons then run commands and
 * toggles. Every test sets DevCode before EnterCode and then taps buttons by position (#n), so
 * reordering the panel's commands changes what a test taps. Results are read from static game
 * state (Gun.Account, Gun.GameData, a toggle property) and from the UI tree that show prints. The
 * reload test changes the process-wide GAME_URL_MAP, which the WWW stub reads at every request,
 * and then puts TestGame.UrlMap back.
 */
using System;
using System.Reflection;
using GunStrider;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests
{
    public class DevPanelTests
    {
        const string Panel = "NGUI/DevPanel";
        /// <summary>
        /// A whole tap command rather than a path; EnterCode sends it five times in a row with no
        /// wait between the taps.
        /// </summary>
        const string Version = "tap NGUI/Layers/Setting(Clone)/Setting/Version_Label";

        // Settings, five taps on the version, the code typed in.
        static void EnterCode(TestGame game, int code)
        {
            game.Do("wait 5");
            game.Do("tap NGUI/Layers/MainUI(Clone)/Button/System/Setting");
            game.Do("wait 1");
            for (int i = 0; i < 5; ++i)
                game.Do(Version);
            game.Do("type " + Panel + "/EnterCode " + code);
            game.Do("wait 1");
        }

        /// <summary>
        /// Assembly.GetType gives null when no type has this full name, and the toggle test would
        /// then fail with a null reference instead of an assertion.
        /// </summary>
        static readonly System.Type DevCommand = typeof(GunDevPanel).Assembly.GetType("GunStrider.GunDevCommand");

        [Fact]
        public void OnlyTheAcceptedCodeTurnsThePanelOn()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                // A wrong code first: the panel must stay inactive, and its tree must not even
                // hold the Button that opens the commands.
                EnterCode(game, 1111);
                Assert.False(GunDevPanel.Inst.IsActive);
                Assert.DoesNotContain("Button", game.Do("show " + Panel));

                game.Restart();
                EnterCode(game, 4321);
                Assert.True(GunDevPanel.Inst.IsActive);
                game.Do("tap " + Panel + "/Button");
                // Matched by label text, so this fails if the command is renamed even when its
                // place in the list stays.
                Assert.Contains("Label \"대박 골드\"", game.Do("show " + Panel + "/Commands"));
            }
        }

        [Fact]
        public void AServerCommandBringsTheAccountBack()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                EnterCode(game, 4321);
                int gold = Gun.Account.Gold;
                game.Do("tap " + Panel + "/Button");
                // the third command, "대박 골드" (AddGold)
                game.Do("tap " + Panel + "/Commands/Panel/Child0(Clone)#3");
                // The wait lets the server's answer come in; the WWW stub never reports a request
                // done in the frame that made it.
                game.Do("wait 1");
                Assert.True(Gun.Account.Gold > gold);
            }
        }

        [Fact]
        public void AToggleSurvivesARestart()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                EnterCode(game, 4321);
                game.Do("tap " + Panel + "/Button");
                // the first toggle, "무적" (Invincible), after the 18 commands
                game.Do("tap " + Panel + "/Commands/Panel/Child0(Clone)#19");
                // A public static property, so GetValue and SetValue take null for the target.
                var invincible = DevCommand.GetProperty("Invincible", BindingFlags.Static | BindingFlags.Public);
                Assert.True((bool)invincible.GetValue(null));

                // a new process starts with the toggles off; the login's developer token loads them
                invincible.SetValue(null, false);
                game.Restart();
                game.Do("wait 5");
                Assert.True((bool)invincible.GetValue(null));
                // Set off again, since the static value would otherwise carry into later tests,
                // which share this process.
                invincible.SetValue(null, false);
            }
        }

        // The panel's n-th button (from 1), as laid out: the commands, then the toggles.
        static void Command(TestGame game, int n)
        {
            game.Do("tap " + Panel + "/Button");
            // "#n" picks the n-th of the children named Child0(Clone), counted from 1.
            game.Do("tap " + Panel + "/Commands/Panel/Child0(Clone)#" + n);
            game.Do("wait 1");
        }

        [Fact]
        public void DataReloadLoadsTheServersWorkbookAndAFailedDownloadKeepsTheData()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                EnterCode(game, 4321);
                // Kept for a reference check: a failed reload must leave this same object in
                // Gun.GameData, and a good one must replace it.
                var loaded = Gun.GameData;
                // the first command, "데이터 리로딩" (ReloadData), from an address that answers an error
                Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://drive.google.com/=http://127.0.0.1:5679/missing/");
                Command(game, 1);
                Assert.Same(loaded, Gun.GameData);
                Assert.Contains("Data reloading ERROR", game.Do("show NGUI/TopMostLayer/Status"));

                Environment.SetEnvironmentVariable("GAME_URL_MAP", TestGame.UrlMap);
                Command(game, 1);
                Assert.Contains("Label \"Data reloaded.\"", game.Do("show NGUI/TopMostLayer/Status"));
                Assert.NotSame(loaded, Gun.GameData);
                // Compared as JSON text, so every serialized field must match, whatever the types'
                // own Equals would say.
                Assert.Equal(JsonConvert.SerializeObject(game.Server.Datasheet.Data), JsonConvert.SerializeObject(Gun.GameData));
                // Reloading the same workbook a second time reports no change.
                Command(game, 1);
                Assert.Contains("Label \"Data not changed\"", game.Do("show NGUI/TopMostLayer/Status"));
            }
        }

        [Fact]
        public void TheDevServerCommandLogsInAgainOnThisMachine()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                EnterCode(game, 4321);
                // the ninth command, "개발서버접속" (ReconnectToDevServer)
                Command(game, 9);
                Assert.Contains("Label \"Connected\"", game.Do("show NGUI/TopMostLayer/Status"));
            }
        }
    }
}
