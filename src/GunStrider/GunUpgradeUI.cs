/*
 * Drives an upgrade screen with a Weapon tab and an Ability tab. Each tab has a scroll list built
 * on first use from the distinct keys in the game data, its own button bar, and a shared model
 * viewer. Start wires the buttons and radio groups and then calls OnAccountUpdated. ShowTab is the
 * common refresh path that account updates, localization, equipping and advance purchases all go
 * through. Purchases are checked locally against gold and max level, then the UI is blocked and a
 * request is sent to the server, and both the success and error handlers unblock it. mEquipment
 * holds the gun and shape that the stat panel and model viewer display.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using IxriVo;

namespace GunStrider
{
	public class GunUpgradeUI : GunUIBase
	{
		/// <summary>
		/// The values double as indices into the two-entry radio groups and tab label list built in
		/// Start, so their order must match those path arrays.
		/// </summary>
		public enum Tab
		{
			Weapon,
			Ability,
		}

		GunModelViewer mModelViewer;
		EquipmentData mEquipment;

		GunScrollView mWeaponScroll;
		/// <summary>
		/// Filled once on the first weapon refresh, and maps each extracted gun key to its list
		/// item.
		/// </summary>
		Dictionary<string, GameObject> mWeaponItem;
		/// <summary>
		/// The gun highlighted in the list, which can differ from the equipped one in mEquipment.
		/// </summary>
		string mSelectedGunKey;

		GunScrollView mAbilityScroll;
		Dictionary<string, GameObject> mAbilityItem;
		string mSelectedAdvanceKey;

		Tab mTab;
		GunUIItemList mTabLabel;
		GunRadioUI mTabSeparator;

		GunRadioUI mScrollRadio;
		GunRadioUI mButtonRadio;

		GunUIItemList mWeaponButtons;
		GunUIItemList mAbilityButtons;
		/// <summary>
		/// True when the shape shown in the viewer is owned. ChangePlayerShape sets it, and it
		/// decides between the Upgrade/Max buttons and the Shop button.
		/// </summary>
		bool mAbilityCharInven;

		public override void Close(bool immediate = false)
		{
			mModelViewer.Clear();
			base.Close(immediate);
		}

		public override void LocalizeDynamic()
		{
			ShowTab(mTab);
		}

		void Start()
		{
			// Ability is the tab shown first, because OnAccountUpdated below calls ShowTab with
			// this value.
			mTab = Tab.Ability;
			mEquipment = EquipmentData.FromInventory(Gun.Account, Gun.LocalData.RecentGunKey, Gun.LocalData.RecentShapeId);

			ButtonAction("Navigation/Back", () => OnBackButton());

			ButtonAction("Tab/Weapon/Label", () => OnTabButton(Tab.Weapon));
			ButtonAction("Tab/Ability/Label", () => OnTabButton(Tab.Ability));

			ButtonAction("Button_Weapon/Buy_Button/Background", () => OnBuyGunButton(true));
			ButtonAction("Button_Weapon/Change_Button/Background", () => OnChangeGunButton());
			ButtonAction("Button_Weapon/Upgrade_Button/Background", () => OnUpgradeGunButton());
			ButtonAction("Button_Weapon/Shop_Button/Background", () => OnShopButton());

			ButtonAction("Button_Ability/Upgrade/Background", () => OnUpgradeAdvanceButton());
			ButtonAction("Button_Ability/Shop_Button/Background", () => OnShopButton());

			mWeaponScroll = new GunScrollView(gameObject, "WeaponScroll");
			mAbilityScroll = new GunScrollView(gameObject, "AbilityScroll");
			mTabSeparator = new GunRadioUI(gameObject, new string[]{"Tab/SeperateLine L", "Tab/SeperateLine R"});
			mTabLabel = new GunUIItemList(gameObject, new string[]{"Tab/Weapon", "Tab/Ability"});
			mScrollRadio = new GunRadioUI(gameObject, new string[]{"WeaponScroll", "AbilityScroll"});
			mButtonRadio = new GunRadioUI(gameObject, new string[]{"Button_Weapon", "Button_Ability"});
			mWeaponButtons = new GunUIItemList(gameObject, new string[]{"Button_Weapon/Buy_Button", "Button_Weapon/Change_Button", "Button_Weapon/Upgrade_Button", "Button_Weapon/Max", "Button_Weapon/Shop_Button"});
			mAbilityButtons = new GunUIItemList(gameObject, new string[]{"Button_Ability/Upgrade", "Button_Ability/Max", "Button_Ability/Shop_Button"});
			// All ability buttons start hidden until SetButtonsForSelectedAbility turns on the
			// ones that apply.
			mAbilityButtons.SetActive(false);

			// 모델
			mModelViewer = new GunModelViewer(gameObject.FindChild("Character_Model"), ChangePlayerShape);
			mModelViewer.InitPlayerList();

			mSelectedGunKey = mEquipment.GunData.Extractkey();
			// The first PlayerAdvanceData entry is the initial selection; LINQ First throws if
			// that data is empty.
			mSelectedAdvanceKey = Gun.GameData.PlayerAdvanceData.First().Value.Extractkey();

			GunClickable.SetAction(gameObject, "Gold/Background", () => OnGoldClick(), actionOnPress: false);

			// Passing null runs the same refresh as a real account update, filling in gold, name
			// and the current tab.
			OnAccountUpdated(null);
			mModelViewer.EnableNameClick();
		}

		public override void OnAccountUpdated(GunAccount prevAccount)
		{
			SetLabel(gameObject, "Gold/Label", Gun.Account.TotalGold.ToCommaString());
			mModelViewer.SetAccountName(Gun.Account.UserInfo.Name);
			ShowTab(mTab);
		}

		public void ShowTab(Tab tab)
		{
			mTab = tab;

			// Weapon maps to 0 and Ability to 1, which picks the matching child in every radio
			// group.
			int i = (int)tab;
			mScrollRadio.Change(i);
			mTabSeparator.Change(i);
			mTabLabel.ScaleTabLabel(i);
			mButtonRadio.Change(i);
			RefreshAccountInfo();

			// Shape arrows and the player list appear only on the Ability tab, where
			// ChangePlayerShape does its work.
			mModelViewer.SetArrowEnable(tab == Tab.Ability);
			mModelViewer.SetPlayerListVisible(tab == Tab.Ability);

			if (tab == Tab.Weapon)
			{
				RefreshWeaponScroll();
			}
			else if (tab == Tab.Ability)
			{
				RefreshAbilityScroll();
			}
		}

		void OnTabButton(Tab tab)
		{
			// Clicking the tab that is already shown does nothing, not even the sound.
			if (mTab == tab) { return; }

			Gun.Assets.UISound1.Play();
			ShowTab(tab);
		}

		static void SetProgress(GameObject itemObj, int currLevel, int maxCount)
		{
			// There are always three gauge slots: slots above maxCount are hidden and slots up to
			// currLevel are filled. For example, level 1 of max 2 shows gauges 1 and 2 with only
			// gauge 1 filled.
			for (int i=1; i<=3; ++i)
			{
				bool active = (i <= maxCount);
				bool enable = (i <= currLevel);
				GameObject obj = itemObj.FindChild("Level/Gauge" + i);
				obj.SetActive(active);
				obj.FindChild("Gauge").SetActive(enable);
			}
			// Level 0 leaves the level label blank.
			SetLabel(itemObj, "Level/Level_Label", currLevel <= 0 ? string.Empty : "Lv." + currLevel);
		}

		static void SetPriceLabel(GameObject itemObj, string path, int price)
		{
			UILabel label = itemObj.FindChild<UILabel>(path);
			if (label != null)
			{
				label.text = price.ToCommaString();
				label.color = Gun.Account.TotalGold >= price ? new Color(0.768f, 0.941f, 0.294f) : Color.red;
			}
		}

		// Weapon Scroll --------------------------
		void RefreshWeaponScroll(bool selectionOnly = false)
		{
			var gunData = Gun.GameData.GunData;
			// Items are built only once; later calls only update their contents, so keys added to
			// the game data after that are never listed.
			if (mWeaponItem == null)
			{
				// Distinct keeps a single list item per extracted key even when several data
				// entries share that key.
				string[] gunKeys = gunData.Select(x => x.Value.Extractkey()).Distinct().ToArray();
				mWeaponItem = new Dictionary<string, GameObject>();
				mWeaponScroll.Add(gunKeys, (index, gunKey, itemObj) =>
				{
					GunClickable.SetAction(itemObj, "Background", () => OnSelectWeaponButton(gunKey));
					mWeaponItem[gunKey] = itemObj;
				});
			}

			foreach (var p in mWeaponItem)
			{
				// With selectionOnly set, item contents are left untouched and only the highlight
				// and buttons are updated, which is what a plain selection change needs.
				if (selectionOnly == false)
				{
					int gunLevel = Gun.Account.GetGunLevel(p.Key);
					// Unowned guns (level 0) get coloredStat so their level-1 stats are shown in
					// the highlight color.
					SetWeaponItem(p.Key, gunLevel, p.Value, coloredStat: (gunLevel == 0));
				}
				SetWeaponSelectionState(p.Key, p.Value);
			}
		}

		public static void SetWeaponItem(string gunKey, int level, GameObject itemObj, bool coloredStat)
		{
			// The level is clamped to at least 1, so an unowned gun still shows level-1 name, icon
			// and stats.
			GunGameData.GunDataT gunData = Gun.GameData.GunData.GetGunData(gunKey, LMath.Max(1, level));
			SetLabel(itemObj, "Weapon_Name", Gun.String.GunName(gunData.id));
			SetSprite(itemObj, "Icon", gunData.asset);
			SetSprite(itemObj, "Icon/Background", "Background_Icon" + (level <= 0 ? string.Empty : "_" + level));
			GameObject chargeIcon = itemObj.FindChild("Icon/Charge_Icon");
			if (chargeIcon != null)
			{
				chargeIcon.SetActive(gunData.isInAppPurchase);
			}
			// When the level is 0 and coloredStat is off, the stat list is built from null data.
			if (level == 0 && !coloredStat)
			{
				gunData = null;
			}

			string colorString = coloredStat ? "32FF00" : "ffffff";
			string[] statList = StatHelper.GetStatList(gunData, colorString);
			for (int i=0; i<3; ++i)
			{
				// Expects at least three entries from GetStatList, one for each stat label.
				SetLabel(itemObj, "Ability_Label" + (i+1), statList[i]);
			}
			SetProgress(itemObj, level, Gun.GameData.GunData.GetMaxUpgrade(gunKey));
		}

		void SetWeaponSelectionState(string gunKey, GameObject itemObj)
		{
			// The equip icon follows mEquipment, independent of which item is selected.
			bool equip = gunKey == mEquipment.GunData.Extractkey();
			itemObj.FindChild("Equip_Icon").SetActive(equip);

			bool selected = mSelectedGunKey == gunKey;
			itemObj.FindChild("Select_Effect").SetActive(selected);

			if (selected)
			{
				mWeaponScroll.EnsureVisible(itemObj);

				int gunLevel = Gun.Account.GetGunLevel(gunKey);
				var currGunData = Gun.GameData.GunData.GetGunData(gunKey, gunLevel);
				// The checks below treat a null current entry as not owned and a null next entry
				// as max level reached.
				var nextGunData = Gun.GameData.GunData.GetGunData(gunKey, gunLevel+1);

				// 버튼
				// -> 다음레벨무기가 하트로구매가능이면 하트버튼
				GameObject buyObj = mWeaponButtons[0];
				GameObject changeObj = mWeaponButtons[1];
				GameObject upgradeObj = mWeaponButtons[2];
				GameObject maxObj = mWeaponButtons[3];
				GameObject shopObj = mWeaponButtons[4];

				// For a gold-priced gun: unowned shows Buy; owned at level 2 with a level 3 entry
				// shows Upgrade; owned at its last level shows Max. If the next level is an in-app
				// purchase, only Shop replaces all three, and Change still shows when the gun is
				// owned.
				bool nextHasHeart = nextGunData != null && nextGunData.isInAppPurchase;
				bool showBuy = !nextHasHeart && currGunData == null && nextGunData != null;
				bool showUpgrade = !nextHasHeart && currGunData != null && nextGunData != null;
				// The "Default" gun never shows the Max marker.
				bool showMax = !nextHasHeart && currGunData != null && nextGunData == null && gunKey != "Default";

				buyObj.SetActive(showBuy);
				if (showBuy)
				{
					SetPriceLabel(buyObj, "Icon_Gold/Gold_Label", nextGunData.price);
				}

				changeObj.SetActive(currGunData != null);
				if (currGunData != null)
				{
					changeObj.FindChild<UIButton>("Background").isEnabled = !equip;
				}

				upgradeObj.SetActive(showUpgrade);
				if (showUpgrade)
				{
					SetPriceLabel(upgradeObj, "Icon_Gold/Gold_Label", nextGunData.price);
				}

				shopObj.SetActive(nextHasHeart);
				if (nextHasHeart)
				{
					GunShopUI.SetPreferredItemByAsset(mSelectedGunKey);
				}

				maxObj.SetActive(showMax);

				bool withoutLeft = !showUpgrade && !showMax;
				// Buy, Change and Shop move to x = -105 to make room when Upgrade or Max is
				// visible; otherwise they sit centered at 0.
				buyObj.transform.localPosition = new Vector3(withoutLeft ? 0 : -105f, 0, 0);
				changeObj.transform.localPosition = new Vector3(withoutLeft ? 0 : -105f, 0, 0);
				shopObj.transform.localPosition = new Vector3(withoutLeft ? 0 : -105f, 0, 0);

				mModelViewer.SetGun(gunKey, LMath.Max(1, gunLevel), -1);
			}
		}

		void OnSelectWeaponButton(string gunKey)
		{
			// 이미 선택되어 있으면 장착 시도
			if (mSelectedGunKey != gunKey)
			{
				Gun.Assets.UISound1.Play();

				mSelectedGunKey = gunKey;
				RefreshWeaponScroll(true);
			}
			else if (Gun.LocalData.RecentGunKey != gunKey && Gun.Account.GetGunLevel(gunKey) > 0)
			{
				OnChangeGunButton();
			}
		}

		void OnBuyGunButton(bool playUISound = true)
		{
			string gunKey = mSelectedGunKey;
			// The "Default" gun cannot be bought or upgraded.
			if (gunKey == "Default") { return; }

			int currLevel = Gun.Account.GetGunLevel(gunKey);
			int nextLevel = currLevel+1;
			int maxCount = Gun.GameData.GunData.GetMaxUpgrade (gunKey);

			if (nextLevel > maxCount) { return; }

			var nextGunData = Gun.GameData.GunData.GetGunData(gunKey, nextLevel);
			if (nextGunData == null) { return; }
			if (Gun.Account.TotalGold < nextGunData.price)
			{
				// Reuses the error handler for feedback, which ignores the code and only unblocks
				// the UI and plays the buzz.
				OnBuyGunError(2, null);
				return;
			}

			// The popup confirm path passes false because OnUpgradeGunButton already played the
			// click sound.
			if (playUISound)
			{
				Gun.Assets.UISound1.Play();
			}

			C_BuyGun pkt = new C_BuyGun();
			pkt.GunId = GunGameData.MergeKeyLevel(gunKey, nextLevel);

			Gun.UIManager.BlockUI();
			// nextGunData goes in as userData so the success handler knows which entry was bought.
			Gun.ServerComm.Send<S_BuyGun>("BuyGun", pkt, OnBuyGunSuccess, OnBuyGunError, nextGunData);
		}

		void OnBuyGunSuccess(S_BuyGun pkt, object userData)
		{
			Gun.UIManager.UnblockUI();

			GunGameData.GunDataT gunData = (GunGameData.GunDataT)userData;
			// A bought or upgraded gun is equipped immediately and saved as the recent gun.
			mEquipment.GunData = gunData; // Equip
			Gun.LocalData.RecentGunKey = gunData.Extractkey();
			Gun.LocalData.Save();

			Gun.Account.UpdateWithEvent(pkt.Account);

			int gunLevel;
			GunGameData.SplitKeyLevel(gunData.id, out gunLevel);
			// Level 1 means a first purchase, and any higher level is an upgrade; each gets its
			// own sound.
			if (gunLevel == 1)
			{
				GunAudioAsset.Play("UI/Sound_UI_Button_Buy");
			}
			else
			{
				GunAudioAsset.Play("UI/Sound_UI_Button_Upgrade");
			}
		}

		void OnBuyGunError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();

			Gun.Assets.BuzzSound.Play();
		}

		void OnUpgradeGunButton()
		{
			// 구매는 보유한 무기만 가능
			string gunKey = mSelectedGunKey;
			if (gunKey == "Default") { return; }

			int currLevel = Gun.Account.GetGunLevel(gunKey);
			// Unowned guns go through the Buy button instead.
			if (currLevel == 0) { return; }

			int nextLevel = currLevel+1;

			var nextGunData = Gun.GameData.GunData.GetGunData(gunKey, nextLevel);
			if (nextGunData == null) { return; }
			if (Gun.Account.TotalGold < nextGunData.price)
			{
				OnBuyGunError(2, null);
				return;
			}

			Gun.Assets.UISound1.Play();
			var upgradePopup = Gun.UIManager.AddLayer<GunUpgradePopupUI>("Upgrade_Popup");
			// Nothing is sent until the popup confirms; OnBuyGunButton then checks gold and max
			// level again at that moment.
			upgradePopup.ShowGunUpgradePopup(gunKey, () => OnBuyGunButton(false));
		}

		void OnChangeGunButton()
		{
			// 장착은 보유한 무기만 가능
			bool success = EquipGun(mSelectedGunKey);

			if (success) 
			{
				Gun.Assets.UISound1.Play();
			}
			else
			{	
				Gun.Assets.BuzzSound.Play();
			}
		}

		public bool EquipGun(string gunKey)
		{
			GunGameData.GunDataT gunData = Gun.Account.GetInvenGunData(gunKey);
			// A null inventory entry is treated as not owned, so equipping fails and the caller
			// plays the buzz.
			if (gunData != null)
			{
				mEquipment.GunData = gunData; // Equip
				// Refreshes the stat panel, equip icons and buttons before the choice is saved
				// locally.
				ShowTab(mTab);

				Gun.LocalData.RecentGunKey = gunKey;
				Gun.LocalData.Save();
				return true;
			}
			return false;
		}

		void OnShopButton()
		{
			Gun.Assets.UISound1.Play();
			Gun.UIManager.AddLayer<GunShopUI>("Shop");
		}

		// Ability Scroll --------------------------
		void RefreshAbilityScroll(bool selectionOnly = false)
		{
			var advanceData = Gun.GameData.PlayerAdvanceData;
			if (mAbilityItem == null)
			{
				string[] advanceKeys = advanceData.Select(x => x.Value.Extractkey()).Distinct().ToArray();
				mAbilityItem = new Dictionary<string, GameObject>();
				mAbilityScroll.Add(advanceKeys, (index, advanceKey, itemObj) =>
				{
					GunClickable.SetAction(itemObj, "Background", () => OnSelectAdvanceButton(advanceKey));
					mAbilityItem[advanceKey] = itemObj;
				});
			}

			// Unlike the weapon list, the buttons are not set here; the ChangePlayerShape call at
			// the end does it.
			foreach (var p in mAbilityItem)
			{
				if (selectionOnly == false)
				{
					int advLevel = Gun.Account.GetPlayerAdvanceLevel(p.Key);
					SetAbilityItem(p.Key, advLevel, p.Value, coloredStat: (advLevel == 0));
				}

				bool selected = mSelectedAdvanceKey == p.Key;
				p.Value.FindChild("Select_Effect").SetActive(selected);
			}

			// Re-applying the current shape is what refreshes the ability buttons and stat panel
			// after any list refresh, including a selection-only one.
			ChangePlayerShape(0, mEquipment.ShapeData.id);
		}

		public static void SetAbilityItem(string advanceKey, int level, GameObject itemObj, bool coloredStat)
		{
			GunGameData.PlayerAdvanceDataT advData = Gun.GameData.PlayerAdvanceData.GetAdvanceData(advanceKey, LMath.Max(1, level));
			SetLabel(itemObj, "Title_Label", Gun.String.AdvanceName(advanceKey));
			SetSprite(itemObj, "Icon", "Icon_" + advanceKey);
			SetSprite(itemObj, "Icon/Background", "Background_Icon" + (level <= 0 ? string.Empty : "_" + level));
			if (level == 0 && !coloredStat)
			{
				advData = null;
			}

			string colorString = coloredStat ? "32FF00" : "ffffff";
			string[] statList = StatHelper.GetStatList(advData, colorString);
			// Only the first stat line is shown for an advance.
			SetLabel(itemObj, "Ability_Label", statList[0]);
			SetProgress(itemObj, level, Gun.GameData.PlayerAdvanceData.GetMaxUpgrade(advanceKey));
		}

		void SetButtonsForSelectedAbility()
		{
			string advKey = mSelectedAdvanceKey;
			if (advKey.IsEmpty())
			{
				return;
			}

			// 버튼
			GameObject itemObj = mAbilityItem[advKey];
			mAbilityScroll.EnsureVisible(itemObj);

			int advLevel = Gun.Account.GetPlayerAdvanceLevel(advKey);
			var nextAdvData = Gun.GameData.PlayerAdvanceData.GetAdvanceData(advKey, advLevel+1);

			GameObject upgradeObj = mAbilityButtons[0];
			GameObject maxObj = mAbilityButtons[1];
			GameObject shopObj = mAbilityButtons[2];

			// With an owned shape at advance level 2: if level 3 exists, Upgrade is shown,
			// otherwise Max. An unowned shape shows only Shop, and an owned shape at level 0 with
			// no level 1 entry shows nothing.
			bool showUpgrade = mAbilityCharInven && (nextAdvData != null);
			bool showMax = mAbilityCharInven && (nextAdvData == null) && (advLevel > 0);
			bool showShop = !mAbilityCharInven;

			upgradeObj.SetActive(showUpgrade);
			if (showUpgrade)
			{
				SetPriceLabel(upgradeObj, "Icon_Gold/Gold_Label", nextAdvData.price);
			}
			maxObj.SetActive(showMax);
			shopObj.SetActive(showShop);
		}

		void OnSelectAdvanceButton(string advanceKey)
		{
			// Re-tapping the selected advance does nothing; there is no equip step for abilities.
			if (mSelectedAdvanceKey != advanceKey)
			{
				Gun.Assets.UISound1.Play();

				mSelectedAdvanceKey = advanceKey;
				RefreshAbilityScroll(true);
			}
		}

		void OnUpgradeAdvanceButton()
		{
			string advKey = mSelectedAdvanceKey;

			int currAdvLevel = Gun.Account.GetPlayerAdvanceLevel(advKey);
			// A first purchase skips the popup and the gold check here, because SendBuyAdvance
			// does its own checks.
			if (currAdvLevel == 0)
			{
				SendBuyAdvance();
				return;
			}

			int nextAdvLevel = currAdvLevel+1;

			var nextAdvanceData = Gun.GameData.PlayerAdvanceData.GetAdvanceData(advKey, nextAdvLevel);
			if (nextAdvanceData == null) { return; }

			if (Gun.Account.TotalGold < nextAdvanceData.price)
			{
				OnBuyGunError(2, null);
				return;
			}

			Gun.Assets.UISound1.Play();
			var upgradePopup = Gun.UIManager.AddLayer<GunUpgradePopupUI>("Upgrade_Popup");
			upgradePopup.ShowAdvanceUpgradePopup(advKey, () => SendBuyAdvance());
		}

		void SendBuyAdvance()
		{
			string advKey = mSelectedAdvanceKey;

			int currAdvLevel = Gun.Account.GetPlayerAdvanceLevel(advKey);
			int nextAdvLevel = currAdvLevel+1;

			int maxCount = Gun.GameData.PlayerAdvanceData.GetMaxUpgrade(advKey);
			// Stops once the next level would exceed the configured maximum.
			if (nextAdvLevel > maxCount) { return; }

			// 골드 베이스
			var nextAdvanceData = Gun.GameData.PlayerAdvanceData.GetAdvanceData(advKey, nextAdvLevel);
			if (Gun.Account.TotalGold < nextAdvanceData.price)
			{
				OnBuyAdvanceError(2, null);
				return;
			}
			
			C_BuyAdvance pkt = new C_BuyAdvance();
			pkt.AdvanceId = GunGameData.MergeKeyLevel(advKey, nextAdvLevel);

			Gun.UIManager.BlockUI();
			// No userData is needed, because the success handler refreshes everything through
			// ShowTab.
			Gun.ServerComm.Send<S_BuyAdvance>("BuyAdvance", pkt, OnBuyAdvanceSuccess, OnBuyAdvanceError);
		}

		void OnBuyAdvanceSuccess(S_BuyAdvance pkt, object userData)
		{
			Gun.UIManager.UnblockUI();

			GunAudioAsset.Play("UI/Sound_UI_Button_Upgrade");
			Gun.Account.UpdateWithEvent(pkt.Account);
			// ShowTab runs after the account update so levels, prices and buttons reflect the new
			// advance.
			ShowTab(mTab);
		}

		void OnBuyAdvanceError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();

			Gun.Assets.BuzzSound.Play();
		}

		// Account Information ------------------
		void RefreshAccountInfo()
		{
			GameObject infoObj = gameObject.FindChild("Character_Info");
			GunRankingModeUI.SetAccountStat(infoObj, Gun.Account, mEquipment);
		}

		void ChangePlayerShape(int dir, string nextShape)
		{
			// Shape changes are ignored outside the Ability tab, so mAbilityCharInven and the
			// equipment shape keep their last values there.
			if (mTab != Tab.Ability) { return; }

			if (nextShape != null)
			{
				GunGameData.ShapeDataT invenShape = Gun.Account.GetInvenShapeData(nextShape);
				bool isInven = (invenShape != null);
				mAbilityCharInven = isInven;

				if (!isInven)
				{
					// Points the shop at the unowned shape so the Shop button opens on it.
					GunShopUI.SetPreferredItemByAsset(nextShape);
				}

				SetButtonsForSelectedAbility();

				gameObject.FindChild("Character_Model/Lock").SetActive(!isInven);
				// Unowned shapes are still placed in mEquipment so their stats can be previewed,
				// but only owned shapes are saved as the recent shape.
				mEquipment.ShapeData = Gun.GameData.PlayerData[nextShape];
				RefreshAccountInfo();

				if (isInven && nextShape != Gun.LocalData.RecentShapeId)
				{
					Gun.LocalData.RecentShapeId = nextShape;
					Gun.LocalData.Save();
				}

				mModelViewer.SetPlayerOnList(nextShape, mEquipment.GunData);
			}
		}

		void OnGoldClick()
		{
			// The gold counter opens the shop preselected on the first of these two items not yet
			// purchased, or with no preselection when both are owned.
			if (!Gun.Account.AlreadyPurchased("gold_1"))
			{
				GunShopUI.SetPreferredItemById("gold_1");
			}
			else if (!Gun.Account.AlreadyPurchased("muffler_1"))
			{
				GunShopUI.SetPreferredItemById("muffler_1");
			}
			else
			{
				GunShopUI.SetPreferredItemById(null);
			}

			Gun.Assets.UISound1.Play();
			Gun.UIManager.AddLayer<GunShopUI>("Shop");
		}
	}
}
