/*
 * Static helpers over the Facebook Unity SDK for initialization, login, profile and friend
 * queries, app invites and screenshot sharing. Login and Invite run Init first when needed, so
 * callers may use them before the SDK is ready. Graph API responses are parsed from raw JSON into
 * the nested structs below, whose field names must match the response keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IxriVo;
using Facebook.Unity;
using System.Linq;

namespace GunStrider
{
	public class GunFacebook
	{
		// for invitable list sort
		class FBUserList
		{
			public struct PagingT
			{
				public string previous;
				public string next;
			}

			public List<FBUserInfo> data;
			public PagingT paging;
		}
		struct FBUserInfo
		{
			public struct PictureT
			{
				public struct DataT
				{
					public string url;
				}
				public DataT data;
			}

			public string id;
			public string name;
			public PictureT picture;
		}

		public static void Init(System.Action callback)
		{
			if (FB.IsInitialized)
			{
				callback();
				return;
			}
			FB.Init(() =>
			{
				callback();
			});
		}

		public static void Login(System.Action<bool> onResult)
		{
			if (!FB.IsInitialized)
			{
				// Re-enters Login after initialization, which then takes the logged-in path or the
				// login-dialog path.
				Init(() => { Login(onResult); });
				return;
			}

			if (FB.IsLoggedIn)
			{
				onResult(true);
				return;
			}

			FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" , "email" }, response =>
			{
				// The result is taken from FB.IsLoggedIn after the dialog, not from the response
				// object.
				onResult(FB.IsLoggedIn);
			});
		}

		public static bool IsLogin
		{
			get { return FB.IsInitialized && FB.IsLoggedIn;  }
		}
		public static bool IsInitialized { get { return FB.IsInitialized; } }

		public static void Logout()
		{
			FB.LogOut();
		}

		public static void GetUserInfo(System.Action<string, string, string> callback)
		{
			FB.API("me?fields=picture,name,id", HttpMethod.GET, ret =>
			{
				if (ret.RawResult.IsValid())
				{
					FBUserInfo info = ret.RawResult.FromJson<FBUserInfo>();
					// The id is returned merged with PlatformId.kFB, the same form GetFriends
					// returns.
					string platformUserId = PlatformId.Merge(PlatformId.kFB, info.id);
					callback(platformUserId, info.name, info.picture.data.url);
				}
				else
				{
					callback(null, null, null);
				}
			});
		}

		public static void GetFriends(System.Action<List<string>> callback)
		{
			List<FBUserInfo> list = new List<FBUserInfo>();
			ProcessFriends("me/friends?fields=id", list, callback);
		}

		static void ProcessFriends(string query, List<FBUserInfo> result, System.Action<List<string>> callback)
		{
			FB.API(query, HttpMethod.GET, ret =>
			{
				// An invalid response ends paging and returns whatever has been collected so far.
				var data = ret.RawResult.IsValid() ? ret.RawResult.FromJson<FBUserList>() : null;
				if (data!=null)
				{
					if (data.data!=null && data.data.Count>0)
					{
						result.AddRange(data.data);
					}
					// The next-page URL is used directly as the next query. Pages accumulate into
					// the same list until no valid cursor remains, and then the callback runs once
					// with all the ids.
					string cursor = data.paging.next;
					if(cursor.IsValid())
					{
						ProcessFriends(cursor, result, callback);
						return;
					}
				}
				callback(result.Select(x =>
				{
					return PlatformId.Merge(PlatformId.kFB, x.id);
				}).ToList());
			});
		}

		public static void Invite()
		{
			Init(() =>
			{
				string appLinkUrl = "https://fb.me/YOUR_APP_LINK_ID";
				string previewImageUrl = "http://studio.example/image/facebook_invite.png";
				FB.Mobile.AppInvite(new System.Uri(appLinkUrl), new System.Uri(previewImageUrl), null);
			});
		}

		public static void Share()
		{
			Gun.Context.StartCoroutine(_TakeScreenShotAndShare());
		}
		static IEnumerator _TakeScreenShotAndShare()
		{
			// Waiting for the end of the frame lets ReadPixels capture the fully rendered screen.
			yield return new WaitForEndOfFrame();
			int width = Screen.width;
			int height = Screen.height;

			Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
			tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			tex.Apply();

			// Facebook에 공유하기
			UM_ShareUtility.FacebookShare("GunStrider", tex);

			GunDebug.Log("Share");
		}
	}


}
