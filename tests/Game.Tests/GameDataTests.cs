/*
 * Checks the game-data layer in three parts. The first is the id scheme that joins an item key to
 * a level. The second is the stage-id scheme that tells story stages from ranking stages and
 * carries a difficulty. The third reads a datasheet JSON document into GunGameData and queries it
 * through its lookup helpers. The first two tests use static helpers only, and the third parses a
 * small inline sheet with LJson and reads each table back.
 */
using GunStrider;
using IxriVo;
using Xunit;

namespace Game.Tests
{
    public class GameDataTests
    {
        [Fact]
        public void KeyAndLevelMergeAndSplitBack()
        {
            // The key "Rifle_Gold" contains an underscore itself, yet splitting the merged id and
            // calling Extractkey must both give the whole key back, with level 12 out separately.
            var id = GunGameData.MergeKeyLevel("Rifle_Gold", 12);
            int level;
            Assert.Equal("Rifle_Gold", GunGameData.SplitKeyLevel(id, out level));
            Assert.Equal(12, level);
            Assert.Equal("Rifle_Gold", new GunGameData.GunDataT { id = id }.Extractkey());
        }

        [Fact]
        public void StageIdsTellStoryFromRankingAndGiveDifficulty()
        {
            // Story ids are the stage numbers the story screen counts with (eight a difficulty).
            Assert.Equal(9, StageId.Staging(8) + 1);
            // The story and ranking predicates must not overlap: Staging(1) is story, and
            // Staging(24), the last story stage, is not ranking.
            Assert.True(StageId.IsStaging(StageId.Staging(1)) && !StageId.IsRanking(StageId.Staging(24)));
            Assert.Equal(StageType.Staging, StageId.GetStageType(StageId.Staging(24)));
            // Worked bands with eight stages each: stage 8 is the last Easy one, 9 opens Normal,
            // and 24 falls in the third band, Hard.
            Assert.Equal(StageDifficulty.Easy, StageId.GetDifficulty(StageId.Staging(8)));
            Assert.Equal(StageDifficulty.Normal, StageId.GetDifficulty(StageId.Staging(9)));
            Assert.Equal(StageDifficulty.Hard, StageId.GetDifficulty(StageId.Staging(24)));
            // Each difficulty owns one ranking id, which must count as ranking only and give its
            // own difficulty back.
            foreach (var difficulty in new[] { StageDifficulty.Easy, StageDifficulty.Normal, StageDifficulty.Hard })
            {
                int id = StageId.Ranking(difficulty);
                Assert.True(StageId.IsRanking(id) && !StageId.IsStaging(id));
                Assert.Equal(StageType.Ranking, StageId.GetStageType(id));
                Assert.Equal(difficulty, StageId.GetDifficulty(id));
            }
        }

