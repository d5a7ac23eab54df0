/*
 * Wraps the iOS StoreKit manager behind IGunInAppPurchase and turns its static events into
 * one-shot callbacks. The constructor subscribes the handlers and registers every non-Ads shop
 * item. Init must succeed before ListProducts, Purchase or Restore do any work; until then they
 * answer null. Purchase and Restore share the transaction event. The pending fields
 * (mPurchaseCallback, mRestoreItems, mRestoreComplete) decide whether a completed transaction
 * feeds a purchase or the restore list, and each gate refuses a new request while another is
 * pending.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Pattern;
using SA.Common.Models;
using IxriVo;

namespace GunStrider
{
	class AppStoreIAP : IGunInAppPurchase
	{
		bool mConnected = false;
		System.Action<bool> mInitCallback;
		System.Action<IAPPurchaseResult> mPurchaseCallback;
		string mPurchaseServerKey;
		List<IAPPurchaseResult> mRestoreItems;
		System.Action<List<IAPPurchaseResult>> mRestoreComplete;

		public AppStoreIAP()
		{
			IOSInAppPurchaseManager.OnStoreKitInitComplete += Callback_OnInitialized;
			IOSInAppPurchaseManager.OnTransactionComplete += Callback_OnPurchase;
			IOSInAppPurchaseManager.OnRestoreComplete += Callback_OnRestoreComplete;

			foreach(var item in Gun.GameData.ShopData)
			{
				if (item.Value.type == ShopItemType.Ads)
					continue;

				Singleton<IOSInAppPurchaseManager>.Instance.AddProductId(item.Key);
			}
		}

		public StoreType Store { get { return StoreType.AppleAppStore; } }

		public void Init(System.Action<bool> callback)
		{
			if(mConnected)
			{
				callback(true);
				return;
			}
			// While an init is pending, a second call returns without storing its callback, so
			// only the first caller is answered.
			if(mInitCallback!=null)
			{
				return;
			}

			mInitCallback = callback;
			Singleton<IOSInAppPurchaseManager>.Instance.LoadStore(false);
		}

		void Callback_OnInitialized(Result result)
		{
			GunDebug.Log("AppStore Init : {0}", result.IsSucceeded);

			mConnected = result.IsSucceeded;
			mInitCallback(result.IsSucceeded);

			mInitCallback = null;
		}

		//---------------------------------------------------------------------

		public void ListProducts(System.Action<List<IAPProductData>> callback)
		{
			if (!mConnected)
			{
				callback(null);
				return;
			}
			// Reads the manager's already loaded product list, so the callback runs synchronously.
			var templates = Singleton<IOSInAppPurchaseManager>.Instance.Products;
			var list = templates.Select(x =>
			{
				IAPProductData d = new IAPProductData();
				d.productId = x.Id;
				d.price = x.LocalizedPrice;
				d.priceCode = x.CurrencyCode;
				d.priceAmount = x.Price;
				return d;
			}).ToList();

			callback(list);
		}

		public void Purchase(string productId, string payload, System.Action<IAPPurchaseResult> callback)
		{
			if(!mConnected || mPurchaseCallback!=null)
			{
				callback(null);
				return;
			}

			mPurchaseCallback = callback;
			// StoreKit results carry no payload, so it is held here and attached to the result in
			// Callback_OnPurchase.
			mPurchaseServerKey = payload;

			Singleton<IOSInAppPurchaseManager>.Instance.BuyProduct(productId);
		}

		IAPPurchaseResult CreatePurchaseResult(IOSStoreKitResult result)
		{
			IAPPurchaseResult d = new IAPPurchaseResult();

			d.productId = result.ProductIdentifier;
			d.receipt = result.Receipt;
			d.orderId = result.TransactionIdentifier;
			d.serverKey = null;
			d.restored = result.State == InAppPurchaseState.Restored;

			return d;
		}

		void Callback_OnPurchase(IOSStoreKitResult result)
		{
			if (result.State == InAppPurchaseState.Purchased || result.State == InAppPurchaseState.Restored)
			{
				// A completed transaction counts as a restore only when no purchase is waiting and
				// a restore list exists. A Restored-state transaction that arrives during a
				// purchase goes to the purchase callback instead.
				bool isResotre = (mPurchaseCallback == null && mRestoreItems!=null);

				GunDebug.Log("AppStore purchase{2} : {0}, receipt={1}", result.State, result.Receipt.SubstringSafe(0,20), isResotre?" (restore)":string.Empty);

				IAPPurchaseResult d = CreatePurchaseResult(result);
				if(isResotre)
				{
					mRestoreItems.Add(d);
				}
				else if (mPurchaseCallback != null)
				{
					d.serverKey = mPurchaseServerKey;
					mPurchaseCallback(d);
				}
			}
			else
			{
				GunDebug.Log("AppStore purchase : {0}", result.State);
				if(mPurchaseCallback!=null)
				{
					mPurchaseCallback(null);
				}
			}
			// Cleared after every transaction event, so the next Purchase is accepted once any
			// result has arrived.
			mPurchaseCallback = null;
			mPurchaseServerKey = null;
		}

		public void Restore(System.Action<List<IAPPurchaseResult>> callback)
		{
			// A restore is refused while another restore or a purchase is pending, because both
			// share the transaction event.
			if(!mConnected || mRestoreItems!=null || mPurchaseCallback !=null || mRestoreComplete!=null)
			{
				callback(null);
				return;
			}

			mRestoreItems = new List<IAPPurchaseResult>();
			mRestoreComplete = callback;

			Singleton<IOSInAppPurchaseManager>.Instance.RestorePurchases();
		}

		void Callback_OnRestoreComplete(IOSStoreKitRestoreResult result)
		{
			if(result.IsSucceeded)
			{
				mRestoreComplete(mRestoreItems);
			}
			else
			{
				mRestoreComplete(null);
			}
			// Clearing mRestoreItems ends restore routing, so later transactions take the purchase
			// path again.
			mPurchaseCallback = null;
			mRestoreComplete = null;
			mRestoreItems = null;
		}

		public void Consume(string productId, System.Action<bool> callback)
		{
			// Nothing is consumed through this store; callers always get false.
			callback(false);
		}

	}
}
