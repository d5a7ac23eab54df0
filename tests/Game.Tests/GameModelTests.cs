using System.Collections.Generic;
using GunStrider;
using IxriVo;
using Xunit;

namespace Game.Tests
{
    public class GameModelTests
    {
        [Fact]
        public void GradeCountsClearNoCivilianAndNoMiss()
        {
            Assert.Equal(0, default(StageRecord).GetGrade());
            Assert.Equal(3, new StageRecord { Point = 100 }.GetGrade());
            Assert.Equal(2, new StageRecord { Point = 100, MissShot = 2 }.GetGrade());
            Assert.Equal(1, new StageRecord { Point = 100, MissShot = 2, NpcKill = 1 }.GetGrade());
        }

        [Fact]
        public void AchievementValueDecodesToCompletedAndRewardedSteps()
        {
            var account = new GunAccount();
            account.Achievements[7] = new AchievementStepInfo(3, 1).Value;
            var info = account.GetAchievementStepInfo(7);
            Assert.Equal(3, info.CompletedStep);
            Assert.Equal(1, info.RewardReceivedStep);
            Assert.Equal(0, account.GetAchievementStepInfo(8).CompletedStep);

            // The active step follows the last completed one; none once all are completed.
            var steps = new List<GunGameData.AchievementDataT>();
            for (int step = 1; step <= 4; ++step)
                steps.Add(new GunGameData.AchievementDataT { id = 7, step = step });
            Assert.Equal(4, account.GetAchievementActiveStep(7, steps).step);
            account.Achievements[7] = new AchievementStepInfo(4, 4).Value;
            Assert.Null(account.GetAchievementActiveStep(7, steps));
        }

        [Fact]
        public void StringTableParsesQuotedCsvSwitchesLanguageAndSubstitutes()
        {
            var csv = "ID,ENG,KOR\r\n" +
                "_Translated,O,\r\n" +
                "Hello,\"Hi, {name}\",\"안녕 \"\"{name}\"\"\"\r\n" +
                "\r\n" +
                "Multi,\"one\ntwo\",하나\r\n";
            var table = LStringTable.Parse(csv);
            Assert.Equal(new[] { "ENG", "KOR" }, table.Languages);
            Assert.Equal("O", table.GetString("_Translated", "ENG"));
            Assert.Equal("", table.GetString("_Translated", "KOR"));

            table.SetLanguage("ENG");
            Assert.Equal("Hi, Ann", table.GetString("Hello", new LStringParam("name", "Ann")));
            Assert.Equal("one\ntwo", table.GetString("Multi", (LStringParam)null));
            table.SetLanguage("KOR");
            Assert.Equal("안녕 \"7\"", table.GetString("Hello", new LStringParam("name", 7)));
            Assert.Equal("No_Such_Id", table.GetString("No_Such_Id", (LStringParam)null));
        }

        [Fact]
        public void UserNameValidatorCutsLongNamesAndDropsIllegalCharacters()
        {
            bool invalid;
            Assert.Equal("Gun Man_1", UserNameValidator.Validate("Gun Man_1", out invalid));
            Assert.False(invalid);
            Assert.Equal("ABCDEFGHIJKL", UserNameValidator.Validate("ABCDEFGHIJKLMNOP", out invalid));
            Assert.True(invalid);
            Assert.Equal("ffred", UserNameValidator.Validate("[ff]red!", out invalid));
            Assert.True(invalid);
        }
    }
}
