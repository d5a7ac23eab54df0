using Xunit;

namespace Game.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void WithoutServerTheLoginFailsAndAsksToRetry()
        {
            using (var game = new TestGame())
            {
                game.Do("wait 5");
                Assert.Contains("Label \"System_Network\"", game.Do("show NGUI/Layers/PopUp(Clone)/Message"));

                game.Do("tap NGUI/Layers/PopUp(Clone)/Texture");
                game.Do("wait 1");
                Assert.Contains("Label \"Retry login?\"", game.Do("show NGUI/Layers/PopUp(Clone)/YesNo"));
            }
        }
    }
}
