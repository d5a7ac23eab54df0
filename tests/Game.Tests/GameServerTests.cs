/*
 * Runs the in-process game server on a free loopback port and calls it over HTTP the way the
 * client does. The body is encrypted with a key; the session id and the key go in headers;
 * failures come back as a dm.ern header code. Login uses the initial packet key, and its answer
 * carries the per-session cipher key and session id used by later calls.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using GameServerStandIn;
using GunStrider;
using IxriVo;
using IxriVo.Packet;
using Xunit;

namespace Game.Tests
{
    // The server stand-in, reached as GunServerComm does: key-first cipher, x-dm-sid / x-dm-c, dm.ern.
    public class GameServerTests : IDisposable
    {
        /// <summary>
        /// A new server and port are made for each test, because xUnit builds a new instance of the
        /// class per test and Dispose stops the server.
        /// </summary>
        readonly GameServer mServer = new GameServer();
        readonly HttpClient mHttp = new HttpClient();
        readonly int mPort;

        public GameServerTests()
        {
            // Binding port 0 lets the system pick a free port, which is read and released for the
            // server to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            mPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            mServer.Start(mPort);
        }

        public void Dispose()
        {
            mServer.Stop();
        }

        // The answer, or the dm.ern code as an exception.
        T Send<T>(string path, object req, byte[] key, string sid = "") where T : new()
        {
            var msg = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + mPort + "/" + path);
            // The same key encrypts the request here and decrypts the answer below, and it also
            // travels base64-encoded in the x-dm-c header.
            msg.Content = new ByteArrayContent(key.Encrypt(req.ToBinary()));
            msg.Headers.Add("x-dm-sid", sid);
            msg.Headers.Add("x-dm-c", key.FromBytesToBase64());
            var rsp = mHttp.Send(msg);
            // A failed status is turned into ServerError carrying the single dm.ern value, so
            // tests can assert on the code.
            if (rsp.IsSuccessStatusCode == false)
                throw new ServerError(int.Parse(rsp.Headers.GetValues("dm.ern").Single()));
            var rspObj = new T();
            rspObj.CopyFromBinary(key.Decrypt(rsp.Content.ReadAsByteArrayAsync().Result));
            return rspObj;
        }

        S_Login Login(string accountId, string hash)
        {
            // Sends the Normal ranking id as the last ranking stage, which the first test finds
            // echoed as the ranking difficulty.
            var req = new C_Login { AccountId = accountId, DatasheetHash2 = hash, ClientVersion = 377, LastRankingStageId = StageId.Ranking(StageDifficulty.Normal) };
            return Send<S_Login>("Login", req, PacketConst.InitialCipherKey);
        }

        [Fact]
        public void LoginMakesAccountAndSendsDatasheetOnlyWhenHashDiffers()
        {
            // Empty id and hash create a new account and get the full datasheet. The answer
            // carries a 16-byte key and a server time within 5 seconds of local time.
            var first = Login(string.Empty, string.Empty);
            Assert.False(string.IsNullOrEmpty(first.Account.Id));
            Assert.Equal(16, Convert.FromBase64String(first.CipherKey).Length);
            Assert.InRange(first.ServerNow, LDateTime.LocalNow - 5, LDateTime.LocalNow + 5);
            Assert.NotEqual(123, first.Token);
            Assert.Equal(StageDifficulty.Normal, first.RankingData.Difficulty);

            // The shipped datasheet has 24 story stages, and a new account owns the default gun at
            // level 1.
            var data = LJson.FromJson<GunGameData>(first.Datasheet.GameData);
            Assert.Equal(24, data.StageData.Keys.Count(StageId.IsStaging));
            Assert.Equal(1, first.Account.GetGunLevel("Default"));
            var strings = LStringTable.Parse(first.Datasheet.StringTable);
            Assert.Contains("KOR", strings.Languages);
            Assert.Equal("Revolver", strings.GetString("Gun_Revolver_1", "ENG"));

            // Logging in again with the hash just received keeps the account, leaves the datasheet
            // out and opens a new session.
            var second = Login(first.Account.Id, first.Datasheet.Hash2);
            Assert.Equal(first.Account.Id, second.Account.Id);
            Assert.Null(second.Datasheet);
            Assert.NotEqual(first.SessionId, second.SessionId);
        }

        [Fact]
        public void BuyGunSpendsGoldAndRefusesWithoutEnough()
        {
            // Null id and hash also create a new account, the same as empty strings.
            var login = Login(null, null);
            var key = Convert.FromBase64String(login.CipherKey);
            int gold = login.Account.TotalGold;

            // Revolver level 1 costs 300 gold.
            var bought = Send<S_BuyGun>("BuyGun", new C_BuyGun { GunId = "Revolver_1" }, key, login.SessionId);
            Assert.Equal(1, bought.Account.GetGunLevel("Revolver"));
            Assert.Equal(gold - 300, bought.Account.TotalGold);

            // The next Revolver level costs more than the gold left, and the answer is ErrLowGold.
            var error = Assert.Throws<ServerError>(() => Send<S_BuyGun>("BuyGun", new C_BuyGun { GunId = "Revolver_2" }, key, login.SessionId));
            Assert.Equal(GameServer.ErrLowGold, error.Code);
            // an unknown session is refused
            Assert.Throws<ServerError>(() => Send<S_BuyGun>("BuyGun", new C_BuyGun { GunId = "Revolver_2" }, key, "nobody"));
        }
    }
}
