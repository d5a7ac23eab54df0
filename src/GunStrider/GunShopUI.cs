/*
 * Lists the shop's items in a scroll view, shows the selected item in a 3D model viewer and a
 * detail panel, and runs store and ad-reward purchases. Store prices load statically: platform
 * init, then the product list fills a static cache, then the open shop layer is found and
 * refreshed. A paid purchase goes buy button, server PurchasePrepare, store dialog with the server
 * key, then server Purchase with the receipt, and ends in a reward popup. An ad item instead plays
 * a video and sends Purchase directly. mPurchasingProductId marks a purchase in flight, blocks a
 * second one, and is cleared when a flow ends in success or error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxriVo;
using UnityEngine;

namespace GunStrider {

//------------------------------------------------
// Shop UI
//------------------------------------------------
public class GunShopUI : GunUIBase {

	/// <summary>
	/// Shown in place of a price whenever the store has returned no data for a product.
	/// </summary>
	private const string EmptyPriceString = "-";

	IGunInAppPurchase mIAP;
	
	GunScrollView mScroll;
	/// <summary>
	/// Product id to row object; stays null until the first RefreshScroll builds the rows.
	/// </summary>
	Dictionary<string, GameObject> mItem;
	string mSelectedId;
	/// <summary>
	/// Static so the selection survives closing and reopening the layer; the SetPreferredItem
	/// methods also write it before the shop opens.
	/// </summary>
	static string mLastSelectedId;
	
	GunModelViewer mModelViewer;

	GameObject mAdsItemObj;
	/// <summary>
	/// Parsed from the Ads item's data field and added to Account.AdShownTime, so it shares the
	/// units of LDateTime.Now.
	/// </summary>
	int mAdsCoolTime;
	
	/// <summary>
	/// Tells the next ShowSelectedItem to force the model viewer to reload, then it is reset there.
	/// </summary>
	private bool mForceRefreshModel;

	/// <summary>
	/// Shared by every instance and filled by OnIAPListProducts; an id that is missing here means
	/// its price is shown as "-".
	/// </summary>
	private static Dictionary<string,IAPProductData> mIAPProducts = new Dictionary<string, IAPProductData>();
	
	string mPurchasingProductId;

	/// <summary>
	/// Set on every buy tap, including taps on already purchased items.
	/// </summary>
	public static string LastPurchasingProductId;

	//------------------------------------------------
	// Life Cycle
	//------------------------------------------------
	void Start () {
		// Can be null on first open; RefreshScroll then picks the first non-Ads item.
		mSelectedId = mLastSelectedId;

		ButtonAction("Navigation/Back", ()=>this.OnBackButton());

		mScroll = new GunScrollView(gameObject, "ScrollView");
		
		mModelViewer = new GunModelViewer(gameObject.FindChild("ModelViewer"));
		mModelViewer.GunHeight = 100;
	
		RefreshScroll();
		
		// The rows are drawn first with cached prices or "-", and the price list callback redraws
		// them once prices arrive.
		LoadStorePrices();
	}

	public static void LoadStorePrices() {
		Gun.Platform.InAppPurchase.Init(OnIAPInit);
	}

	void OnEnable() {
		StartCoroutine(CheckCoolTime());
	}
	
	public override void LocalizeDynamic() {
		RefreshScroll();
	}

	public override void Close(bool immediate = false) {
		mModelViewer.Clear();
		base.Close(immediate);
	}

	public override void OnAccountUpdated(GunAccount prevAccount) {
		RefreshScroll();
		mModelViewer.SetAccountName(Gun.Account.UserInfo.Name);
	}
	
	//------------------------------------------------
	// Shop List Scrollview
	//------------------------------------------------
	public void RefreshScroll(bool selectionOnly=false) {
		var shopData = Gun.GameData.ShopData;
		
		if (mItem==null) {
			// Rows follow listOrder, and mSelectedId falls back to the first non-Ads row in that
			// order, so at least one non-Ads item must exist.
			var orderedItems = shopData.OrderBy(x=>x.Value.listOrder).ToArray();
			mItem = new Dictionary<string,GameObject>();
			
			mScroll.Add(orderedItems, (index, data, itemObj)=> {
				var productId = data.Key;
				
				GunClickable.SetAction(itemObj, "Background", ()=>OnSelectButton(productId));
				mItem[productId] = itemObj;
			});
			
			if (mSelectedId == null)
				mSelectedId = orderedItems.First(x=>x.Value.type != ShopItemType.Ads).Key;
		}

		// With selectionOnly the labels are left as they are, and only the highlight, the detail
		// panel and the model are updated.
		foreach (var pair in mItem) {
			if (selectionOnly == false)
				SetShopItem(pair.Key, pair.Value);
			SetSelectionState(pair.Key, pair.Value);
		}
	}

	public void SetShopItem(string productId, GameObject itemObj) {
		var shopData = Gun.GameData.ShopData[productId];

		// Index 0 shows the "Product" child and index 1 the "Ads" child of the row.
		var radio = new GunRadioUI(itemObj, new string[] { "Product", "Ads" });
		var isReward = shopData.type == ShopItemType.Ads;
		if (isReward) {
			var productObj = radio.Change(1);
			SetLabel(productObj, "Icon/Reward/Label", shopData.bonusGold.ToCommaString());
			// Only this row gets the cool-time overlay; with several Ads rows, the last one set is
			// kept.
			mAdsItemObj = productObj;
			mAdsCoolTime = int.Parse(shopData.data);

			SetAdsItemCoolTime();
		}
		else {
			var productObj = radio.Change(0);

			SetLabel(productObj, "Title_Label", Gun.String.ShopItem(productId, "Title"));
			SetLabel(productObj, "SubTitle_Label", Gun.String.ShopItem(productId, "SubTitle"));

			SetSprite(productObj, "Icon", "Icon_Shop_" + productId);

			IAPProductData iapProductData;
			// The sold-out mark is only updated once the store price is known.
			if (mIAPProducts.TryGetValue(productId, out iapProductData)) {
				productObj.FindChild("Icon_SoldOut")
					.SetActive(Gun.Account.AlreadyPurchased(productId));

				SetLabel(productObj, "Price/Label", iapProductData.price);
			}
			else {
				SetLabel(productObj, "Price/Label", EmptyPriceString);
			}
		}
	}
	
	void SetSelectionState(string productId, GameObject itemObj) {
		var selected = mSelectedId == productId;
		itemObj.FindChild("Select").SetActive(selected);
		
		if (selected) {
			ShowSelectedItem(productId);
			mScroll.EnsureVisible(itemObj);
		}
	}
	
	void OnSelectButton(string productId) {
		var shopData = Gun.GameData.ShopData[productId];
		
		// Ads rows never become the selection; a tap starts the ad right away.
		if (shopData.type == ShopItemType.Ads) {
			Gun.Assets.UISound1.Play();
			ShowAds(productId);
		}
		else {
			// Tapping the already selected item does nothing.
			if (mSelectedId != productId) {
				mSelectedId = productId;
				mLastSelectedId = mSelectedId;
				
				Gun.Assets.UISound1.Play();
				
				mForceRefreshModel = true;
				RefreshScroll(true);
			}
		}
	}
	
	void ShowSelectedItem(string productId) {
		ShowItemDetails(productId);

		var shopData = Gun.GameData.ShopData[productId];
		// What data holds depends on the type: a shape id, a gun id, or an asset key under "ETC/".
		// The Muffler preview uses the last played shape, or "PC_Male" if there is none.
		switch (shopData.type) {
			case ShopItemType.PC:
				var shapeId = shopData.data;
				mModelViewer.SetPlayer(shapeId, -1, Gun.Account.GetInvenGunData(Gun.LocalData.RecentGunKey, true), mForceRefreshModel);
				break;
			case ShopItemType.Gun:
				var gunId = shopData.data;
				mModelViewer.SetGun(gunId, 1, -1);
				break;
			case ShopItemType.Muffler:
				var playerId = Gun.LocalData.RecentShapeId;
				if (playerId.IsEmpty())
					playerId = "PC_Male";

				mModelViewer.SetPlayer(playerId, -1, Gun.Account.GetInvenGunData(Gun.LocalData.RecentGunKey, true), mForceRefreshModel);
				mModelViewer.CurrentPlayer.EnableMuffler(true);
				break;
			case ShopItemType.Gold:
				string goldKey = shopData.data;
				mModelViewer.SetEtcAsset("ETC/" + goldKey, -1);
				break;
		}
		
		mForceRefreshModel = false;
	}

	void ShowItemDetails(string productId) {
		IAPProductData iapProductData;
		mIAPProducts.TryGetValue(productId, out iapProductData);

		var itemInfo = gameObject.FindChild("Item_Info");

		SetLabel(itemInfo, "Item_Title/Title_Label", Gun.String.ShopItem(productId, "Title"));
		SetLabel(itemInfo, "Item_Title/SubTitle_Label", Gun.String.ShopItem(productId, "SubTitle"));
		SetLabel(itemInfo, "Ability/AbilityTitle_Label", Gun.String.ShopItem(productId, "Ability"));
		SetLabel(itemInfo, "Description_Label", Gun.String.ShopItem(productId, "DescTitle"));
		SetLabel(itemInfo, "Description_Label/Label", Gun.String.ShopItem(productId, "Desc"));
		SetLabel(itemInfo, "Button/Price/Label", iapProductData == null ? EmptyPriceString : iapProductData.price);

		var alreadyPurchased = Gun.Account.AlreadyPurchased(productId);
		// Already purchased items keep their price label, but the buy button is disabled.
		itemInfo.FindChild<UIButton>("Button").isEnabled = !alreadyPurchased;
		ButtonAction(itemInfo, "Button", ()=>OnBuyButton(productId));
	}
	
	//------------------------------------------------
	// Cash Shop
	//------------------------------------------------
	static void OnIAPInit(bool success) {
		// If init fails, prices stay "-" and the sold-out marks are not updated.
		if (success)
			Gun.Platform.InAppPurchase.ListProducts(OnIAPListProducts);
	}

	private static void OnIAPListProducts(List<IAPProductData> list) {
		if (list == null)
			return;
		
		foreach (var iapProductData in list) {
			// A later list overwrites entries that have the same productId.
			mIAPProducts[iapProductData.productId] = iapProductData;
		}

		var shopUI = Gun.UIManager.GetLayer<GunShopUI>();
		if (shopUI != null)
			shopUI.RefreshScroll();
	}

	void OnBuyButton(string productId) {
		LastPurchasingProductId = productId;
		
		if (Gun.Account.AlreadyPurchased(productId)) {
			// Goes through the error handler with code 0, which shows no message: the UI is
			// unblocked and the buzz plays.
			OnPurchasePrepareError(0, null);
			return;
		}

		// A second tap while a purchase is in flight is ignored.
		if (mPurchasingProductId != null)
			return;

		GunAudioAsset.Play("UI/Sound_UI_Button_Buy");
		
		mPurchasingProductId = productId;
			
		var pkt = new C_PurchasePrepare();
		pkt.ProductId = productId;

		// Input stays blocked across the prepare request, the store dialog and the final Purchase
		// request; each end path unblocks it.
		Gun.UIManager.BlockUI(0f);
		Gun.ServerComm.Send<S_PurchasePrepare>("PurchasePrepare", pkt, OnPurchasePrepareSuccess, OnPurchasePrepareError);
	}

	void OnPurchasePrepareSuccess(S_PurchasePrepare pkt, object userData) {
		Gun.Platform.InAppPurchase.Purchase(mPurchasingProductId, pkt.ServerKey, OnPurchaseDialogResult);
	}
	
	void OnPurchasePrepareError(int error, object userData) {
		mPurchasingProductId = null;
		
		Gun.UIManager.UnblockUI();
		Gun.Assets.BuzzSound.Play();
		GunNetworkHandler.HandleError(error);
	}

	void OnPurchaseDialogResult (IAPPurchaseResult result) {
		// A missing result, a result for another product or an invalid receipt ends the flow
		// quietly, with no error message.
		if (result==null || result.productId!=mPurchasingProductId || result.receipt.IsValid()==false) {
			Gun.UIManager.UnblockUI();
			mPurchasingProductId = null;
			return;
		}
		
		GunDebug.Log("OnPurchaseDialogResult OK");
		
		var pkt = new C_Purchase();
		pkt.Store = Gun.Platform.InAppPurchase.Store;
		pkt.ProductId = result.productId;
		pkt.OrderId = result.orderId;
		pkt.ServerKey = result.serverKey;
		pkt.Receipt = result.receipt;
		pkt.Restore = result.restored;

		// At this point the product's store data must already be in the cache, because its price
		// string goes to the server.
		var iapProductData = mIAPProducts[pkt.ProductId];
		pkt.Price = iapProductData.price;

		Gun.UIManager.BlockUI(0f);
		Gun.ServerComm.Send<S_Purchase>("Purchase", pkt, OnPurchaseSuccess, OnPurchaseError, pkt);
	}

	void OnPurchaseSuccess(S_Purchase pkt, object userData) {
		Gun.UIManager.UnblockUI();
		
		GunDebug.Log("Purchase Succeeded : {0}", mPurchasingProductId);

		Gun.Account.UpdateWithEvent(pkt.Account);

		// The id is read before mPurchasingProductId is cleared at the end.
		var productId = mPurchasingProductId;
		var shopData = Gun.GameData.ShopData[productId];
		
		var isReward = shopData.type == ShopItemType.Ads;

		// An ad reward shows the gold amount the server granted; any other product shows the
		// product itself.
		if (isReward) {
			var rewardPopup = GunPopupUI.Show(GunPopupUI.PopupType.Reward);
			rewardPopup.SetReward(GunPopupUI.RewardType.Gold, pkt.BonusGold.ToString());
		} else {
			var rewardPopup = GunPopupUI.Show(GunPopupUI.PopupType.Reward);
			rewardPopup.SetReward(GunPopupUI.RewardType.Shop, mPurchasingProductId);

			// 트래킹 : 구글/Firebase에 유료 구입/가격 알림
			IAPProductData iapProductData;
			if (mIAPProducts.TryGetValue(productId, out iapProductData) && iapProductData != null)
				GunEventTracking.TrackPurchasement(productId, iapProductData.priceCode, iapProductData.priceAmount);

			// 총기 구입시 자동 장착
			if (shopData.type == ShopItemType.Gun) {
				// GetLayer gives null when the upgrade layer is not open, and the gun is then not
				// equipped.
				var upgradeUI = Gun.UIManager.GetLayer<GunUpgradeUI>();
				if (upgradeUI != null)
					upgradeUI.EquipGun(shopData.data);
			}

			// PC 구입시 자동장착
			if (shopData.type == ShopItemType.PC) {
				// Saved as the recent shape, so the next stage start uses the bought character.
				Gun.LocalData.RecentShapeId = shopData.data;
				Gun.LocalData.Save();
			}
		}
		
		mPurchasingProductId = null;
	}
	
	void OnPurchaseError(int error, object userData) {
		Gun.UIManager.UnblockUI();

		GunDebug.Log("Purchase Error : {0}", mPurchasingProductId);

		mPurchasingProductId = null;
		GunNetworkHandler.HandleError(error);
	}
	
	void ShowAds(string productId) {
		if (mPurchasingProductId != null)
			return;

		// Example: AdShownTime 1000, cool time 300, now 1200 gives 100 left, so no ad plays; at
		// now 1301 it gives -1 and the ad plays.
		var timeLeft = Gun.Account.AdShownTime + mAdsCoolTime - LDateTime.Now;
		if (timeLeft < 0) {
			// The lobby music fades out over one second during the ad and fades back in
			// afterwards, whether or not the ad finished.
			Gun.MainUI.LobbyBgm.Fade(1f, 0f);
		
			GunAdvertisement.StartAds(AdvertiseZone.shop_ads, (bool ret) => {
				if (ret) {
					mPurchasingProductId = productId;
					Gun.UIManager.BlockUI(0f);
					// An ad reward sends only the ProductId, with no receipt or price.
					var pkt = new C_Purchase { ProductId = productId };
					Gun.ServerComm.Send<S_Purchase>("Purchase", pkt, OnPurchaseSuccess, OnPurchaseError, pkt);
				}
				
				Gun.MainUI.LobbyBgm.Fade(1f, 1f);
			});
		}
	}
	
	IEnumerator CheckCoolTime() {
		// Ticks once per second until Unity stops the coroutine; OnEnable starts it again.
		while (true) {
			SetAdsItemCoolTime();
			yield return new WaitForSeconds(1f);
		}
	}
	
	void SetAdsItemCoolTime() {
		if (mAdsItemObj == null)
			return;
	
		var timeLeft = Gun.Account.AdShownTime + mAdsCoolTime - LDateTime.Now;
		mAdsItemObj.FindChild("CoolTime").SetActive(timeLeft > 0);
		
		if (timeLeft > 0)
			SetLabel(mAdsItemObj, "CoolTime/Time_Label", LDateTime.TimeStr(timeLeft));
	}
	
	//------------------------------------------------
	// Misc
	//------------------------------------------------
	public static void SetPreferredItemByAsset(string asset) {
		// Every item is scanned, so if several items share the asset, the last one wins.
		foreach (var pair in Gun.GameData.ShopData) {
			if (pair.Value.data == asset)
				mLastSelectedId = pair.Value.productId;
		}
	}
	
	public static void SetPreferredItemById(string productId) {
		mLastSelectedId = productId;
	}
	
}

} // namespace GunStrider
