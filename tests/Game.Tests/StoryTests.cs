/*
 * Plays the first story stage through the start program's commands and checks the stage state in
 * Gun.Stage, the account's records and the guide flags. TapStage logs in and picks a stage, and
 * TouchEnemy reads an enemy's screen position from show output and touches it. NoGuides marks
 * every enemy guide as seen, so no guide freezes a long run. Restart keeps the local data and the
 * guide flags with it, while each new TestGame starts without them.
 */
using System.Text.RegularExpressions;
using System.Threading;
using GunStrider;
using Xunit;

namespace Game.Tests
{
    public class StoryTests
    {
        const string Hud = "NGUI/Layers/Hud(Clone)";

        // Logs in, opens story mode and taps a stage button.
        static void TapStage(TestGame game, int stage)
        {
            game.Do("wait 5");
            game.Do("tap NGUI/Layers/MainUI(Clone)/Button/StoryMode");
            game.Do("wait 2");
            // The stage number is appended after a literal 0, so only 1 to 9 name a button; 2
            // gives Stage_Button_02.
            game.Do("tap NGUI/Layers/StoryMode(Clone)/StageList/Stage_Easy/Stage_Button_0" + stage + "/Background");
            game.Do("wait 1");
        }

        // A touch at the screen position `show` gives the first enemy; the guide ignores touches for half a
        // second of real time after it shows, so the user's touch comes after that.
        static void TouchEnemy(TestGame game)
        {
            // The regex takes the first Enemy_ line and lazily skips the following lines that
            // start with a space. It captures the two signed numbers of the first indented
            // BoxCollider line after it as x and y.
            var m = Regex.Match(game.Do("show NpcContainer"), @"Enemy_\w+\n(?: .*\n)*? +BoxCollider @ (-?\d+) (-?\d+)");
            Assert.True(m.Success);
            // 600 ms of real time is longer than the guide's half second, even when the guide has
            // only just appeared.
            Thread.Sleep(600);
            game.Do("touch " + m.Groups[1].Value + " " + m.Groups[2].Value);
            game.Do("wait 0.2");
        }

        static void NoGuides()
        {
            // The loop steps the enum from Guide_EnemyAppear up to Guide_EnemyKill, so it sets
            // every flag whose value lies between the two.
            for (var f = LocalBitFlags.Guide_EnemyAppear; f <= LocalBitFlags.Guide_EnemyKill; ++f)
                f.Set();
        }

        [Fact]
        public void ChoosingStageOneStartsItAndALockedStageDoesNot()
        {
            using (var game = new TestGame())
            {
                TapStage(game, 2);
                // Stage 2 is still locked on a new account, so no stage starts and the stage list
                // stays on screen.
                Assert.Null(Gun.Stage);
                Assert.Contains("Stage_Button_02", game.Do("show NGUI/Layers/StoryMode(Clone)"));

                game.Do("tap NGUI/Layers/StoryMode(Clone)/StageList/Stage_Easy/Stage_Button_01/Background");
                game.Do("wait 1");
                Assert.Equal(1, Gun.Stage.StartInfo.StageId);
                Assert.Contains("Pause_Icon", game.Do("show " + Hud));
            }
        }

        [Fact]
        public void KillingAnEnemyScoresAndAMissResetsTheChain()
        {
            using (var game = new TestGame())
            {
                TapStage(game, 1);
                game.Do("wait 8");
                // A touch can miss, so the loop tries up to 5 times and stops at the first kill.
                for (int i = 0; i < 5 && Gun.Stage.Stat.EnemyKill == 0; ++i)
                    TouchEnemy(game);
                Assert.Equal(1, Gun.Stage.Stat.ChainKill);
                Assert.DoesNotContain("Point_Label \"0\"", game.Do("show " + Hud + "/Top_Info/Point"));

                // after the death the kill's guides (points, then misses) close with a touch each
                game.Do("wait 3");
                Assert.Contains("Kills score points", game.Do("show NGUI/TopMostLayer/Guide"));
                for (int i = 0; i < 2; ++i)
                {
                    Thread.Sleep(600);
                    game.Do("touch 640 700");
                }
                // The guide touches did not reach the stage, so the chain is still 1. The third
                // touch at the same point hits no enemy, which counts one miss and resets the
                // chain to 0.
                Assert.Equal(1, Gun.Stage.Stat.ChainKill);
                game.Do("touch 640 700");
                Assert.Equal(0, Gun.Stage.Stat.ChainKill);
                Assert.Equal(1, Gun.Stage.Stat.MissShot);
            }
        }

