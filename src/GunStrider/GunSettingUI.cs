/*
 * Runs the settings popup, whose GunRadioUI switches between the main panel (0), name change (1)
 * and the language list (2). The sound, BGM and push toggles write local bit flags at once. Close
 * saves local data and syncs the flags to the server only if the push toggle ended up changed. A
 * new name is validated, trimmed and checked against a word list before a Rename request is sent.
 * Facebook and store-platform linking share mPlatformBusy, which blocks a second link or unlink
 * while one is in progress.
 */
using System;
using System.Linq;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunSettingUI : GunUIBase
	{
		/// <summary>
		/// Checkbox row whose callback runs after mValue flips, so the callback reads the new
		/// Value. Changed compares against the value given at construction, so toggling twice
		/// counts as no change.
		/// </summary>
		class Toggle
		{
			GameObject mCheck;
			bool mValue;
			bool mInitValue;
			Action mSetCallback;

			public Toggle(GameObject parent, string path, bool initValue, Action callback = null)
			{
				mCheck = parent.FindChild(path + "/CheckBox/Icon_Check");
				ButtonAction(parent, path + "/Label", delegate() {
					OnCheckButton();
				});
				mValue = mInitValue = initValue;
				mCheck.SetActive(mInitValue);
				mSetCallback = callback;
			}

			public bool Value
			{
				get { return mValue; }
			}

			public bool Changed
			{
				get { return (mValue != mInitValue); }
			}

			void OnCheckButton()
			{
				mValue = !mValue;
				if (mValue)
				{
					Gun.Assets.UISound1.Play();
				}
				else
				{
					Gun.Assets.UISound2.Play();
				}
				mCheck.SetActive(mValue);
				if (mSetCallback != null)
				{
					mSetCallback();
				}
			}
		}

		GunRadioUI mRadio;
		Toggle mSoundToggle;
		Toggle mBgmToggle;
		Toggle mPushToggle;

		UIInput mNameInput;
		GunScrollView mLanguageScroll;
		bool mPlatformBusy;
		bool mNameMode;
		static string[] mFobbidenWords;

		public void SetNameMode()
		{
			// Only Start reads this flag, so it must be set before Start runs for the popup to
			// open on the name panel.
			mNameMode = true;
		}

		void Start()
		{
			SetLabel(gameObject, "Setting/Version_Label", GunVersion.Name);
			GunClickable.SetAction(gameObject, "Setting/Version_Label", delegate() {
				GunDevPanel.Inst.OnVersionClick();
			});

			GunClickable.SetAction(gameObject, "Modal", delegate() {
				OnCloseButton();
			});
			mRadio = new GunRadioUI(
				gameObject,
				"Setting",
				"Change_Name",
				"Select_Language");
			mSoundToggle = new Toggle(
				gameObject,
				"Setting/Sound_Effect",
				LocalBitFlags.NoSound.IsOff(),
				OnSoundToggle);
			mBgmToggle = new Toggle(
				gameObject,
				"Setting/BGM",
				LocalBitFlags.NoBgm.IsOff(),
				OnBgmToggle);
			mPushToggle = new Toggle(
				gameObject,
				"Setting/Push",
				LocalBitFlags.NoPush.IsOff(),
				OnPushToggle);
			ButtonAction("Setting/Language/Background", delegate() {
				OnLanguageButton();
			});
			ButtonAction("Setting/Change_Name/Background", delegate() {
				OnNameButton();
			});
			ButtonAction("Setting/Credit/Background", delegate() {
				OnCreditButton();
			});
			ButtonAction("Setting/Link_Device/Background", delegate() {
				OnLinkDeviceButton();
			});
			ButtonAction("Setting/RePurchased/Background", delegate() {
				OnRestorePurchaseButton();
			});
			ButtonAction("Setting/FanPage/Background", delegate() {
				OnFanPageButton();
			});
			ButtonAction("Setting/Facebook/Background", delegate() {
				OnFacebookButton();
			});
			ButtonAction("Setting/Google/Background", delegate() {
				OnPlatformButton();
			});
			ButtonAction("Setting/Apple/Background", delegate() {
				OnPlatformButton();
			});
			// Both platform buttons start hidden. UpdatePlatformButtonStatus then shows the one
			// that matches the current platform.
			gameObject.FindChild("Setting/Google").SetActive(false);
			gameObject.FindChild("Setting/Apple").SetActive(false);
			UpdatePlatformButtonStatus();

			ButtonAction("Change_Name/Button", delegate() {
				OnChangeNameButton();
			});
			mNameInput = mRadio[1].FindChild<UIInput>("Text_Box/Text_Label");
			mNameInput.onSubmit.Add(new EventDelegate(delegate() {
				OnChangeNameButton();
			}));
			mNameInput.onChange.Add(new EventDelegate(delegate() {
				OnChangeNameText();
			}));

			SetLanguageSprite(gameObject, "Setting/Language/Icon_Country", Gun.String.CurrentLang);

			// Applied once on open, so a rename that was already used leaves the button disabled.
			OnAccountUpdated(null);
			if (mNameMode)
			{
				OnNameButton(false);
				Panel.depth = 400;
			}
			else {
				mRadio.Change(0);
			}

			// The Link Device button is always disabled here, and its handler only buzzes.
			gameObject.FindChild<UIButton>("Setting/Link_Device/Background").isEnabled = false;
		}

		public override void OnAccountUpdated(GunAccount prevAccount)
		{
			// This only ever disables the button; nothing in this class turns it back on.
			if (Gun.Account.HaveNameChanged())
			{
				gameObject.FindChild<UIButton>("Setting/Change_Name/Background").isEnabled = false;
			}
		}

		public override bool FullScreenUI
		{
			get { return false; }
		}

		public override void Close(bool immediate = false)
		{
			// Flags are saved on every Close, before the base class closes the popup.
			SaveChanges();
			base.Close(immediate);
		}

		void OnCloseButton()
		{
			// In name mode, or on the main panel, closing leaves the popup. From another sub-panel
			// it only returns to the main panel.
			if (mRadio.ActiveIndex == 0 || mNameMode)
			{
				OnBackButton();
			}
			else
			{
				Gun.Assets.UISound2.Play();
				mRadio.Change(0);
			}
		}

		void OnSoundToggle()
		{
			// The flag stores the opposite of the toggle, so a checked toggle means the NoSound
			// flag is off.
			LocalBitFlags.NoSound.Set(!mSoundToggle.Value);
		}

		void OnBgmToggle()
		{
			LocalBitFlags.NoBgm.Set(!mBgmToggle.Value);
			Gun.MainUI.SetBgm(mBgmToggle.Value);
		}

		void OnPushToggle()
		{
			LocalBitFlags.NoPush.Set(!mPushToggle.Value);
		}

		void SaveChanges()
		{
			Gun.LocalData.Save();
			// Sound and BGM flags are saved only locally. Push is also sent to the server, but
			// only when its final value differs from its value at open.
			if (mPushToggle.Changed)
			{
				LocalBitFlagsExt.SyncToServer();
			}
		}

		void OnNameButton(bool playSound = true)
		{
			if (playSound) Gun.Assets.UISound1.Play();
			mRadio.Change(1);
			// Pre-fills the current name and selects all of it on focus, so typing replaces it.
			mNameInput.value = Gun.Account.UserInfo.Name;
			mNameInput.selectAllTextOnFocus = true;
		}

		void OnChangeNameText()
		{
			bool invalid;
			// Each edit rewrites the field with the validated text and buzzes when the validator
			// reports a problem.
			mNameInput.value = UserNameValidator.Validate(mNameInput.value, out invalid);
			if (invalid)
			{
				Gun.Assets.BuzzSound.Play();
			}
		}

		bool CheckFobbidenWords(string name)
		{
			// The word list is loaded once into a static array shared by all instances. If the
			// asset is missing, every name passes and loading is retried on the next check.
			if (mFobbidenWords == null)
			{
				if (Gun.Assets.FobbidenWords == null)
				{
					return false;
				}
				// Only CRLF separates entries, and empty entries are dropped, so "ab\r\n\r\ncd"
				// gives "ab" and "cd". Text with bare LF breaks would become a single entry.
				mFobbidenWords = Gun.Assets.FobbidenWords.text.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
			}
			// Only the name is lowercased, so a listed word containing capitals can never match. A
			// match is any substring, not a whole word.
			string lowerName = name.ToLower();
			foreach (var word in mFobbidenWords)
			{
				if (lowerName.Contains(word))
				{
					return true;
				}
			}
			return false;
		}

		void OnChangeNameButton()
		{
			// Validation runs before Trim, so surrounding spaces neither make the name differ from
			// the current one nor count toward its length.
			var newName = UserNameValidator.Validate(mNameInput.value).Trim();
			// An unchanged or empty name sends no request, but the click sound still plays.
			if (newName.Length > 0 && newName != Gun.Account.UserInfo.Name)
			{
				if (CheckFobbidenWords(newName))
				{
					Gun.Assets.BuzzSound.Play();
					GunPopupUI.MsgBox(Gun.String.Get("Rename_FobbidenName"));
					return;
				}
				// The UI stays blocked until OnRenameSuccess or OnRenameError unblocks it.
				Gun.UIManager.BlockUI(0);
				var pkt = new C_Rename { NewName = newName };
				Gun.ServerComm.Send<S_Rename>(
					"Rename", pkt,
					OnRenameSuccess, OnRenameError
					);
			}
			Gun.Assets.UISound1.Play();
		}

		void OnRenameSuccess(S_Rename pkt, object userData)
		{
			Gun.UIManager.UnblockUI();
			// The stored name comes from the reply, not from the input field.
			Gun.Account.UserInfo.Name = pkt.NewName;
			Gun.Account.SetNameChanged();
			GunAccountEvents.FireLocalUpdate();
			// Through OnCloseButton, name mode closes the popup; otherwise the view returns to the
			// main panel.
			OnCloseButton();
		}

		void OnRenameError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();
			Gun.Assets.BuzzSound.Play();
			// Codes that GunNetworkHandler handles stop here. Of the rest, only code 2 gets its
			// own message, and other codes show nothing beyond the buzz.
			if (GunNetworkHandler.HandleError(error))
			{
				return;
			}
			else if (error == 2)
			{
				GunPopupUI.MsgBox(Gun.String.Get("Rename_ExistingName"));
			}
		}

		void OnLanguageButton()
		{
			Gun.Assets.UISound1.Play();
			var panel = mRadio.Change(2);
			// The scroll view is built once and reused, and its items are cleared and rebuilt on
			// each visit.
			if (mLanguageScroll == null)
			{
				mLanguageScroll = new GunScrollView(panel, "ScrollView");
			}

			string[] langOrder = new string[]{Gun.String.CurrentLang, GunString.GetSystemLanguage(), "ENG", "ENG", "KOR", "JPN", "CHI"};
			// IndexOf gives -1 for a language missing from langOrder, and -1 cast to uint is the
			// largest value, so those languages sort last in their original order because OrderBy
			// is stable. Listed languages sort by their first position. For example, with current
			// JPN and system KOR the order is JPN, KOR, ENG, CHI, then the rest.
			string[] langCodes = Gun.String.Languages.OrderBy(x => (uint)Array.IndexOf(langOrder, x)).ToArray();
			mLanguageScroll.Clear();
			mLanguageScroll.Add(
				langCodes,
				(index, langCode, itemObj) => {
					SetLabel(itemObj, "Label", langCode);
					SetLanguageSprite(itemObj, "Icon_Country", langCode);
					ButtonAction(itemObj, "Background", delegate() {
						OnChangeLanguageButton(langCode);
					});
					// Languages without data are greyed out but still clickable; clicking one
					// makes OnChangeLanguageButton buzz.
					if (! Gun.String.HaveData(langCode))
					{
						itemObj.FindChild<UISprite>("Background").color = new Color(0.7f, 0.7f, 0.7f);
					}
				});
		}

		void SetLanguageSprite(GameObject item, string path, string langCode)
		{
			var sprite = item.FindChild<UISprite>(path);
			if (sprite != null)
			{
				sprite.spriteName = "Languege_" + langCode;
			}
		}

		void OnChangeLanguageButton(string lang)
		{
			if (Gun.String.HaveData(lang))
			{
				Gun.String.ChangeLanguage(lang);
				SetLanguageSprite(gameObject, "Setting/Language/Icon_Country", Gun.String.CurrentLang);
				Gun.Assets.UISound1.Play();
				mRadio.Change(0);
			}
			else
			{
				Gun.Assets.BuzzSound.Play();
			}
		}

		void OnCreditButton()
		{
			Gun.Assets.UISound1.Play();
			Gun.UIManager.AddLayer<GunCreditUI>("Credit");
		}

		void OnLinkDeviceButton()
		{
			Gun.Assets.BuzzSound.Play();
		}

		void UpdatePlatformButtonStatus(bool? facebook = null)
		{
			// Returns when the UI manager no longer treats this UI as valid. The method also runs
			// from login and Bind callbacks that may arrive later.
			if (! Gun.UIManager.IsValid(this))
			{
				return;
			}

			GunFacebook.Init(delegate {
				// An explicit facebook value overrides GunFacebook.IsLogin. Logout and a failed
				// login pass false.
				SetButtonConnected("Setting/Facebook", facebook ?? GunFacebook.IsLogin);
			});

			string platformName = (Gun.Platform is GunAppStore) ? "Apple" : "Google";
			if (platformName.IsValid())
			{
				var path = "Setting/" + platformName;
				gameObject.FindChild(path).SetActive(true);
				SetButtonConnected(path, Gun.Platform.IsLogin);
			}
		}

		void SetButtonConnected(string path, bool on)
		{
			var btn = gameObject.FindChild(path);
			btn.FindChild("On").SetActive(on);
			btn.FindChild("Off").SetActive(! on);
		}

		void OnFacebookButton()
		{
			// Before Facebook is initialized, a click does nothing, not even a sound.
			if (! GunFacebook.IsInitialized)
			{
				return;
			}
			if (mPlatformBusy)
			{
				Gun.Assets.BuzzSound.Play();
				return;
			}

			mPlatformBusy = true;
			if (GunFacebook.IsLogin)
			{
				GunFacebook.Logout();
				UpdatePlatformButtonStatus(false);
				Gun.LocalData.FacebookLoggedIn = false;
				Gun.LocalData.Save();
				mPlatformBusy = false;
			}
			else
			{
				// On success, mPlatformBusy stays set through social info collection and is
				// cleared by the Bind handlers that follow BindAccount.
				GunFacebook.Login(delegate(bool ret) {
					if (ret)
					{
						Gun.LocalData.FacebookLoggedIn = true;
						Gun.LocalData.LastLobbyJobDate = LDateTime.DateNum;
						Gun.LocalData.Save();
						GunLobbyJob.CollectFacebookSocialInfo(BindAccount);
					}
					else
					{
						UpdatePlatformButtonStatus(false);
						mPlatformBusy = false;
					}
				});
			}
		}

		void OnPlatformButton()
		{
			if (mPlatformBusy)
			{
				Gun.Assets.BuzzSound.Play();
				return;
			}

			mPlatformBusy = true;
			if (Gun.Platform.IsLogin)
			{
				Gun.Platform.Logout();
				UpdatePlatformButtonStatus();
				// Marks the platform sign-in as failed; the next GunServerLogin passes this to
				// BypassLogin.
				Gun.LocalData.LastPlatformLoginFailed = true;
				Gun.LocalData.Save();
				mPlatformBusy = false;
			}
			else
			{
				Gun.Platform.Login(delegate(bool ret) {
					if (ret)
					{
						Gun.LocalData.LastPlatformLoginFailed = false;
						Gun.LocalData.Save();
						BindAccount(Gun.Platform.UserInfo.Id, null);
					}
					else
					{
						UpdatePlatformButtonStatus();
						mPlatformBusy = false;
					}
				});
			}
		}

		void BindAccount(string platformId, SocialInfo socialInfo)
		{
			var pkt = new C_Bind
			{
				PlatformId = platformId,
				SocialInfo = socialInfo,
			};
			// The UI stays blocked until OnBindSuccess or OnBindError.
			Gun.UIManager.BlockUI(0);
			Gun.ServerComm.Send<S_Bind>(
				"Bind", pkt,
				OnBindSuccess, OnBindError
				);
		}

		void OnBindSuccess(S_Bind pkt, object userData)
		{
			Gun.UIManager.UnblockUI();
			// A reply without an Account leaves the local account as it is.
			if (pkt.Account != null)
			{
				Gun.Account.UpdateWithEvent(pkt.Account);
			}
			GunRankingModeUI.ResetUpdateTime();
			UpdatePlatformButtonStatus();
			mPlatformBusy = false;
		}

		void OnBindError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();
			// Error 1 from Bind needs a new login that restarts the lobby; mPlatformBusy is
			// cleared on this path only if that login fails.
			if (error == 1)
			{
				GunServerLogin.StartLogin(delegate(S_Login pkt) {
					GunDebug.Log("Login for E_Bind.LoginRequired");
					Gun.MainUI.StartLobby(false);
				}, delegate(int err) {
					UpdatePlatformButtonStatus();
					mPlatformBusy = false;
				});
				return;
			}

			Gun.Assets.BuzzSound.Play();
			UpdatePlatformButtonStatus();
			mPlatformBusy = false;
			GunNetworkHandler.HandleError(error);
		}

		void OnFanPageButton()
		{
			string url = Gun.GameData.MiscData.fanPage;
			// An empty configured fan page falls back to a fixed address.
			if (url.IsEmpty())
			{
				url = "https://fanpage.example/";
			}
			Application.OpenURL(url);

			// The achievement flag is requested only while the account lacks it, and the request
			// is sent without an error callback.
			if (! Gun.Account.AchieveMeasure.HaveFlag(AchievementCondition.FBLike))
			{
				var pkt = new C_AchieveFlag
				{
					Flag = AchievementCondition.FBLike,
				};
				Gun.ServerComm.Send<S_Achieve>(
					"AchieveFlag", pkt,
					OnAchieveSuccess, null
					);
			}
		}

		void OnAchieveSuccess(S_Achieve pkt, object userData)
		{
			if (pkt.Account != null)
			{
				Gun.Account.UpdateWithEvent(pkt.Account);
			}
		}

		void OnRestorePurchaseButton()
		{
			GunLobbyJob.RestorePurchases();
		}
	}
}
