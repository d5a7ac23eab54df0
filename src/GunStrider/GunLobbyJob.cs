/*
 * Runs the lobby entry tasks as one coroutine: after a 1 s delay it loads store prices, preloads
 * assets and registers a push id. Then, once per LDateTime.DateNum value, it updates Facebook info
 * and, on Google Play, restores purchases. Facebook data is gathered through nested async calls
 * that end in callback(null, null) on any failure. Push registration sends the provider and device
 * id to the server and stores the returned id. Restoring turns the store's purchase list into a
 * queue in mRestorePurchases and sends one purchase request at a time, moving on after the reward
 * popup closes or the error handler continues.
 */
using IxriVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GunStrider
{
	public class GunLobbyJob
	{
		public static void Do()
		{
			Gun.Context.StartCoroutine(DoRoutine());
		}

		static IEnumerator DoRoutine()
		{
			yield return new WaitForSeconds(1);
			
			GunShopUI.LoadStorePrices();
			GunAssetPreloader.Preload();
			RegisterPushId();
			yield return new WaitForSeconds(0.1f);
			
			int todayNum = LDateTime.DateNum;
			// Do only once per day (when user enter the game)
			if(todayNum != Gun.LocalData.LastLobbyJobDate)
			{
				// The date is saved before the day's tasks start, so they are not retried that day
				// even if they fail.
				Gun.LocalData.LastLobbyJobDate = todayNum;
				Gun.LocalData.Save();

				UpdateFacebookInfo();
				
				// Restore purchases if android
				if(Gun.Platform.InAppPurchase.Store == StoreType.GooglePlayStore)
				{
					yield return new WaitForSeconds(1);
					Gun.Platform.InAppPurchase.Init(
						delegate(bool ret)
						{
							if(ret)
								RestorePurchases();
						});
				}
			}
		}

		public static void CollectFacebookSocialInfo(Action<string, SocialInfo> callback)
		{
			if(Gun.LocalData.FacebookLoggedIn == false)
			{
				callback(null, null);
				return;
			}
			
			GunFacebook.Init(delegate()
			{
				if(GunFacebook.IsLogin == false)
				{
					callback(null, null);
					return;
				}
				
				GunFacebook.GetUserInfo(delegate(string id, string name, string thumbnail)
				{
					if(id.IsValid() == false)
					{
						callback(null, null);
						return;
					}
					
					SocialInfo socialInfo = new SocialInfo();
					
					GunDebug.Log("Facebook Info : {0} / {1}", id, name);
					// The name is only logged; the SocialInfo carries the thumbnail and friend
					// list, and the id is passed separately.
					socialInfo.Thumbnail = thumbnail;
					
					GunFacebook.GetFriends(delegate(List<string> friends)
					{
						GunDebug.Log("FB Friends : #{0}", friends.Count);
						
						socialInfo.Friends = friends;
						callback(id, socialInfo);
					});
				});
			});
		}

		static void UpdateFacebookInfo()
		{
			CollectFacebookSocialInfo(
				delegate(string fbid, SocialInfo socialInfo)
				{
					if(socialInfo == null)
						return;
					
					var pkt = new C_SocialInfo()
					{
						SocialInfo = socialInfo,
					};
					
					Gun.ServerComm.Send<S_SocialInfo>("SocialInfo", pkt, null);
				});
		}
	
		public static void RegisterPushId()
		{
			// Registers only when no push id is stored; the handler is added once however often this runs.
			if(Gun.Account.PushId.IsEmpty())
			{
				UTNotifications.Manager.Instance.OnSendRegistrationId -= OnPushIdLoadResult;
				UTNotifications.Manager.Instance.OnSendRegistrationId += OnPushIdLoadResult;
				GunDebug.Log("Registering push id");
				UTNotifications.Manager.Instance.Initialize(false);
			}
		}

		private static void OnPushIdLoadResult(string providerName, string deviceId)
		{
			GunDebug.Log("OnPushIdLoadResult: {0} {1}", providerName, deviceId);
		
			// An invalid deviceId sends nothing, leaving PushId empty so the next RegisterPushId
			// call tries again.
			if(deviceId.IsValid())
			{
				var pkt = new C_RegPush() { Id = providerName + "_" + deviceId };
				Gun.ServerComm.Send<S_RegPush>("RegPush", pkt, delegate(S_RegPush ret, object ud)
				{
					Gun.Account.PushId = ret.RegId;
				});
			}
		}
	
		private static List<IAPPurchaseResult> mRestorePurchases;

		public static void RestorePurchases()
		{
			// already restoring
			if(mRestorePurchases != null)
				return;

			Gun.Platform.InAppPurchase.Restore(OnRestorePurchaseComplete);
		}
	
		private static void OnRestorePurchaseComplete(List<IAPPurchaseResult> purchases)
		{
			if(purchases == null || purchases.Count == 0)
				return;
		
			// Purchases the account already owns are dropped: 3 restored with 1 owned leaves 2
			// queued. If all are owned, ProcessRestore at once sets the queue back to null.
			mRestorePurchases = purchases.Where(x => Gun.Account.AlreadyPurchased(x.productId) == false).ToList();
			ProcessRestore();
		}

		private static void ProcessRestore()
		{
			// Reaching an empty queue resets mRestorePurchases to null, which lets
			// RestorePurchases start again.
			if(mRestorePurchases.Count == 0)
			{
				mRestorePurchases = null;
				return;
			}

			var item = mRestorePurchases[0];
			mRestorePurchases.RemoveAt(0);

			var pkt = new C_Purchase()
			{
				Store = Gun.Platform.InAppPurchase.Store,
				ProductId = item.productId,
				ServerKey = item.serverKey,
				OrderId = item.orderId,
				Receipt = item.receipt,
				Restore = item.restored,
			};
			// The UI is blocked for each request and unblocked in both the success and the error
			// handler.
			Gun.UIManager.BlockUI();
			// productId travels as userData, which both handlers cast back to string.
			Gun.ServerComm.Send<S_Purchase>("Purchase", pkt, ProcessRestoreSuccess, ProcessRestoreError, item.productId);
		}

		private static void ProcessRestoreSuccess(S_Purchase pkt, object userData)
		{
			Gun.UIManager.UnblockUI();

			string productId = (string)userData;
			GunDebug.Log("ProcessRestore Succeeded : {0}", productId);

			Gun.Account.UpdateWithEvent(pkt.Account);

			var popup = GunPopupUI.Show(GunPopupUI.PopupType.Reward);
			popup.SetReward(GunPopupUI.RewardType.Shop, productId);
			popup.OnClose = delegate()
			{
				ProcessRestore();
			};
		}

		private static void ProcessRestoreError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();

			GunDebug.Log("ProcessRestore Error : {0} : {1}", (string)userData, error);

			GunNetworkHandler.HandleError(error, () => ProcessRestore());
		}
	}
}
