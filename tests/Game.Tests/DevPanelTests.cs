using System.Collections;
using System.IO;
using System.Reflection;
using ClosedXML.Excel;
using GunStrider;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DevPanelTests
    {
        const string Panel = "NGUI/DevPanel";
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

        static readonly System.Type DevCommand = typeof(GunDevPanel).Assembly.GetType("GunStrider.GunDevCommand");

        [Fact]
        public void OnlyTheAcceptedCodeTurnsThePanelOn()
        {
            using (var game = new TestGame())
            {
                game.Server.DevCode = 4321;
                EnterCode(game, 1111);
                Assert.False(GunDevPanel.Inst.IsActive);
                Assert.DoesNotContain("Button", game.Do("show " + Panel));

                game.Restart();
                EnterCode(game, 4321);
                Assert.True(GunDevPanel.Inst.IsActive);
                game.Do("tap " + Panel + "/Button");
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
                var invincible = DevCommand.GetProperty("Invincible", BindingFlags.Static | BindingFlags.Public);
                Assert.True((bool)invincible.GetValue(null));

                // a new process starts with the toggles off; the login's developer token loads them
                invincible.SetValue(null, false);
                game.Restart();
                game.Do("wait 5");
                Assert.True((bool)invincible.GetValue(null));
                invincible.SetValue(null, false);
            }
        }

        [Fact]
        public void DataReloadReadsAWorkbookAndAFailedDownloadKeepsTheData()
        {
            var data = new GunGameData();
            using (var book = new XLWorkbook())
            {
                var gun = book.AddWorksheet("GunData");
                gun.Cell(1, 1).Value = "id"; gun.Cell(1, 2).Value = "price"; gun.Cell(1, 3).Value = "isInAppPurchase";
                gun.Cell(2, 1).Value = "Default_1"; gun.Cell(2, 2).Value = 300; gun.Cell(2, 3).Value = true;
                var stage = book.AddWorksheet("StageData");
                stage.Cell(1, 1).Value = "stageId"; stage.Cell(1, 2).Value = "endTime";
                stage.Cell(2, 1).Value = 1; stage.Cell(2, 2).Value = 30;
                var phases = book.AddWorksheet("StageModeData");
                phases.Cell(1, 1).Value = "stageId"; phases.Cell(1, 2).Value = "difficulty"; phases.Cell(1, 3).Value = "ratio";
                phases.Cell(2, 1).Value = 1; phases.Cell(2, 2).Value = "Easy"; phases.Cell(2, 3).Value = "{\"Speed\": 2}";
                var achievement = book.AddWorksheet("AchievementData");
                achievement.Cell(1, 1).Value = "id"; achievement.Cell(1, 2).Value = "rewardValue";
                achievement.Cell(2, 1).Value = 1; achievement.Cell(2, 2).Value = 100;
                var skill = book.AddWorksheet("SkillShotData");
                skill.Cell(1, 1).Value = "gaugeSize"; skill.Cell(2, 1).Value = 50.5;
                var ms = new MemoryStream();
                book.SaveAs(ms);
                data.LoadFromExcel(ms.ToArray());
            }
            Assert.Equal(300, data.GunData["Default_1"].price);
            Assert.True(data.GunData["Default_1"].isInAppPurchase);
            Assert.Equal(30, data.GetStageData(1).endTime);
            Assert.Equal(2f, data.StageModeData[0].ratio[EnemyType.Speed]);
            Assert.Equal("100", data.AchievementData[0].rewardValue);
            Assert.Equal(50.5f, data.SkillShotData.gaugeSize);

            using (var game = new TestGame())
            {
                game.Do("wait 5");
                var loaded = Gun.GameData;
                // the reload's download, from an address that answers an error
                var reload = (IEnumerator)DevCommand.GetMethod("ReloadDataCoroutine", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { "http://game-server.example:5679/Datasheet.xlsx" });
                while (reload.MoveNext())
                {
                }
                Assert.Same(loaded, Gun.GameData);
                Assert.Contains("Data reloading ERROR", game.Do("show NGUI/TopMostLayer/Status"));
            }
        }
    }
}
