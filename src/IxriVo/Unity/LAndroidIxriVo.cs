/*
 * Binds the Unity side to the plugin's Java class on Android. Init must run once before CallStatic
 * or GetLocale, which throw otherwise.
 */
using System;
using UnityEngine;

namespace IxriVo.Unity
{
	public class LAndroidIxriVo
	{
		public static bool bInitialized;

		private static AndroidJavaClass mIxriVoClass;

		public static void Init()
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				throw new Exception("This is not a Android");
			}

			using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				// The plugin's init receives the current Unity activity. bInitialized is set only
				// after that call returns, so a failed call leaves the class unusable.
				AndroidJavaObject activityObj = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
				mIxriVoClass = new AndroidJavaClass("com.brariren.ixrivo.IxriVo");
				mIxriVoClass.CallStatic("init", activityObj);
			}

			bInitialized = true;
		}

		internal static T CallStatic<T>(string method, params object[] args)
		{
			
			if (!bInitialized)
			{
				throw new Exception("LAndroidIxriVo is not initialized.");
			}
			return mIxriVoClass.CallStatic<T>(method, args);
		}

		internal static string GetLocale()
		{
			if (!bInitialized)
			{
				throw new Exception("LAndroidIxriVo is not initialized.");
			}
			return mIxriVoClass.CallStatic<string>("getLocale");
		}
	}
}
