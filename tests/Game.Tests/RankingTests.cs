/*
 * Drives ranking (challenge) mode end to end: unlocking it with the developer code and a story
 * all-clear, playing a run by touching enemies, and reading the leaderboard screen, the results
 * and the lobby's rank labels. Unlock has to come before anything else in a test, since only the
 * login after a cleared story opens the mode. Dev chains each developer command behind the AuthDev
 * code the server was given. Rows and Score parse the text that show prints for the leaderboard
 * grid, and the server log counts leaderboard requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GunStrider;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RankingTests
    {
        const string Lobby = "NGUI/Layers/MainUI(Clone)";
        const string Screen = "NGUI/Layers/RankingMode(Clone)";
        const int DevCode = 7;

        // Logs in, clears the story through the developer code and starts again, so the login unlocks
        // ranking mode; the story's in-stage guides count as seen, as for a player who played it.
        static void Unlock(TestGame game)
        {
            // the boards are the process's static state: a new start loads them afresh
            GunRankingModeUI.ResetUpdateTime();
            // The server accepts developer commands only after AuthDev with this code, which Dev
            // sends.
            game.Server.DevCode = DevCode;
            game.Do("wait 5");
            Dev("StageAllClear");
            game.Do("wait 1");
            // The relaunch is what makes the login see the cleared story and unlock ranking mode.
            game.Restart();
            game.Do("wait 5");
            for (var f = LocalBitFlags.Guide_EnemyAppear; f <= LocalBitFlags.Guide_EnemyKill; ++f)
                f.Set();
        }

        // A developer command after the developer code, as the developer panel sends them.
        static void Dev(string command)
        {
            // The command is sent only from AuthDev's callback, so it always follows the
            // authorization; its response replaces the local account.
            Gun.ServerComm.Send<S_Dev>("Dev", new C_Dev { Command = "AuthDev", IntArg = DevCode }, (pkt, ud) =>
                Gun.ServerComm.Send<S_Dev>("Dev", new C_Dev { Command = command }, (rsp, ud2) => Gun.Account.UpdateWithEvent(rsp.Account)));
        }

        // A ranking run from the lobby: kills enemies (touching them where `show` puts their collider) until
        // one is down, then lets them kill the player; returns the results screen.
        static string PlayRun(TestGame game)
        {
            game.Do("tap " + Lobby + "/Button/Challenge");
            game.Do("wait 1");
            game.Do("tap " + Screen + "/Button_Start/Label");
            game.Do("wait 6");
            // At most 50 passes of 0.2 seconds, about ten seconds, looking for a kill; the loop
            // stops at the first one.
            for (int i = 0; i < 50 && Gun.Stage.Stat.EnemyKill == 0; ++i)
            {
                // show prints each enemy's collider as a screen point after '@'; the two captured
                // numbers, possibly negative, become the touch coordinates.
                var m = Regex.Match(game.Do("show NpcContainer"), @"Enemy_\w+[^@]*@ (-?\d+) (-?\d+)");
                if (m.Success)
                    game.Do("touch " + m.Groups[1].Value + " " + m.Groups[2].Value);
                game.Do("wait 0.2");
            }
            // Twenty idle seconds let the enemies end the run, so the results screen is up.
            game.Do("wait 20");
            return game.Do("show NGUI/Layers/StageClear(Clone)/RankingClear");
        }

        static void Home(TestGame game)
        {
            game.Do("tap NGUI/Layers/StageClear(Clone)/Button/Home/Background_button");
            game.Do("wait 2");
        }

        // The rows of the shown list: name and score, top to bottom.
        static string[] Rows(TestGame game)
        {
            // Each row pairs the entry's ID_Label text with its Score_Label text, joined by a
            // space.
            return Regex.Matches(game.Do("show " + Screen + "/Ranking/ScrollView/Grid"), "ID_Label \"(.*)\"\\s+Score_Label \"(.*)\"")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
        }

        static int Score(string row)
        {
            // The score is the last space-separated token with commas removed, e.g. "Rival 1,250"
            // gives 1250.
            return int.Parse(row.Substring(row.LastIndexOf(' ') + 1).Replace(",", ""));
        }

        [Fact]
        public void RankingIsLockedBeforeStageEightThenItsScreenOpensWithTheGuide()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                game.Do("tap " + Lobby + "/Button/Challenge");
                game.Do("wait 1");
                // Before stage 8 is cleared the Challenge button shows a message and ranking mode
                // does not open.
                Assert.Contains("Clear story stage 8", game.Do("show NGUI/Layers/PopUp(Clone)/Message"));
                Assert.DoesNotContain("RankingMode", game.Do("show NGUI/Layers"));

                Unlock(game);
                game.Do("tap " + Lobby + "/Button/Challenge");
                game.Do("wait 1");
                Assert.Contains("Challenge mode: score", game.Do("show NGUI/TopMostLayer/Guide"));
                var screen = game.Do("show " + Screen);
                Assert.Contains("Button_Start", screen);
                Assert.DoesNotContain("Shop_Button", screen);

                // an unowned shape swaps Start for Shop
                game.Do("tap " + Screen + "/Character_Model/Button_Arrow_R");
                screen = game.Do("show " + Screen);
                Assert.Contains("Shop_Button", screen);
                Assert.DoesNotContain("Button_Start", screen);

                // an unowned background can't be chosen; once owned (developer: all backgrounds) it can
                const string Items = Screen + "/Select Background/ScrollView/Grid";
                Func<int, GameObject> item = n => GameObject.Find(Items).transform.GetChild(n).gameObject;
                Func<int, bool> selected = n => item(n).transform.Find("Select").gameObject.activeSelf;
                // Item 2 is a background not yet owned: clicking it leaves item 1 selected.
                Host.Click(item(2));
                Assert.True(selected(1));
                Assert.False(selected(2));
                // Once every background is owned, the screen is reopened so the change shows, and
                // item 2 can then be selected.
                Dev("GetAllBg");
                game.Do("tap " + Screen + "/Navigation/Back");
                game.Do("wait 1");
                game.Do("tap " + Lobby + "/Button/Challenge");
                game.Do("wait 1");
                Host.Click(item(2));
                Assert.False(selected(1));
                Assert.True(selected(2));
            }
        }

        [Fact]
        public void TheGlobalTabListsTwoAccountsInScoreOrder()
        {
            using (var game = new TestGame())
            {
                try
                {
                    Unlock(game);
                    PlayRun(game);
                    Home(game);
                    // a second phone, with its own local player
                    Environment.SetEnvironmentVariable("GAME_PLAYER_ID", "2");
                    Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", "Rival");
                    GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                    game.NewDevice();
                    Unlock(game);
                    PlayRun(game);
                    Home(game);
                }
                finally
                {
                    // Clearing the variables and signing out in finally keeps the second player
                    // from leaking into later tests even if a step fails.
                    Environment.SetEnvironmentVariable("GAME_PLAYER_ID", null);
                    Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", null);
                    GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                }

                game.Do("tap " + Lobby + "/Button/Challenge");
                game.Do("wait 1");
                game.Do("tap " + Screen + "/Ranking/Tab/Friend/Label");
                game.Do("wait 1");
                // The friend tab holds one row, while the global tab holds both accounts.
                Assert.Single(Rows(game));
                game.Do("tap " + Screen + "/Ranking/Tab/Global/Label");
                game.Do("wait 1");
                var rows = Rows(game);
                Assert.Equal(2, rows.Length);
                // Names are sorted before comparing, since which player leads depends on the runs'
                // scores.
                Assert.Equal(new[] { "Player", "Rival" }, rows.Select(r => r.Split(' ')[0]).OrderBy(x => x));
                // The list is ordered by score, highest first, and the top row's rank reads 1st.
                Assert.True(Score(rows[0]) >= Score(rows[1]));
                Assert.Contains("1st", game.Do("show " + Screen + "/Ranking/ScrollView/Grid/Child0(Clone)/Rank"));
            }
        }

        [Fact]
        public void SwitchingDifficultyAsksForThatDifficultysBoardOnce()
        {
            using (var game = new TestGame())
            {
                Unlock(game);
                var log = new StringWriter();
                game.Server.Log = log;
                // Counts log lines starting with LeaderBoard; Multiline makes ^ match at each line
                // start.
                Func<int> boards = () => Regex.Matches(log.ToString(), "^LeaderBoard", RegexOptions.Multiline).Count;
                game.Do("tap " + Lobby + "/Button/Challenge");
                game.Do("wait 1");
                // Opening the screen asks for one board, the Normal board with the Diehard
                // background.
                Assert.Equal(1, boards());
                Assert.Contains("Background_Diehard", game.Do("show " + Screen + "/Ranking"));

                game.Do("tap " + Screen + "/Select_Difficulty/Button_Arrow_R");
                game.Do("wait 1");
                // One step right asks for the next difficulty's board, whose background is
                // Nightmare.
                Assert.Equal(2, boards());
                var ranking = game.Do("show " + Screen + "/Ranking");
                Assert.Contains("Background_Nightmare", ranking);
                Assert.DoesNotContain("Background_Diehard", ranking);

                // past Hard nothing changes; back on Normal its cached board serves
                game.Do("tap " + Screen + "/Select_Difficulty/Button_Arrow_R");
                game.Do("tap " + Screen + "/Select_Difficulty/Button_Arrow_L");
                game.Do("wait 1");
                // The count stays 2 and the Normal background returns, so no board was asked for
                // twice.
                Assert.Equal(2, boards());
                Assert.Contains("Background_Diehard", game.Do("show " + Screen + "/Ranking"));
            }
        }

        [Fact]
        public void ARunsNewRecordRanksThePlayerOnTheResultsAndInTheLobby()
        {
            using (var game = new TestGame())
            {
                Unlock(game);
                // Before any run the lobby's global rank shows a dash.
                Assert.Contains("Label \"-\"", game.Do("show " + Lobby + "/Button/Challenge/Ranking/Global"));

                var results = PlayRun(game);
                // The run was the Normal ranking stage.
                Assert.Equal(StageId.Ranking(StageDifficulty.Normal), Gun.Stage.StartInfo.StageId);
                Assert.Matches("Current_Rank\\s+Rank_Label \"1\"", results);
                Home(game);
                // After Home the lobby shows rank 1 on both the global and the friend board.
                Assert.Contains("Label \"1\"", game.Do("show " + Lobby + "/Button/Challenge/Ranking/Global"));
                Assert.Contains("Label \"1\"", game.Do("show " + Lobby + "/Button/Challenge/Ranking/Friend"));
            }
        }
    }
}
