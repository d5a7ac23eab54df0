/*
 * Starts the whole game through TestGame and reads the UI by object path. With no server, login
 * fails with a network message and then a retry question. With a server, the lobby shows 500 gold,
 * and a restart keeps the same account and does not rewrite the datasheet file.
 */
using System.IO;
using GunStrider;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void WithoutServerTheLoginFailsAndAsksToRetry()
        {
            using (var game = new TestGame(withServer: false))
            {
                game.Do("wait 5");
                // Five seconds give the failed login time to raise its network message.
                Assert.Contains("Label \"System_Network\"", game.Do("show NGUI/Layers/PopUp(Clone)/Message"));

                // Tapping the popup's texture dismisses the message, and the retry question
                // follows.
                game.Do("tap NGUI/Layers/PopUp(Clone)/Texture");
                game.Do("wait 1");
                Assert.Contains("Label \"Retry login?\"", game.Do("show NGUI/Layers/PopUp(Clone)/YesNo"));
            }
        }

        [Fact]
        public void LoginReachesTheLobbyAndASecondStartKeepsAccountAndDatasheet()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                Assert.Contains("Label \"500\"", game.Do("show NGUI/Layers/MainUI(Clone)/Gold"));
                var accountId = Gun.Account.Id;
                // The datasheet file's write time is read before the restart.
                var sheet = Path.Combine(Application.persistentDataPath, "Datasheet.dat");
                var written = File.GetLastWriteTimeUtc(sheet);

                game.Restart();
                game.Do("wait 5");
                Assert.Contains("Label \"500\"", game.Do("show NGUI/Layers/MainUI(Clone)/Gold"));
                Assert.Equal(accountId, Gun.Account.Id);
                // An unchanged write time shows the second start did not rewrite the datasheet, in
                // line with the server leaving it out when the hash matches.
                Assert.Equal(written, File.GetLastWriteTimeUtc(sheet));
            }
        }
    }
}