        [Fact]
        public void DatasheetJsonFillsTheTablesTheGameLooksUp()
        {
            // Item tables are keyed by ids that merge a key and a level, enums appear as their
            // names, and rows hold only the fields the asserts read, so other fields keep their
            // defaults.
            const string json = @"{
  ""GunData"": { ""Default_1"": { ""id"": ""Default_1"", ""asset"": ""Gun_Default"", ""addAtk"": 1 },
                 ""Rifle_1"": { ""id"": ""Rifle_1"", ""asset"": ""Gun_Rifle"", ""price"": 100, ""addAtk"": 2 },
                 ""Rifle_2"": { ""id"": ""Rifle_2"", ""asset"": ""Gun_Rifle"", ""price"": 300, ""isInAppPurchase"": true } },
  ""PlayerAdvanceData"": { ""Heart_1"": { ""id"": ""Heart_1"", ""price"": 50, ""addHeart"": 1 } },
  ""PlayerData"": { ""PC_Male"": { ""id"": ""PC_Male"" } },
  ""EnemyData"": [ { ""type"": ""Speed"", ""difficulty"": ""Easy"", ""hp"": 1 },
                   { ""type"": ""Tanker"", ""difficulty"": ""Hard"", ""hp"": 5, ""gainPoint"": 30 } ],
  ""StageData"": { ""1"": { ""endTime"": 60 } },
  ""StageModeData"": [ { ""stageId"": 1, ""difficulty"": ""Easy"", ""duration"": 20, ""maxCount"": 2, ""spawnInterval"": 2,
                         ""ratio"": { ""Speed"": 1, ""Tanker"": 0.5 }, ""ratio_Npc"": 0.1 } ],
  ""StageMode_StageModify"": { ""Easy"": { ""spawnInterval_Modify"": -0.1 } },
  ""SpawnCountRatioData"": { ""2"": { ""ratio"": [ 1, 1 ] } },
  ""AchievementData"": [ { ""id"": 1, ""step"": 2, ""value"": 50, ""rewardType"": ""Asset"", ""rewardValue"": ""BG_Snow"" },
                        { ""id"": 1, ""step"": 1, ""value"": 10, ""rewardType"": ""Gold"", ""rewardValue"": ""100"" } ],
  ""BackgroundList"": [ { ""asset"": ""BG_Street"" }, { ""asset"": ""BG_Snow"" } ],
  ""ShopData"": { ""ads"": { ""productId"": ""ads"", ""type"": ""Ads"", ""data"": ""300"", ""bonusGold"": 50 } },
  ""MiscData"": { ""stunDuration"": 1.5, ""fanPage"": ""https://fanpage.example/"" },
  ""StageVideoPopupRatio"": { ""Staging_Easy"": { ""ratio"": 0.5 } }
}";
            // A single FromJson call fills every table, dictionaries and lists alike.
            var data = LJson.FromJson<GunGameData>(json);

            // GetGunData finds the row for key Rifle at level 2. Level 3 has no row and gives
            // null, and GetMaxUpgrade reports the highest level present: 2 for Rifle, 1 for Heart.
            Assert.Equal(300, data.GunData.GetGunData("Rifle", 2).price);
            Assert.Null(data.GunData.GetGunData("Rifle", 3));
            Assert.Equal(2, data.GunData.GetMaxUpgrade("Rifle"));
            Assert.Equal(1, data.PlayerAdvanceData.GetMaxUpgrade("Heart"));
            Assert.Equal(1, data.PlayerAdvanceData.GetAdvanceData("Heart", 1).addHeart);
            Assert.Equal("PC_Male", data.PlayerData["PC_Male"].id);

            // Enemy rows form a list and are picked by the pair of difficulty and type, here Hard
            // Tanker with 30 points.
            Assert.Equal(30, data.FindEnemyData(StageDifficulty.Hard, EnemyType.Tanker).gainPoint);
            // Staging(1) finds the row keyed "1". Stage 2 has no row, so the lookup gives null.
            Assert.Equal(60, data.GetStageData(StageId.Staging(1)).endTime);
            Assert.Null(data.GetStageData(StageId.Staging(2)));
            // Dictionaries keyed by an enum read their keys from the enum names in the JSON.
            Assert.Equal(0.5f, data.StageModeData[0].ratio[EnemyType.Tanker]);
            Assert.Equal(-0.1f, data.StageMode_StageModify[StageDifficulty.Easy].spawnInterval_Modify);
            Assert.Equal(2, data.SpawnCountRatioData[2].ratio.Count);

            // The two steps of achievement 1 are listed as 2 then 1, but come back ordered 1, 2,
            // so steps[1] is step 2 with the Asset reward.
            var steps = data.AchievementData.GroupByIds()[1];
            Assert.Equal(new[] { 1, 2 }, steps.ConvertAll(x => x.step));
            Assert.Equal(AchievementReward.Asset, steps[1].rewardType);

            // The first entry of the list is the default background, and a name counts as valid
            // only if it is on the list.
            Assert.Equal("BG_Street", data.BackgroundList.GetDefaultBackground());
            Assert.True(data.BackgroundList.IsValidBackground("BG_Snow"));
            Assert.False(data.BackgroundList.IsValidBackground("BG_None"));
            Assert.Equal(ShopItemType.Ads, data.ShopData["ads"].type);
            Assert.Equal(1.5f, data.MiscData.stunDuration);
            Assert.Equal(0.5f, data.StageVideoPopupRatio["Staging_Easy"].ratio);
        }
    }
}
