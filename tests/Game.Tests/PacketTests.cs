/*
 * Checks that packets survive the path between client and server: ThroughWire serializes a packet,
 * encrypts it with the initial cipher key, decrypts and reads it back into a new instance.
 * MakeLogin builds one fully filled login response whose nested account, datasheet and leaderboard
 * data are compared field by field after the trip. The same response also feeds the protobuf text
 * dump, which must print field names, nested braces, dictionary entries and enum names.
 */
using System;
using System.Collections.Generic;
using GunStrider;
using IxriVo.Packet;
using Xunit;

namespace Game.Tests
{
    public class PacketTests
    {
        // What GunServerComm does to a request, and a server to its response.
        static T ThroughWire<T>(T packet) where T : new()
        {
            byte[] bin = packet.ToBinary();
            // Encryption is applied to a clone, and the bytes sent must differ from the plain
            // serialized ones.
            byte[] sent = PacketConst.InitialCipherKey.Encrypt((byte[])bin.Clone());
            Assert.NotEqual(bin, sent);
            var copy = new T();
            // Decrypting with the same key and reading into a fresh T (hence the new() constraint)
            // gives the copy that the tests compare.
            copy.CopyFromBinary(PacketConst.InitialCipherKey.Decrypt(sent));
            return copy;
        }

        static S_Login MakeLogin()
        {
            // One entry object fills both the global and the friend board, so both must come back
            // with the same values.
            var entry = new LeaderBoardData.Entry
            {
                Rank = 2,
                Item = new LeaderBoardData.Item { User = new UserInfo { Name = "Ann", Thumbnail = "http://t/a" }, Record = new StageRecord { Point = 900, ShapeId = "s2" } },
            };
            return new S_Login
            {
                SessionId = "sid1",
                CipherKey = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
                ServerNow = 1700000000,
                Token = 123,
                Datasheet = new S_Datasheet { Hash2 = "h2", GameData = "{}", StringTable = "id,en" },
                Account = new GunAccount
                {
                    Id = "acc7",
                    UserInfo = new UserInfo { Name = "Bob" },
                    Gold = 5000,
                    BitFlags = 0x8000000000000001UL,
                    Achievements = new Dictionary<int, int> { { 3, 7 }, { 4, 1 } },
                    Shapes = new List<string> { "s1", "s2" },
                    Records = new Dictionary<int, StageRecord> { { 1001, new StageRecord { Point = 300, Seconds = 61 } } },
                },
                RankingData = new LeaderBoardData
                {
                    Difficulty = StageDifficulty.Hard,
                    MyRank2 = 5,
                    Globals = new Dictionary<string, LeaderBoardData.Entry> { { "acc9", entry } },
                    Friends = new Dictionary<string, LeaderBoardData.Entry> { { "acc9", entry } },
                },
            };
        }

        [Fact]
        public void LoginPairCrossesTheWireIntact()
        {
            // The request goes the same way as a response, including its nested device info.
            var req = ThroughWire(new C_Login
            {
                AccountId = "acc7", PlatformId = "gpg_1", PlatformName = "Bob", ClientVersion = 12, DatasheetHash2 = "h2",
                LastRankingStageId = 3002, Locale = "ko",
                DeviceInfo = new DeviceLogInfo { OSName = "Android 9", DeviceModel = "phone", Memory = 2048 },
            });
            Assert.Equal(("acc7", "gpg_1", "Bob", 12, "h2", 3002, "ko"),
                (req.AccountId, req.PlatformId, req.PlatformName, req.ClientVersion, req.DatasheetHash2, req.LastRankingStageId, req.Locale));
            Assert.Equal(("Android 9", "phone", 2048), (req.DeviceInfo.OSName, req.DeviceInfo.DeviceModel, req.DeviceInfo.Memory));

            var rsp = ThroughWire(MakeLogin());
            // The cipher key comes back as "AQID", the Base64 text of the bytes 1, 2, 3 given in
            // MakeLogin.
            Assert.Equal(("sid1", "AQID", 1700000000, 123), (rsp.SessionId, rsp.CipherKey, rsp.ServerNow, rsp.Token));
            Assert.Equal(("h2", "{}", "id,en"), (rsp.Datasheet.Hash2, rsp.Datasheet.GameData, rsp.Datasheet.StringTable));
            var account = rsp.Account;
            // TotalGold is compared with the 5000 that MakeLogin set as Gold.
            Assert.Equal(("acc7", "Bob", 5000, 0x8000000000000001UL), (account.Id, account.UserInfo.Name, account.TotalGold, account.BitFlags));
            Assert.Equal(new Dictionary<int, int> { { 3, 7 }, { 4, 1 } }, account.Achievements);
            Assert.Equal(new[] { "s1", "s2" }, account.Shapes);
            Assert.Equal((300, 61), (account.Records[1001].Point, account.Records[1001].Seconds));
            var board = rsp.RankingData;
            Assert.Equal((StageDifficulty.Hard, 5), (board.Difficulty, board.MyRank2));
            // Both boards must hold exactly one entry, keyed acc9, with every nested field intact.
            foreach (var entries in new[] { board.Globals, board.Friends })
            {
                var entry = Assert.Single(entries);
                Assert.Equal(("acc9", 2, "Ann", "http://t/a", 900, "s2"),
                    (entry.Key, entry.Value.Rank, entry.Value.Item.User.Name, entry.Value.Item.User.Thumbnail, entry.Value.Item.Record.Point, entry.Value.Item.Record.ShapeId));
            }
        }

        [Fact]
        public void ProtoBufStringNamesTheFields()
        {
            var login = MakeLogin();
            // The dump is built from raw binary plus the type's PType description, which supplies
            // the field names printed.
            string text = PacketUtility.ToProtoBufString(login.ToBinary(), typeof(S_Login).PType());
            Assert.Contains("SessionId: \"sid1\"", text);
            Assert.Contains("Account: { Id: \"acc7\"", text);
            // Dictionary entries print as Key/Value pairs, and enums by name.
            Assert.Contains("Achievements: { Key: 3, Value: 7 }", text);
            Assert.Contains("Difficulty: Hard", text);
            Assert.Contains("Item: { User: { Name: \"Ann\"", text);
        }
    }
}
