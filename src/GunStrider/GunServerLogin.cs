/*
 * Signs in to the game server and allows only one attempt at a time, tracked by the static
 * mActiveLogin. A login either skips the platform sign-in or waits for it, then sends a Login
 * request with whatever platform identity it got. The success handler applies the session keys,
 * account, datasheet and clock in order. Any exception there goes to the error handler, which
 * clears mActiveLogin and passes the code to GunNetworkHandler before the caller's error callback
 * runs.
 */
using UnityEngine;
using System;
using IxriVo;

namespace GunStrider
{
	public class GunServerLogin
	{
		static GunServerLogin mActiveLogin;

		Action<S_Login> mOnSuccess;
		Action<int> mOnError;

		public static bool StartLogin(Action<S_Login> onSuccess, Action<int> onError)
		{
			// A second call while a login is running fails at once and calls onError with 2.
			if (mActiveLogin != null)
			{
				if (onError != null)
				{
					onError(2);
				}
				return false;
			}

			var login = new GunServerLogin();
			login.mOnSuccess = onSuccess;
			login.mOnError = onError;
			mActiveLogin = login;
			mActiveLogin.StartLogin();
			return true;
		}

		void StartLogin()
		{
			if (Gun.Platform.BypassLogin(Gun.LocalData.LastPlatformLoginFailed))
			{
				SendLoginPacket(null);
			}
			else
			{
				Gun.Platform.Login(OnPlatformLogin);
			}
		}

		void OnPlatformLogin(bool success)
		{
			// The stored outcome is what StartLogin passes to BypassLogin on the next attempt.
			Gun.LocalData.LastPlatformLoginFailed = !success;

			if (success)
			{
				SendLoginPacket(Gun.Platform.UserInfo);
			}
			else
			{
				SendLoginPacket(null);
			}
		}

		void SendLoginPacket(PlatformUserInfo platformUser)
		{
			var req = new C_Login();
			req.PlatformId = platformUser == null ? null : platformUser.Id;
			req.PlatformName = platformUser == null ? null : UserNameValidator.Validate(platformUser.Name);
			req.AccountId = Gun.LocalData.AccountId;
			req.ClientVersion = GunVersion.Number;
			req.DatasheetHash2 = Gun.CachedDatasheet == null ? string.Empty : Gun.CachedDatasheet.Hash2;

			req.LastRankingStageId = StageId.Ranking(Gun.LocalData.RecentRankingDifficulty);

			req.Locale = GunSystemInfo.Locale;
			req.DeviceInfo = GunSystemInfo.DeviceInfo;

			Gun.UIManager.BlockUI(-150f);
			Gun.ServerComm.ResetSession();
			Gun.ServerComm.Send<S_Login>(
				"Login", req,
				OnLoginSuccess, OnLoginError
				);
		}

		void OnLoginSuccess(S_Login pkt, object userData)
		{
			try
			{
				Gun.UIManager.UnblockUI();
				Gun.ServerComm.SetLoginData(pkt.SessionId, pkt.CipherKey);
				SetAccountId(pkt);
				LoadDatasheet(pkt.Datasheet);
				Gun.UserGuide.OnLogin(pkt.Account);
				Gun.Account.UpdateWithEvent(pkt.Account);
				Gun.LocalData.Save();
				LDateTime.SyncTo(pkt.ServerNow);
				GunDevPanel.Inst.SetActive(pkt.Token == 123);

				if (pkt.RankingData != null)
				{
					GunRankingModeUI.SetLeaderBoardData(pkt.RankingData);
				}

				mOnSuccess(pkt);
				mActiveLogin = null;
			}
			catch
			{
				// Any exception above, including a missing or unparsable datasheet, ends here as
				// ERR_UNKNOWN.
				OnLoginError((int)ResponseError.ERR_UNKNOWN, null);
			}
		}

		void OnLoginError(int error, object userData)
		{
			// Cleared before the error callback runs, so that callback can start a new login.
			mActiveLogin = null;
			Gun.UIManager.UnblockUI();

			// mOnError runs only from the continuation that HandleError invokes.
			GunNetworkHandler.HandleError(error, delegate() {
				if (mOnError != null)
					mOnError(error);
			});
		}

		static void SetAccountId(S_Login pkt)
		{
			string newId = pkt.Account.Id;
			// If the stored account id differs from the new one, all local data is replaced with a
			// fresh GunLocalData, so the old account's settings do not carry over.
			if (Gun.LocalData.AccountId.IsValid() && Gun.LocalData.AccountId != newId)
			{
				Gun.LocalData = new GunLocalData();
			}
			Gun.LocalData.AccountId = newId;

			// Server bit flags are copied in only while the local Valid flag is off. After that,
			// the local flags are kept.
			if (LocalBitFlags.Valid.IsOff())
			{
				Gun.LocalData.BitFlags = pkt.Account.BitFlags;
				LocalBitFlags.Valid.Set(true);
			}
		}

		void LoadDatasheet(S_Datasheet serverData)
		{
			var cached = Gun.CachedDatasheet;
			// The server sheet wins when nothing is cached or its Hash2 differs. With a cache and
			// no server sheet, or a matching hash, the cached sheet is used. With neither sheet,
			// the method throws.
			bool isLatest = cached == null ||
				(serverData != null && serverData.Hash2 != cached.Hash2);
			var data = isLatest ? serverData : cached;
			if (data == null)
			{
				throw new Exception("No datasheet!");
			}

			Gun.GameData = LJson.FromJson<GunGameData>(data.GameData);
			if (Gun.GameData == null)
			{
				throw new Exception("Data json error!");
			}

			if (isLatest)
			{
				GunDebug.Log("Datasheet Updated.");
				Gun.CachedDatasheet = data;
				GunUtil.SaveCachedDatasheet(data);
				Gun.String.SetStringTable(data.StringTable);
				Gun.UIManager.ReapplyLocalization();
			}
		}
	}
}
