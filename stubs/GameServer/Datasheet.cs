// Stand-in for the game's server: the datasheet it sends at login and answers from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ClosedXML.Excel;
using GunStrider;
using IxriVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
        readonly string mDir;
        string mBookJson;
        byte[] mBook;

        public Datasheet(string dir)
        {
            mDir = dir;
            string json = File.ReadAllText(Path.Combine(dir, "GameData.json"), Encoding.UTF8);
            string csv = File.ReadAllText(Path.Combine(dir, "StringTable.csv"), Encoding.UTF8);
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json + "\n" + csv)));
            Sheet = new S_Datasheet { Hash2 = hash.Substring(0, 32), GameData = json, StringTable = csv };
            Data = LJson.FromJson<GunGameData>(json);
            mServer = LJson.FromJson<ServerFields>(json);
        }

        // The workbook the developer panel's data reload downloads, made from GameData.json as the file is now: a
        // sheet per collection, a header row of field names and a row per item (a dictionary's key in a first
        // column with no name, a nested value as JSON text), as GunGameData.LoadFromExcel reads it. The same
        // text gives the same bytes, so an unchanged sheet reloads as unchanged.
        public byte[] Workbook()
        {
            string json = File.ReadAllText(Path.Combine(mDir, "GameData.json"), Encoding.UTF8);
            if (json == mBookJson)
                return mBook;
            using (var book = new XLWorkbook())
            {
                foreach (var collection in JObject.Parse(json).Properties())
                {
                    var value = collection.Value;
                    bool keyed = value is JObject && value.Children<JProperty>().All(p => p.Value is JObject);
                    var rows = value is JArray ? value.Select(item => new JProperty("", item))
                        : keyed ? ((JObject)value).Properties() : new[] { new JProperty("", value) };
                    var sheet = book.AddWorksheet(collection.Name);
                    var header = new List<string>();
                    if (keyed)
                        header.Add("");
                    int r = 2;
                    foreach (var row in rows)
                    {
                        if (keyed)
                            sheet.Cell(r, 1).Value = row.Name;
                        foreach (var field in ((JObject)row.Value).Properties())
                        {
                            int column = header.IndexOf(field.Name);
                            if (column < 0)
                            {
                                column = header.Count;
                                header.Add(field.Name);
                            }
                            sheet.Cell(r, column + 1).Value = CellValue(field.Value);
                        }
                        ++r;
                    }
                    for (int i = 0; i < header.Count; ++i)
                        sheet.Cell(1, i + 1).Value = header[i];
                }
                var ms = new MemoryStream();
                book.SaveAs(ms);
                mBook = ms.ToArray();
                mBookJson = json;
            }
            return mBook;
        }

        static XLCellValue CellValue(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    return value.Value<double>();
                case JTokenType.Boolean:
                    return value.Value<bool>();
                case JTokenType.String:
                    return value.Value<string>();
                default:
                    return value.ToString(Formatting.None);
            }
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
