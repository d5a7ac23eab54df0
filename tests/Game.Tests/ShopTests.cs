using GunStrider;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Both prefixes end in a slash, so a child's name can be appended directly.
        /// </summary>
        const string Upgrade = "NGUI/Layers/Upgrade(Clone)/";
        const string Shop = "NGUI/Layers/Shop(Clone)/";

        // Taps the background of a scroll's Nth item.
        static void TapItem(TestGame game, string scroll, int n)
        {
            game.Do("tap " + scroll + "/Grid/Child0(Clone)#" + n + "/Background");
            game.Do("wait 1");
        }

        static TestGame InLobby()
        {
            var game = new TestGame();
            game.Do("wait 5");
            return game;
        }

        [Fact]
        public void BuyingAGunSpendsGoldAndEquipsItTooLittleGoldBuysNothing()
        {
            using (var game = InLobby())
            {
                game.Do("tap NGUI/Layers/MainUI(Clone)/Button/Upgrade");
                game.Do("wait 1");
                game.Do("tap " + Upgrade + "Tab/Weapon/Label");
                TapItem(game, Upgrade + "WeaponScroll", 2);
                game.Do("tap " + Upgrade + "Button_Weapon/Buy_Button/Background");
                game.Do("wait 1");
                // A fresh account here starts with 500 gold, as the ad test's 600 after a 100 gold
                // reward implies, so the Revolver cost 300 and left 200.
                Assert.Equal(1, Gun.Account.GetGunLevel("Revolver"));
                Assert.Equal(200, Gun.Account.TotalGold);
                Assert.Equal("Revolver", Gun.LocalData.RecentGunKey);
                // The Gold label must show the same 200 as the account, so the screen was
                // refreshed after the purchase.
                Assert.Contains("Label \"200\"", game.Do("show " + Upgrade + "Gold"));

                // Revolver_2 costs 800: the upgrade only buzzes.
                game.Do("tap " + Upgrade + "Button_Weapon/Upgrade_Button/Background");
                game.Do("wait 1");
                Assert.Equal(1, Gun.Account.GetGunLevel("Revolver"));
                Assert.Equal(200, Gun.Account.TotalGold);
                Assert.DoesNotContain("Upgrade_Popup", game.Do("show NGUI/Layers"));
            }
        }

        [Fact]
        public void AnAbilityUpgradeRaisesItsLevel()
        {
            using (var game = InLobby())
            {
                game.Do("tap NGUI/Layers/MainUI(Clone)/Button/Upgrade");
                game.Do("wait 1");
                game.Do("tap " + Upgrade + "Button_Ability/Upgrade/Background");
                game.Do("wait 1");
                Assert.Equal(1, Gun.Account.GetPlayerAdvanceLevel("Atk"));
                // From the same 500 gold, the first Atk level cost 200 and left 300.
                Assert.Equal(300, Gun.Account.TotalGold);
                Assert.Contains("Label \"Lv.1\"", game.Do("show " + Upgrade + "AbilityScroll"));
            }
        }

        [Fact]
        public void APurchaseIsUnpaidUnlessTheTestSaysPaid()
        {
            using (var game = InLobby())
            {
                var log = new System.IO.StringWriter();
                // The log is set before the shop opens, so it holds only this test's calls.
                game.Server.Log = log;
                game.Do("tap NGUI/Layers/MainUI(Clone)/Button/Shop");
                game.Do("wait 1");
                game.Do("tap " + Shop + "Item_Info/Button");
                game.Do("wait 1");
                // Without SucceedNextPurchaseForTest the store step fails, so the game only
                // prepared the purchase and the item stays unowned.
                Assert.Equal("PurchasePrepare", log.ToString().Trim());
                Assert.False(Gun.Account.AlreadyPurchased("pc_bunny"));

                // This arms one success, so the next tap logs PurchasePrepare and then Purchase.
                AndroidInAppPurchaseManager.SucceedNextPurchaseForTest();
                game.Do("tap " + Shop + "Item_Info/Button");
                game.Do("wait 1");
                Assert.True(Gun.Account.AlreadyPurchased("pc_bunny"));
                Assert.Contains("PC_Bunny", Gun.Account.Shapes);
                Assert.Equal("PC_Bunny", Gun.LocalData.RecentShapeId);
                Assert.Contains("You got", game.Do("show NGUI/Layers/PopUp(Clone)/Notification_Receive"));

                // What the account owns is not bought again.
                game.Do("tap NGUI/Layers/PopUp(Clone)/Texture");
                game.Do("tap " + Shop + "Item_Info/Button");
                game.Do("wait 1");
                // The third tap adds no line, so the log holds two prepares and one purchase.
                // RemoveEmptyEntries drops the empty piece after the final newline.
                Assert.Equal(new[] { "PurchasePrepare", "PurchasePrepare", "Purchase" }, log.ToString().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void TheAdItemGrantsItsGoldOnceThenWaitsForItsCoolDown()
        {
            using (var game = InLobby())
            {
                var log = new System.IO.StringWriter();
                game.Server.Log = log;
                game.Do("tap NGUI/Layers/MainUI(Clone)/Button/Shop");
                game.Do("wait 1");
                TapItem(game, Shop + "ScrollView", 5);
                game.Do("wait 8");
                Assert.Equal(600, Gun.Account.TotalGold);
                Assert.Contains("Reward_Label \"100 gold\"", game.Do("show NGUI/Layers/PopUp(Clone)/Notification_Receive"));

                game.Do("tap NGUI/Layers/PopUp(Clone)/Texture");
                TapItem(game, Shop + "ScrollView", 5);
                game.Do("wait 8");
                // The log still holds only the first grant's Purchase, so the second tap sent
                // nothing during the cool down, and the item now shows a Time_Label.
                Assert.Equal("Purchase", log.ToString().Trim());
                Assert.Contains("Time_Label \"", game.Do("show " + Shop + "ScrollView"));
            }
        }
    }
}
