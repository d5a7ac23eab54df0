/*
 * Google Play implementation of GunPlatform, using Play Games Services for login, friends and
 * achievements and GooglePlayIAP for billing. Init must run first, because it activates Play Games
 * and caches the local user that Login, UserInfo and LoadFriends use. Player and friend ids are
 * prefixed through PlatformId.Merge with kGPG.
 */
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using SA.Common.Pattern;
using SA.Common.Models;
using IxriVo;

namespace GunStrider
{
	public class GunGooglePlay : GunPlatform
	{
		GooglePlayGames.PlayGamesLocalUser mLocalUser;
		GooglePlayIAP mIAP;

		public GunGooglePlay()
		{
		}

		//-----------------------------------------------------------------------------

		public override void Init()
		{
			PlayGamesPlatform.Activate();
			mLocalUser = (PlayGamesLocalUser)Social.localUser;
			
			Singleton<GoogleCloudMessageService>.Instance.Init();
		}

		public override bool BypassLogin(bool lastLoginFailed)
		{
			// A bypass is requested exactly when the previous login attempt failed.
			return lastLoginFailed;
		}
		public override void Login(System.Action<bool> onResult)
		{
			// onResult(Bool isSucceed)

			if (IsLogin)
			{
				onResult(true);
				return;
			}
			mLocalUser.Authenticate(ret =>
			{
				onResult(ret);
			});

		}

		public override void GetAuthCode(System.Action<string> callback)
		{
			// When not signed in, this returns without invoking the callback.
			if(!IsLogin)
			{
				return;
			}

			PlayGamesPlatform.Instance.GetServerAuthCode((status, code) =>
			{
				GunDebug.Log("GetServerAuthCode : {0}/{1}", status, code);
				callback(code);
			});
		}

		public override bool IsLogin
		{
			get { return PlayGamesPlatform.Instance.IsAuthenticated(); }
		}
		public override void Logout()
		{
			PlayGamesPlatform.Instance.SignOut();
		}

		public override PlatformUserInfo UserInfo
		{
			get
			{
				PlatformUserInfo info = new PlatformUserInfo();
				info.Id = PlatformId.Merge(PlatformId.kGPG, mLocalUser.id);
				info.Name = mLocalUser.userName;
				info.Thumbnail = mLocalUser.AvatarURL;
				return info;
			}
		}

		public override void LoadFriends(System.Action<List<string>> callback)
		{
			mLocalUser.LoadFriends(ret =>
			{
				List<string> list = new List<string>();
				// A failed load still answers with an empty list, not null.
				if(ret)
				{
					foreach(var x in mLocalUser.friends)
					{
						list.Add(PlatformId.Merge(PlatformId.kGPG, x.id));
					}
				}
				callback(list);
			});
		}

		public override IGunInAppPurchase InAppPurchase
		{
			get
			{
				// Created once and reused, because the GooglePlayIAP constructor subscribes to
				// static billing events and registers products.
				if (mIAP == null)
					mIAP = new GooglePlayIAP();

				return mIAP;
			}
		}

		//---------------------------------------------------------------------------
		public override void OpenAppPage()
		{
			//App Store 페이지 이동
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + App.APP_BUNDLE_ID);
		}

		public override void LoadAchievements(System.Action<Dictionary<string, bool>> callback)
		{
			// Without sign-in no callback is made; a null list from Play Games is passed on as
			// null.
			if (!IsLogin)
				return;
			PlayGamesPlatform.Instance.LoadAchievements(list =>
			{
				if (list == null)
				{
					callback(null);
					return;
				}
				var data = new Dictionary<string, bool>();
				foreach(var item in list)
				{
					data[item.id] = item.completed;
				}
				callback(data);
			});
		}

		public override void ReportAchievement(string achievementId, int percentage)
		{
			if (!IsLogin)
				return;

			// The progress result is ignored.
			PlayGamesPlatform.Instance.ReportProgress(
				achievementId,
			percentage,
			(bool success) =>
			{
			});
		}
	}
}
