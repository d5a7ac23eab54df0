/*
 * Runs first-time tutorial prompts and menu notification badges. UI hooks set badge objects from
 * LocalBitFlags and account data. Stage hooks set a one-shot flag, save local data and call
 * PauseAndGuide, which freezes the stage, queues message pages and shows a highlight with a text
 * box. The shared mResumeCondition, with mKillGuideEnemy and mChainGuide, decides what ends the
 * pause. OnTouchDown pages through the text and resumes on Touch. OnKillEnemy,
 * OnSkillShotOrBulletTime and OnChangeDifficulty resume for their own conditions. ResumeStage runs
 * a queued chained guide instead of unfreezing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriVo;
using UnityEngine;

namespace GunStrider {
	public class GunUserGuide {
		/// <summary>
		/// Viewport-space vertical offset that ShowGuideMessage puts between the highlight centre
		/// and the message box for top- and bottom-row pivots.
		/// </summary>
		const float HighlightRadius = 0.20833333f;

		/// <summary>
		/// Names the event that ends the current guide pause. PauseAndGuide resets it to Touch, and
		/// callers that need another condition assign it afterwards.
		/// </summary>
		enum ResumeCondition {
			Touch,
			Kill,
			SkillShot,
			BulletTime,
			ChangeDifficulty,
		}

		Transform mGuidePanel;
		/// <summary>
		/// Touches are ignored until 0.5 s after this time. ResumeStage sets it to
		/// DateTime.MinValue, which GuideRankingMode reads as "guide finished".
		/// </summary>
		DateTime mPauseTime;
		/// <summary>
		/// Pages still to show. It is null once the last page is on screen, so a null value means
		/// no more pages.
		/// </summary>
		List<string> mGuideMessages;
		ResumeCondition mResumeCondition;
		GunEnemy mKillGuideEnemy;

		/// <summary>
		/// After the pages run out, the next touch hides the highlight and may spawn the hand guide
		/// instead of resuming.
		/// </summary>
		bool mHighlightNeedClosing;
		string mShowHandGuide; // [SkillShot, BulletTime]
		GameObject mHandGuideObj;

		/// <summary>
		/// A follow-up guide that ResumeStage runs once in place of resuming, so the stage stays
		/// frozen across both guides.
		/// </summary>
		System.Action mChainGuide;

		public GunUserGuide() {
			// GameObject.Find returns null if the panel is missing, so the guide panel must exist
			// before this object is built.
			mGuidePanel = GameObject.Find("NGUI/TopMostLayer/Guide").transform;
		}

		public void OnLogin(GunAccount account) {
			// The ranking mode is unlocked once stage 8 has been cleared. This method only ever
			// sets the flag.
			if(account.GetMaxClearedStageId() >= 8)
				LocalBitFlags.Guide_RankingMode.Set(true);
		}

		public void OnMainUI(GameObject mainUI) {
			CheckAdvertisementAvailable(mainUI);
			mainUI.FindChild("Button/System/Achieve/Icon_Notification").SetActive(HaveAchievementReward());

			// The story-mode badge stays lit until OnStageModeUI first runs and sets
			// Guide_StageMode.
			mainUI.FindChild("Button/StoryMode/Icon_Notification").SetActive(LocalBitFlags.Guide_StageMode.IsOff());
			var haveUpgradableItem = HaveUpgradableItem();
			mainUI.FindChild("Button/Upgrade/Icon_Notification").SetActive(haveUpgradableItem);

			var rankingMode = LocalBitFlags.Guide_RankingMode.Get();
			mainUI.FindChild("Button/Challenge/Icon_Lock").SetActive(!rankingMode);
			mainUI.FindChild("Button/Challenge/Ranking").SetActive(rankingMode);
			// The challenge badge appears only after unlock and until OnRankingModeUI is first
			// opened.
			mainUI.FindChild("Button/Challenge/Icon_Notification").SetActive(rankingMode && LocalBitFlags.Guide_RankingButtonNoti.IsOff());
		}

		public void CheckAdvertisementAvailable(GameObject mainUI) {
			mainUI.FindChild("Button/Shop/Icon_Notification").SetActive(IsAdvertisementAvailable());
		}

		public void OnStageModeUI(GameObject stageUI) {
			// Only the first visit clears the flag, then fires a local update and saves it, so the
			// main-menu badge goes away.
			if(LocalBitFlags.Guide_StageMode.IsOff()) {
				LocalBitFlags.Guide_StageMode.Set(true);
				GunAccountEvents.FireLocalUpdate();
				Gun.LocalData.Save();
			}

			var haveUpgradableItem = HaveUpgradableItem();
			stageUI.FindChild("Upgrade_Button/Icon_Notification").SetActive(haveUpgradableItem);
			stageUI.FindChild("Navigation/Achieve_Button/Icon_Notification").SetActive(HaveAchievementReward());
		}

		public void OnRankingModeUI(GameObject rankingUI) {
			// The ranking guide runs only on the first entry, and the flag is saved before the
			// guide starts.
			if(LocalBitFlags.Guide_RankingButtonNoti.IsOff()) {
				LocalBitFlags.Guide_RankingButtonNoti.Set(true);
				GunAccountEvents.FireLocalUpdate();
				Gun.LocalData.Save();

				GuideRankingMode(rankingUI);
			}
		}

		public void OnChangeDifficulty(GameObject rankingUI) {
            // Ends the difficulty guide that GuideDifficultyChange set up.
            if(mResumeCondition == ResumeCondition.ChangeDifficulty)
				ResumeStage();
		}

		public void OnStageResultUI(GameObject resultUI, int stageId, bool firstClear, bool success) {
			var haveUpgradableItem = HaveUpgradableItem();
			resultUI.FindChild("Button/Upgrade/Background_button/Icon_Notification").SetActive(haveUpgradableItem);

			//스테이징
			if(StageId.IsStaging(stageId)) {
				// Only the first successful clear of staging stage 8 shows this. After that
				// message box is closed, a store-review yes/no prompt follows 0.5 s later.
				if(stageId == 8) {
					if(firstClear) {
						if(success) {
							GunPopupUI.MsgBox(Gun.String.Guide("RankingModeReady"), () => {
								LExtenstion.DelayedCall(Gun.Context, 0.5f, () => {
									var tutorialContent = Gun.String.Guide("StoreReview");
									GunPopupUI.YesNo(tutorialContent, () => {
										Gun.Platform.OpenAppPage();
									});
								});
							});
							GunEventTracking.TrackTutorialCompleted();
						}
					}
				}
			}
		}

		public void OnStage(GameObject hudUI) {
			// The HUD skill shot and bullet time widgets stay hidden until their guides have run
			// in OnSpawn.
			hudUI.FindChild("Bottom_Info/Skill Shot").SetActive(LocalBitFlags.Guide_SkillShot.Get());
			hudUI.FindChild("Bottom_Info/Bullet Time").SetActive(LocalBitFlags.Guide_BulletTime.Get());
		}

		
		bool HaveUpgradableItem() {
			// Data keys are split into a base id and a level. An entry is upgradable when its
			// level is exactly one above the owned level and it is affordable. For example, owned
			// level 2, entry level 3 at price 500 with 600 gold returns true. Guns sold by in-app
			// purchase are skipped; player advances have no such check.
			foreach(var iter in Gun.GameData.GunData) {
				var data = iter.Value;
				int level;
				var splitId = GunGameData.SplitKeyLevel(data.id, out level);
				var nowLevel = Gun.Account.GetGunLevel(splitId);
				if((nowLevel + 1) == level && data.price <= Gun.Account.TotalGold && data.isInAppPurchase == false)
					return true;
			}

			foreach(var iter in Gun.GameData.PlayerAdvanceData) {
				var data = iter.Value;
				int level;
				var splitId = GunGameData.SplitKeyLevel(data.id, out level);
				var nowLevel = Gun.Account.GetPlayerAdvanceLevel(splitId);
				if((nowLevel + 1) == level && data.price <= Gun.Account.TotalGold)
					return true;
			}
			return false;
		}

		bool IsAdvertisementAvailable() {
			bool enabled;
			try {
				// First throws when there is no Ads shop item, and int.Parse throws on bad data.
				// The catch turns either case into "not available".
				var shopItem = Gun.GameData.ShopData.First(x => x.Value.type == ShopItemType.Ads);
				var cooldownSec = int.Parse(shopItem.Value.data);
				// The item's data holds the cooldown in seconds. For example, shown at 1000 with a
				// 300 s cooldown and now at 1250 gives diff 50, so the ad is not yet available.
				var diff = Gun.Account.AdShownTime + cooldownSec - LDateTime.Now;
				enabled = diff <= 0;
			} catch {
				enabled = false;
			}
			return enabled;
		}

		bool HaveAchievementReward() {
			if(Gun.Account.Achievements == null)
				return false;
			var dict = Gun.GameData.AchievementData.GroupByIds();

			foreach(var pair in Gun.Account.Achievements) {
				// Every achievement id on the account must exist in the grouped data, or the
				// indexer throws.
				var list = dict[pair.Key];
				var info = new AchievementStepInfo(pair.Value);
				// Steps after the last claimed one, up to the last completed one, are done but
				// unclaimed. The list is 0-based, so with claimed step 1 and completed step 3 the
				// loop checks list[1] and list[2].
				for(int step = info.RewardReceivedStep + 1; step <= info.CompletedStep; step++) {
					var data = list[step - 1];
					if(data.rewardType != AchievementReward.None)
						return true;
				}
			}
			return false;
		}

		public void OnSpawn(GunNpcBase npc) {
			// In priority order, the first enemy ever, then the first Balance and then the first
			// Tanker get a guide. At most one fires per spawn. Kill is assigned after
			// PauseAndGuide because that call resets the condition to Touch.
			if(npc is GunEnemy) {
				var enemy = npc as GunEnemy;
				if(LocalBitFlags.Guide_EnemyAppear.IsOff()) {
					LocalBitFlags.Guide_EnemyAppear.Set(true);
					Gun.LocalData.Save();

					PauseAndGuide(npc, "EnemyAppear");
					mResumeCondition = ResumeCondition.Kill;
					mKillGuideEnemy = enemy;
				} else if(LocalBitFlags.Guide_EnemyBalance.IsOff() && enemy.Data.type == EnemyType.Balance) {
					LocalBitFlags.Guide_EnemyBalance.Set(true);
					Gun.LocalData.Save();

					PauseAndGuide(npc, "EnemyBalance");
					mResumeCondition = ResumeCondition.Kill;
					mKillGuideEnemy = enemy;
				} else if(LocalBitFlags.Guide_EnemyTanker.IsOff() && enemy.Data.type == EnemyType.Tanker) {
					LocalBitFlags.Guide_EnemyTanker.Set(true);
					Gun.LocalData.Save();

					PauseAndGuide(npc, "EnemyTanker");
					mResumeCondition = ResumeCondition.Kill;
					mKillGuideEnemy = enemy;
				}
			} else if(npc is GunCivilian && LocalBitFlags.Guide_Npc.IsOff()) {
				LocalBitFlags.Guide_Npc.Set(true);
				Gun.LocalData.Save();

				PauseAndGuide(npc, "Npc");
				mResumeCondition = ResumeCondition.Touch;
			}

			// Skill Shot
			if(LocalBitFlags.Guide_SkillShot.IsOff()) {
				var info = Gun.Stage.StartInfo;
				// This fires only on stage 5, phase index 3, first repeat. The gauge is refilled
				// so the player can use the skill that ends this pause.
				if(info.StageId == 5 && Gun.Stage.Phase.PhaseIndex == 3 && Gun.Stage.Phase.RepeatCount == 0) {
					LocalBitFlags.Guide_SkillShot.Set(true);
					Gun.LocalData.Save();
					PauseAndGuide(ViewportPos(-100f, -388f), UIWidget.Pivot.Bottom, "SkillShot", 0.5f, null, new Vector3(1.5f, 1.5f, 1f));
					Blink(Gun.Stage.Hud.FindChild("Bottom_Info/Skill Shot"), 2f, 4);
					mHighlightNeedClosing = true;
					mShowHandGuide = "SkillShot";
					mResumeCondition = ResumeCondition.SkillShot;

					Gun.Stage.SkillShot.RefillGauge();
				}
			}

			// BulletTime
			if(LocalBitFlags.Guide_BulletTime.IsOff()) {
				if(Gun.Stage.StartInfo.StageId == 6 && Gun.Stage.Phase.PhaseIndex == 3 && Gun.Stage.Phase.RepeatCount == 0) {
					LocalBitFlags.Guide_BulletTime.Set(true);
					Gun.LocalData.Save();
					PauseAndGuide(ViewportPos(100f, -388f), UIWidget.Pivot.Bottom, "BulletTime", 0.5f, null, new Vector3(1.5f, 1.5f, 1f));
					Blink(Gun.Stage.Hud.FindChild("Bottom_Info/Bullet Time"), 2f, 4);
					mHighlightNeedClosing = true;
					mShowHandGuide = "BulletTime";
					mResumeCondition = ResumeCondition.BulletTime;

					Gun.Stage.BulletTime.RefillGauge();
				}
			}
		}

		/// <summary>
		/// Maps a centre-origin 1280x720 layout position to viewport 0..1. For example, (0, -219)
		/// gives (0.5, 141/720 ≈ 0.196).
		/// </summary>
		Vector3 ViewportPos(float x, float y) {
			return new Vector3((x + 640f) / 1280f,
							   (y + 360f) / 720f,
							   0f);
		}

		public void OnKillEnemy(GunEnemy enemy, bool afterDeathAnim) {
			// The first call, before the death animation, ends a Kill pause when this is the
			// target enemy. The second call shows the first-kill guide and queues the Exemption
			// guide, which replaces the next resume.
			if(!afterDeathAnim) {
				if(Gun.Stage.FreezedByGuide && IsGuideShootable(enemy))
					ResumeStage();
			} else {
				if(LocalBitFlags.Guide_EnemyKill.IsOff()) {
					LocalBitFlags.Guide_EnemyKill.Set(true);
					Gun.LocalData.Save();
					PauseAndGuide(ViewportPos(10f, 400f), UIWidget.Pivot.Top, "EnemyKill", 0f);
					Blink(Gun.Stage.Hud.FindChild("Top_Info/Point"), 1.5f, 4);

					mChainGuide = () => {
						PauseAndGuide(ViewportPos(-235f, 380f), UIWidget.Pivot.Top, "Exemption", 0f, null, new Vector3(1.5f, 1.5f, 1f));
						Blink(Gun.Stage.Hud.FindChild("Top_Info/MissShotCover"), 1.5f, 4);
					};
				}
			}
		}

		void PauseAndGuide(GunNpcBase npc, string messageId) {
			var viewport = Gun.Stage.Hud.WorldToViewport(npc.Position, 1f);
			// The spawn index picks which corner the message box is anchored to relative to the
			// highlight around the NPC.
			var pivot = GetPivotForIndex(npc.SpawnIndex);
			PauseAndGuide(viewport, pivot, messageId);

			if(npc is GunCivilian)
				npc.SetTimeRate(1f);
		}

		void PauseAndGuide(Vector3 guidePos, UIWidget.Pivot pivot, string messageId, float delay = 0f, Vector2? guideMsgPos = null, Vector3? highlightScale = null) {
			if(Gun.Stage != null)
				Gun.Stage.GuideFreeze(true);
			// With a delay, the touch debounce in OnTouchDown also counts from the delayed time.
			mPauseTime = DateTime.Now.AddSeconds(delay);

			LoadGuideMessage(messageId);
			ShowGuideMessage(guidePos, pivot, delay, guideMsgPos, highlightScale);
			// This shows the first page right away. The messageId must resolve to a base string or
			// an "_1" string, or the empty list's [0] throws.
			ShowNextMessage();
			mResumeCondition = ResumeCondition.Touch;
		}

		void ResumeStage() {

			if(mChainGuide != null) {
				// The chain is cleared before it is invoked, so it runs only once while the
				// chained PauseAndGuide keeps the stage frozen.
				var func = mChainGuide;
				mChainGuide = null;
				func();
				return;
			}
			mPauseTime = DateTime.MinValue;
			mShowHandGuide = null;
			mKillGuideEnemy = null;
			mHighlightNeedClosing = false;
			mGuideMessages = null;
			ClearGuideMessage();

			if(Gun.Stage != null)
				Gun.Stage.GuideFreeze(false);

			if(mHandGuideObj != null) {
				mHandGuideObj.Destroy();
				mHandGuideObj = null;
			}
		}

		void LoadGuideMessage(string messageId) {
			mGuideMessages = new List<string>();
			var baseMsg = Gun.String.Guide(messageId);
			if(baseMsg.IsValid())
				mGuideMessages.Add(baseMsg);
			
			// Numbered pages "_1" to "_100" are added until the first empty one. For example, "X"
			// and "X_1" present with "X_2" empty gives two pages.
			for(int i = 1; i <= 100; i++) {
				var msg = Gun.String.Guide(messageId + "_" + i);
				if(msg.IsEmpty())
					break;
				mGuideMessages.Add(msg);
			}
		}

		void ShowNextMessage() {
			var msg = mGuideMessages[0];
			mGuideMessages.RemoveAt(0);
			if(mGuideMessages.Count == 0)
				mGuideMessages = null;

			ShowNextMessage(msg);
		}

		UIWidget.Pivot GetPivotForIndex(int index) {
			// Spawn slots 0 to 5 map to corner pivots; any other index falls back to Top.
			switch (index) {
				case 0:
				case 1:
					return UIWidget.Pivot.BottomLeft;
				case 2:
					return UIWidget.Pivot.TopLeft;
				case 3:
				case 4:
					return UIWidget.Pivot.BottomRight;
				case 5:
					return UIWidget.Pivot.TopRight;
			}
			return UIWidget.Pivot.Top;
		}

		// return true if guide needs handling touch
		public bool OnTouchDown(GunStageInput.TouchInfo touchInfo) {
			// Guide touches are handled only when the stage is frozen by a guide or when no stage
			// exists, as in menus. Otherwise false lets the game take the touch. The checks go in
			// order: debounce, next page, resume, then close the highlight.
			if(Gun.Stage == null || Gun.Stage.FreezedByGuide) {
				if((DateTime.Now - mPauseTime).TotalSeconds < 0.5)
					return true;

				if(mGuideMessages != null) {
					ShowNextMessage();
					return true;
				}

				if(mResumeCondition == ResumeCondition.Touch) {
					ResumeStage();
					return true;
				} 

				if(mHighlightNeedClosing) {
					 ClearGuideMessage(highlightOnly: true);
					mHighlightNeedClosing = false;

					if(mShowHandGuide.IsValid()) {
						// The hand guide prefab has one child per hand-guide name, and only the
						// matching child is enabled.
						mHandGuideObj = LUtil.Instantiate("NGUI/Tutorial_Guide");
						mHandGuideObj.FindChild(mShowHandGuide).SetActive(true);
					}
					return true;
				}
			}
			return false;
		}

		public bool IsGuideShootable(GunNpcBase npc) {
            return npc != null && mResumeCondition == ResumeCondition.Kill && npc == mKillGuideEnemy;
		}

		void Blink(GameObject uiObj, float duration, int count) {
			LExtenstion.FloatLerp(Gun.Context, 0f, 1f, duration, (f) => {
				// Progress f runs from 0 to 1 over the duration, split into count*2 slices. Odd
				// slices are shown and the end state is shown. With count 4, f = 0.2 gives i = 1,
				// which is visible.
				var i = LMath.Floor(f * count * 2);
				var active = ((i & 0x1) != 0) || f == 1f;
				uiObj.SetActive(active);
			});
		}

		public void OnSkillShotOrBulletTime() {
			if(mResumeCondition == ResumeCondition.SkillShot || mResumeCondition == ResumeCondition.BulletTime)
				ResumeStage();
		}

		public void ShowGuideMessage(Vector2 viewportPos, UIWidget.Pivot pivot, float delay = 0f, Vector2? guideMsgPos = null, Vector3? highlightScale = null) {
			var highlight = mGuidePanel.FindChild("Highlight");
			highlight.gameObject.SetActive(true);

			SetUIViewportPos(highlight, viewportPos);

			var destScale = highlightScale == null ? new Vector3(2f, 2f, 1f) : highlightScale.Value;
			var srcScale = new Vector3(10f, 10f, 1f);

			// The first segment holds scale 10 through the delay (f2 = 0). The second shrinks to
			// destScale over 0.3 s with a square-root ease.
			LExtenstion.FloatLerp(Gun.Context, new float[]{ delay, 0.3f }, (index, f) => {
				var f2 = (index == 1) ? LMath.Pow(f, 0.5f) : 0f;
				
				highlight.localScale = Vector3.Lerp(srcScale, destScale, f2);
			}, null);

			var uiObj = mGuidePanel.FindChild("GuideMsg");
			uiObj.gameObject.SetActive(true);

			var x = 0f;
			// Pivot % 3 gives the column and pivot / 3 gives the row, following NGUI's pivot
			// order. For EnemyKill with Pivot.Top (1), the message is placed at x ≈ 0.508 and y =
			// 1.056 - 0.208 ≈ 0.847.
			switch((int)pivot % 3) {
				case 0:
					x = 0;
					break;
				case 1:
					x = viewportPos.x;
					break;
				case 2:
					x = 1f;
					break;
			}
			var y = 0f;
			switch((int)pivot / 3) {
				case 0:
					y = -HighlightRadius;
					break;
				case 2:
					y = HighlightRadius;
					break;
			}
			y += viewportPos.y;

			if(guideMsgPos != null) {
				x = guideMsgPos.Value.x;
				y = guideMsgPos.Value.y;
			}

			// Clamping keeps the box on screen even when the highlight lies outside the viewport.
			x = LMath.Clamp(x, 0.03f, 0.97f);
			y = LMath.Clamp(y, 0.05f, 0.95f);

			SetUIViewportPos(uiObj, new Vector3(x, y, 0));

			var label = uiObj.FindChild<UILabel>("Text");
			label.rawPivot = pivot;
		}

		public void ShowNextMessage(string msg) {
			var uiObj = mGuidePanel.FindChild("GuideMsg");
			var label = uiObj.FindChild<UILabel>("Text");
			label.text = msg;
		}

		void SetUIViewportPos(Transform tm, Vector3 viewportPos) {
			var worldPos = Gun.UIManager.UICamera.ViewportToWorldPoint(viewportPos);
			// The point goes from the UI camera's viewport to world space, then into the panel's
			// local space, and the Vector2 cast drops depth.
			var localPos = (Vector2)mGuidePanel.InverseTransformPoint(worldPos);
			tm.localPosition = localPos;
		}

		public void ClearGuideMessage(bool highlightOnly = false) {
			var highlight = mGuidePanel.FindChild("Highlight");
			highlight.gameObject.SetActive(false);
			highlight.gameObject.FindChild("Modal").SetActive(false);

			// The highlight-only mode leaves the message box visible while the hand guide is
			// shown.
			if(highlightOnly)
				return;

			var uiObj = mGuidePanel.FindChild("GuideMsg");
			uiObj.gameObject.SetActive(false);
		}

		void GuideRankingMode(GameObject rankingUI) {
			PauseAndGuide(ViewportPos(-420f, -40f), UIWidget.Pivot.Center, "RankingMode", 0f, ViewportPos(0, 200f), new Vector3(3f, 4.5f, 1f));

			var modal = mGuidePanel.FindChild("Highlight/Modal").gameObject;
			modal.SetActive(true);
			// Modal clicks are routed through OnTouchDown. Only when that call ended the guide,
			// marked by mPauseTime being MinValue, does the flow move on to Facebook and then to
			// the difficulty guide, whatever the login result.
			GunClickable.SetAction(modal, string.Empty, () => {
				OnTouchDown(null);

				if(mPauseTime == DateTime.MinValue) { // ResumeStage() called
					if(!Gun.Account.HaveFacebookBound()) { // not sign in facebook
						ConnectFacebook((ret) => {
							GuideDifficultyChange(rankingUI);
						});
					} else {
						GuideDifficultyChange(rankingUI);
					}
				}
			}, false);
		}

		void GuideDifficultyChange(GameObject rankingUI) {
			PauseAndGuide(ViewportPos(0f, -219f), UIWidget.Pivot.Center, "Difficulty", 0f, ViewportPos(0, -133f), new Vector3(3f, 0.8f, 1f));
			Blink(rankingUI.FindChild("Select_Difficulty/Button_Arrow_L"), 1.5f, 4);
			Blink(rankingUI.FindChild("Select_Difficulty/Button_Arrow_R"), 1.5f, 4);

			var modal = mGuidePanel.FindChild("Highlight/Modal").gameObject;
			// The modal is hidden so that the blinking arrows can be pressed. The condition is set
			// last because PauseAndGuide resets it.
			modal.SetActive(false);

			mResumeCondition = ResumeCondition.ChangeDifficulty;
		}

		public static void ConnectFacebook(System.Action<bool> callback) {
			// A bound account logs in directly. Otherwise the player is asked first, and declining
			// reports false.
			if(Gun.Account.HaveFacebookBound()) {
				LoginFacebook(callback);
			} else {
				var tutorialContent = Gun.String.Guide("Facebook");
				GunPopupUI.YesNo(tutorialContent, () => {
					LoginFacebook(callback);
				}, () => {
					callback(false);
				});
			}
		}

		static void LoginFacebook(System.Action<bool> callback) {
			GunFacebook.Login((ret) => {
				// A successful login records local login data and binds the account if it is not
				// yet bound. The callback receives the login result either way.
				if(ret) {
					Gun.LocalData.FacebookLoggedIn = true;
					Gun.LocalData.LastLobbyJobDate = LDateTime.DateNum;
					Gun.LocalData.Save();
				
					if(!Gun.Account.HaveFacebookBound()) {
						GunLobbyJob.CollectFacebookSocialInfo((fbId, socialInfo) => {
							BindAccount(fbId, socialInfo);
						});
					}
				}
				callback(ret);
			});
		}

		static void BindAccount(string platformId, SocialInfo socialInfo) {
			var pkt = new C_Bind();
			pkt.PlatformId = platformId;
			pkt.SocialInfo = socialInfo;

			Gun.ServerComm.Send<S_Bind>("Bind", pkt, OnBindSuccess);
		}

		static void OnBindSuccess(S_Bind pkt, object userData) {
			// The account is updated only when the bind reply carries one.
			if (pkt.Account != null)
				Gun.Account.UpdateWithEvent(pkt.Account);
		}
	}
}