        [Fact]
        public void ThePauseDialogsHomeReturnsToTheLobby()
        {
            using (var game = new TestGame())
            {
                TapStage(game, 1);
                game.Do("key escape");
                game.Do("wait 0.1");
                Assert.True(Gun.Stage.IsPaused);
                game.Do("tap NGUI/Layers/PopUp(Clone)/PauseDialog/Button_Resume/Icon");
                Assert.False(Gun.Stage.IsPaused);
                game.Do("tap " + Hud + "/Top_Info/Pause_Icon");
                Assert.True(Gun.Stage.IsPaused);
                game.Do("tap NGUI/Layers/PopUp(Clone)/PauseDialog/Button_Home/Icon");
                game.Do("wait 2");
                Assert.Contains("Button", game.Do("show NGUI/Layers/MainUI(Clone)"));
                Assert.DoesNotContain("Hud(Clone)", game.Do("show NGUI/Layers"));
            }
        }

        [Fact]
        public void ClearingAStageSendsItsRecordAndTheResultsShowTheGold()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                NoGuides();
                // the developer panel's invincibility keeps the hearts
                var invincible = typeof(Gun).Assembly.GetType("GunStrider.GunDevCommand").GetProperty("Invincible");
                invincible.SetValue(null, true);
                try
                {
                    TapStage(game, 1);
                    game.Do("wait 45");
                }
                finally
                {
                    // Finally puts the flag back even when the run throws, so the next test in
                    // this process does not start invincible.
                    invincible.SetValue(null, false);
                }
                // A record under stage id 1 means the clear reached the account.
                Assert.True(Gun.Account.Records.ContainsKey(1));
                // no script of the stage threw
                Assert.Null(UnityEngine.Host.LastException);
                var results = game.Do("show NGUI/Layers/StageClear(Clone)");
                // The gold label must start with a digit from 1 to 9, so the clear paid some gold.
                Assert.Matches("Gold_Label \"[1-9]", results);
            }
        }

        [Fact]
        public void LosingEveryHeartFailsTheStage()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                NoGuides();
                TapStage(game, 1);
                // Without invincibility, 20 of waiting is enough for the stage to end, and a
                // failed stage stores no record.
                game.Do("wait 20");
                Assert.True(Gun.Stage.IsFinished);
                Assert.False(Gun.Account.Records.ContainsKey(1));
            }
        }

        [Fact]
        public void TheFirstEnemysGuideShowsOnce()
        {
            using (var game = new TestGame())
            {
                TapStage(game, 1);
                game.Do("wait 8");
                Assert.Contains("Text \"An enemy! Tap it to shoot.\"", game.Do("show NGUI/TopMostLayer/Guide"));
                Assert.True(Gun.Stage.FreezedByGuide);
                // The flag is already set while the guide is still open, before the touch closes
                // it.
                Assert.True(LocalBitFlags.Guide_EnemyAppear.IsOn());
                // the guide's freeze refuses the pause
                game.Do("key escape");
                Assert.False(Gun.Stage.IsPaused);
                TouchEnemy(game);
                Assert.False(Gun.Stage.FreezedByGuide);

                // Restart keeps the local data, so the flag set above holds and the next enemy
                // appears without its guide.
                game.Restart();
                TapStage(game, 1);
                game.Do("wait 8");
                Assert.Contains("Enemy_", game.Do("show NpcContainer"));
                Assert.DoesNotContain("An enemy!", game.Do("show NGUI/TopMostLayer/Guide"));
            }
        }
    }
}
