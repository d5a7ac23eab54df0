/*
 * Adapts the Android billing client to IGunInAppPurchase by mapping its static result events back
 * to the one callback stored for each pending request. The constructor subscribes the handlers and
 * registers every non-Ads shop item. Init connects and, on success, enables listing, purchase and
 * consume, each of which refuses a second request while one is pending. Those three are
 * asynchronous and are answered from the matching event handler, while Restore reads the client's
 * cached inventory and answers at once.
 */
using UnityEngine;
using System.Collections.Generic;
using SA.Common.Pattern;
using SA.Common.Models;
using IxriVo;
using System.Linq;

namespace GunStrider
{
	class GooglePlayIAP : IGunInAppPurchase
	{
		const string IAP_Key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

		bool mConnected = false;
		System.Action<bool> mInitCallback;
		System.Action<List<IAPProductData>> mListCallback;
		System.Action<IAPPurchaseResult> mPurchaseCallback;
		System.Action<bool> mConsumeCallback;

		public GooglePlayIAP()
		{
			AndroidInAppPurchaseManager.ActionBillingSetupFinished += Callback_OnInitialized;
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += Callback_OnListProducts;
			AndroidInAppPurchaseManager.ActionProductPurchased += Callback_OnPurchase;
			AndroidInAppPurchaseManager.ActionProductConsumed += Callback_OnConsume;

			foreach(var item in Gun.GameData.ShopData)
			{
				if (item.Value.type == ShopItemType.Ads)
					continue;

				AndroidInAppPurchaseManager.Client.AddProduct(item.Key);
			}
		}

		public StoreType Store { get { return StoreType.GooglePlayStore; } }

		public void Init(System.Action<bool> callback)
		{
			if(mConnected)
			{
				callback(true);
				return;
			}
			if(mInitCallback!=null)
			{
				// A call made while the connection is pending is answered with it.
				mInitCallback += callback;
				return;
			}

			mInitCallback = callback;
			AndroidInAppPurchaseManager.Client.Connect(IAP_Key);
		}

		void Callback_OnInitialized(BillingResult result)
		{
			// Every callback combined while the connection was pending gets the same result. The
			// slot is then cleared, so an Init after a failure connects again.
			mConnected = result.IsSuccess;
			mInitCallback(result.IsSuccess);
			mInitCallback = null;
		}

		//---------------------------------------------------------------------

		public void ListProducts(System.Action<List<IAPProductData>> callback)
		{
			if(!mConnected || mListCallback!=null)
			{
				callback(null);
				return;
			}

			mListCallback = callback;
			AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
		}

		void Callback_OnListProducts(BillingResult result)
		{
			if(result.IsSuccess)
			{
				// Product details are read from the client's Inventory rather than from the event
				// argument.
				var inventory = AndroidInAppPurchaseManager.Client.Inventory;
				var list = inventory.Products.Select(x =>
				{
					IAPProductData d = new IAPProductData();
					d.productId = x.SKU;
					d.price = x.LocalizedPrice;
					d.priceAmount = x.Price;
					d.priceCode = x.PriceCurrencyCode;
					return d;
				}).ToList();

				mListCallback(list);
			}
			else
			{
				mListCallback(null);
			}
			mListCallback = null;
		}

		public void Purchase(string productId, string payload, System.Action<IAPPurchaseResult> callback)
		{
			if(!mConnected || mPurchaseCallback!=null)
			{
				callback(null);
				return;
			}

			mPurchaseCallback = callback;
			// Unlike the App Store path, the payload goes to the store with the order, and
			// serverKey is later read from DeveloperPayload in CreatePurchaseResult.
			AndroidInAppPurchaseManager.Client.Purchase(productId, payload);
		}

		IAPPurchaseResult CreatePurchaseResult(GooglePurchaseTemplate result, bool restored)
		{
			IAPPurchaseResult d = new IAPPurchaseResult();

			d.productId = result.SKU;
			d.receipt = result.Token;
			d.orderId = result.OrderId;
			d.serverKey = result.DeveloperPayload;
			d.restored = restored;
			return d;
		}

		void Callback_OnPurchase(BillingResult result)
		{
			if (result.IsSuccess)
			{
				IAPPurchaseResult d = CreatePurchaseResult(result.Purchase, false);
				// A result with a valid token but an empty order id gets a generated id,
				// "TestOrder_" plus LRandom.RandNumberString(10), so such a purchase still carries
				// an orderId.
				if (d.receipt.IsValid() && d.orderId.IsEmpty())
				{
					d.orderId = "TestOrder_" + LRandom.RandNumberString(10);
				}
				mPurchaseCallback(d);
			}
			else
			{
				mPurchaseCallback(null);
			}
			mPurchaseCallback = null;
		}

		public void Consume(string productId, System.Action<bool> callback)
		{
			// Consume is refused unless the inventory shows the product as purchased, and also
			// when not connected or when another consume is pending.
			if (!mConnected || mConsumeCallback!=null || (!AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(productId)))
			{
				callback(false);
				return;
			}

			mConsumeCallback = callback;
			AndroidInAppPurchaseManager.Client.Consume(productId);
		}

		void Callback_OnConsume(BillingResult result)
		{
			mConsumeCallback(result.IsSuccess);
			mConsumeCallback = null;
		}

		public void Restore(System.Action<List<IAPPurchaseResult>> callback)
		{
			// Unlike the other requests, this waits for no event and answers synchronously from
			// the cached inventory. It is refused while a purchase is pending or when the client
			// or its inventory is null.
			if (!mConnected || mPurchaseCallback != null || AndroidInAppPurchaseManager.Client == null || AndroidInAppPurchaseManager.Client.Inventory == null)
			{
				callback(null);
				return;
			}

			// 컨슘안한 항목은 purchase에 남아 있음. Consume 안했으면 lose product(no record of) 에러 나옴.
			var purchases = AndroidInAppPurchaseManager.Client.Inventory.Purchases;
			var list = purchases.Select(x =>
			{
				// Every cached purchase is reported with restored set to true.
				return CreatePurchaseResult(x, true);
			}).ToList();

			callback(list);

		}

	}
}
