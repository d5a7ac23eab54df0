// Stand-in for the game's server: the datasheet it sends at login and answers from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GunStrider;
using IxriVo;

namespace GameServerStandIn
{
    public class Datasheet
    {
        // Fields of the JSON only the server reads (the client's GunGameData skips them).
        class ServerFields
        {
            public class StageT { public int gold; public int firstClearGold; }
            public class AchievementT { public int id; public string measure; }
            public class MiscT { public int startGold; }

            public Dictionary<int, StageT> StageData;
            public List<AchievementT> AchievementData;
            public MiscT MiscData;
        }

        public readonly S_Datasheet Sheet;
        public readonly GunGameData Data;
        ServerFields mServer;

        public Datasheet(string dir)
        {
            string json = File.ReadAllText(Path.Combine(dir, "GameData.json"), Encoding.UTF8);
            string csv = File.ReadAllText(Path.Combine(dir, "StringTable.csv"), Encoding.UTF8);
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json + "\n" + csv)));
            Sheet = new S_Datasheet { Hash2 = hash.Substring(0, 32), GameData = json, StringTable = csv };
            Data = LJson.FromJson<GunGameData>(json);
            mServer = LJson.FromJson<ServerFields>(json);
        }

        public int StartGold { get { return mServer.MiscData.startGold; } }

        public void GetStageGold(int stageId, out int gold, out int firstClearGold)
        {
            ServerFields.StageT stage;
            mServer.StageData.TryGetValue(stageId, out stage);
            gold = stage == null ? 0 : stage.gold;
            firstClearGold = stage == null ? 0 : stage.firstClearGold;
        }

        // What an achievement counts: "EnemyKill", "StageClear" or an AchievementCondition name.
        public string GetMeasure(int achieveId)
        {
            var row = mServer.AchievementData.Find(x => x.id == achieveId);
            return row == null ? null : row.measure;
        }
    }
}
