using UnityEngine;
using System.Collections.Generic;
using SA.Common.Pattern;
using SA.Common.Models;
using IxriVo;

namespace GunStrider
{
	public class GunPlatform
	{
		public GunPlatform()
		{
		}

		public static GunPlatform Create()
		{
			GunDebug.Log("GunPlatform.Create");

			#if UNITY_ANDROID
				return new GunGooglePlay();
			#elif UNITY_IOS
				return new GunAppStore();
			#else
				return new GunPlatform();
			#endif
		}

		//-----------------------------------------------------------------------------

		public virtual void Init()
		{
		}

		public virtual bool BypassLogin(bool lastLoginFailed)
		{
			return false;
		}
		public virtual void Login(System.Action<bool> callback)
		{
			callback(false);
		}

		public virtual void GetAuthCode(System.Action<string> callback)
		{
			callback(null);
		}

		public virtual bool IsLogin { get { return false; } }
		public virtual void Logout() { }

		public virtual PlatformUserInfo UserInfo
		{
			get { return new PlatformUserInfo(); }
		}

		public virtual void LoadFriends(System.Action<List<string>> callback)
		{
			callback(null);
		}

		public virtual IGunInAppPurchase InAppPurchase
		{
			get { return null; }
		}

		//---------------------------------------------------------------------------
		public virtual void OpenAppPage()
		{
			
		}

		public virtual void LoadAchievements(System.Action<Dictionary<string, bool>> callback)
		{
			callback(null);
		}

		public virtual void ReportAchievement(string achievementId, int percentage)
		{
			
		}
	}


	public class PlatformUserInfo
	{
		public UserInfo UserInfo
		{
			get { return new UserInfo() { Name = Name, Thumbnail = Thumbnail }; }
		}
		public string Id;
		public string Name;
		public string Thumbnail;
	}

	public class IAPProductData
	{
		public string productId;
		public string price;
		public string priceCode;
		public float priceAmount;
	}

	public class IAPPurchaseResult
	{
		public string productId;
		public string orderId;
		public string receipt;
		public string serverKey;
		public bool restored;
	}

}
