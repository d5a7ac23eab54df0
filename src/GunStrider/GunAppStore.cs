/*
 * Adapts GunPlatform to GameCenterManager. Init subscribes to its auth and achievement events.
 * Login and LoadAchievements each store one pending callback, and the matching event handler
 * invokes it once and then clears it. Init must run before those calls, or the handlers are not
 * attached and the stored callbacks are never invoked. UserInfo and ReportAchievement do nothing
 * useful until the player is authenticated, and the purchase object is created on first access and
 * then reused.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GunStrider
{
	public class GunAppStore : GunPlatform
	{
		/// <summary>
		/// Set only while a GameCenterManager.Init started by Login is outstanding.
		/// </summary>
		System.Action<bool> mLoginCallback;
		AppStoreIAP mIAP;
		System.Action<Dictionary<string, bool>> mLoadAchievementCallback;

		public override void Init()
		{
			GameCenterManager.OnAuthFinished += OnAuthFinished;
			GameCenterManager.OnAchievementsLoaded += OnAchievementsLoaded;
		}

		void OnAuthFinished(SA.Common.Models.Result result)
		{
			GunDebug.Log("AppStore OnAuthFinished : {0}", result.IsSucceeded);
			if (mLoginCallback != null)
			{
				mLoginCallback(result.IsSucceeded);
				// Cleared after one use so a later auth event cannot call the same caller twice.
				mLoginCallback = null;
			}
		}

		public override void Login(System.Action<bool> onResult)
		{
			// An already authenticated player gets true at once, with no new auth round-trip.
			if(IsLogin)
			{
				onResult(true);
			}
			else
			{
				mLoginCallback = onResult;
				GameCenterManager.Init();
			}
		}

		public override bool IsLogin
		{
			get { return GameCenterManager.IsPlayerAuthenticated; }
		}

		public override void Logout()
		{
			GunDebug.Log("try to logout AppStore");
		}

		public override PlatformUserInfo UserInfo
		{
			get
			{
				if(!IsLogin) { return null; }

				PlatformUserInfo info = new PlatformUserInfo();
				info.Id = PlatformId.Merge(PlatformType.AppStore, GameCenterManager.Player.Id);
				info.Name = GameCenterManager.Player.Alias;
				info.Thumbnail = null;
				GunDebug.Log("AppStore UserInfo : {0}/{1}", info.Id, info.Name);
				return info;
			}
		}

		public override IGunInAppPurchase InAppPurchase
		{
			get
			{
				if(mIAP == null)
				{
					mIAP = new AppStoreIAP();
				}
				return mIAP;
			}
		}

		public override void OpenAppPage()
		{
			IOSNativeUtility.RedirectToAppStoreRatingPage();
		}

		public override void LoadAchievements(System.Action<Dictionary<string, bool>> callback)
		{
			// A non-null callback means a load is in flight, so an overlapping request gets null
			// straight away instead of replacing the first callback.
			if(mLoadAchievementCallback != null)
			{
				callback(null);
				return;
			}
			mLoadAchievementCallback = callback;
			GameCenterManager.LoadAchievements();
		}

		void OnAchievementsLoaded(SA.Common.Models.Result obj)
		{
			GunDebug.Log("OnAchievementsLoaded : {0}", obj.IsSucceeded);
			if (mLoadAchievementCallback != null)
			{
				if(obj.IsSucceeded)
				{
					Dictionary<string, bool> achiev = new Dictionary<string, bool>();
					foreach (GK_AchievementTemplate a in GameCenterManager.Achievements)
					{
						// Progress counts as complete from 99.999 upward, so a float such as
						// 99.9995 still reads as unlocked.
						achiev[a.Id] = a.Progress >= 99.999f;
					}
					mLoadAchievementCallback(achiev);
				}
				else
				{
					mLoadAchievementCallback(null);
				}
				// Cleared after both the success and failure branches, which lets the next
				// LoadAchievements call proceed.
				mLoadAchievementCallback = null;
			}
		}

		public override void ReportAchievement(string achievementId, int percentage)
		{
			if(!IsLogin) { return; }

			GameCenterManager.SubmitAchievement((float)percentage, achievementId, true);
		}
	}
}
