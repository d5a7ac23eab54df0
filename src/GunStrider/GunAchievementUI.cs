/*
 * Shows every achievement as a card, seven cards to a page, with pages placed side by side 1280
 * units apart. The player pages with arrow buttons or by dragging the background, and can claim
 * step rewards. Start builds the pages and binds each achievement id to a card before the first
 * refresh, then restores the last viewed page. Claiming a reward blocks the UI and sends an
 * Achieve request. On success it merges the returned account, redraws only that card and shows a
 * reward popup. The background moves at one seventeenth of the list offset.
 */
using IxriVo;
using IxriVo.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace GunStrider
{
	public class GunAchievementUI : GunUIBase
	{
		private const int ViewWidth = 1280;
		private const int ItemPerView = 7;

		private Transform mAhievementList;
		private Transform mBackground;
		private int mCurrentView;
		/// <summary>
		/// Set while a page tween runs, so arrow presses and drag ends are ignored until the
		/// tween's completion callback clears it.
		/// </summary>
		private bool mScrolling;
		private int mViewCount;

		private GunAudioAsset mScrollSound;

		private Dictionary<int, List<GunGameData.AchievementDataT>> mIdToSteps;
		private Dictionary<int, GameObject> mAchieveItems;

		private float mDragStartX;

		private void Start()
		{
			ButtonAction("Navigation/Back", () => OnBackButton());
			ButtonAction("Arrow_L", () => OnScrollViewButton(-1));
			ButtonAction("Arrow_R", () => OnScrollViewButton(+1));

			GunClickable.SetDragAction(gameObject, "Background/Background", OnBackgroundDragStart, OnBackgroundDrag, OnBackgroundDragEnd);

			mAhievementList = LExtenstion.FindChild<Transform>(this, "AchievementList");
			mBackground		= LExtenstion.FindChild<Transform>(this, "Background");

			mIdToSteps = Gun.GameData.AchievementData.GroupByIds();

			SetupAchievementItems();
			RefreshAchieveItems();

			// A stored page that is out of range is harmless, because SetScrollView clamps it to
			// the pages that exist.
			int lastViewIndex = Gun.LocalData.RecentAchievementPage;
			SetScrollView(lastViewIndex);

			mScrollSound = GunAudioAsset.Load("UI/Sound_UI_ETC_StageScroll");
		}

		public override void OnAccountUpdated(GunAccount prevAccount)
		{
			RefreshAchieveItems();
		}

		private void OnScrollViewButton(int dx)
		{
			if (mScrolling) return;

			// At the first or last page, dest equals the current page. The tween still runs and
			// eases a partly dragged list back into place.
			int dest = LMath.Clamp(mCurrentView + dx, 0, mViewCount - 1);

			float currPos = mAhievementList.localPosition.x;
			// Page 2 sits at x = -2560, so the list slides left by one ViewWidth per page.
			float destPos = -dest * ViewWidth;

			var scrollCurve = Gun.Assets.StageViewScroll;

			mScrolling = true;
			if (dest != mCurrentView)
			{
				// The pitch is raised when moving right and lowered when moving left. It plays
				// only when the page actually changes.
				mScrollSound.Play(1, dx > 0 ? 1.1f : 0.9f);
			}
			LExtenstion.FloatLerp(this, 0, 1, 0.3f,
				(f) =>
				{
					float t = scrollCurve.Evaluate(f);
					float pos = LMath.Lerp(currPos, destPos, t);
					mAhievementList.localPosition = new Vector3(pos, 0, 0);
					mBackground.localPosition = new Vector3(pos/17, 0, 0);
				},
				() =>
				{
					mScrolling = false;
					// Snaps to the exact page position after the tween and updates which arrows
					// are visible.
					SetScrollView(dest);
				});
		}

		private void SetScrollView(int viewIndex)
		{
			mCurrentView = LMath.Clamp(viewIndex, 0, mViewCount-1);
			mAhievementList.localPosition = new Vector3(-mCurrentView * ViewWidth, 0, 0);
			mBackground.localPosition = new Vector3(-mCurrentView * ViewWidth / 17f, 0, 0);
			LExtenstion.FindChild(this, "Arrow_L").SetActive(mCurrentView > 0);
			LExtenstion.FindChild(this, "Arrow_R").SetActive(mCurrentView < mViewCount-1);
		}

		private void SetupAchievementItems()
		{
			// Rounds up. For example, 15 achievements give (15+6)/7 = 3 pages. Zero achievements
			// still give one page.
			mViewCount = LMath.Max(1, (mIdToSteps.Count + ItemPerView - 1) / ItemPerView);

			// 1 view 만들기
			var page01 = mAhievementList.FindChild("AchiementPage").gameObject;
			List<GameObject> pageList = new List<GameObject>();
			pageList.Add(page01);

			if (mViewCount > 0)
			{
				for (int p = 1; p < mViewCount; p++)
				{
					// Each extra page is a copy of the template page, so its slots keep the same
					// child names.
					var page = GameObject.Instantiate(page01);
					var tr = page.transform;
					tr.SetParent(mAhievementList, false);
					tr.localPosition = new Vector3(p * ViewWidth, 0, 0);
					pageList.Add(page);
				}
			}

			mAchieveItems = new Dictionary<int, GameObject>(mIdToSteps.Count);
			int pageIndex = 0;
			int itemIndex = 0;
			// Fills slots in dictionary enumeration order, seven per page. For example, the 8th
			// achievement lands on page 1, slot 0.
			foreach (var kv in mIdToSteps)
			{
				int achieveId = kv.Key;

				var unit = LExtenstion.FindChild(pageList[pageIndex], "Achievement_Unit" + itemIndex);
				mAchieveItems[achieveId] = unit;

				itemIndex++;
				if (itemIndex == ItemPerView)
				{
					pageIndex++;
					itemIndex = 0;
				}
			}

			// Hides the unused slots on the last page. With 15 achievements, the loop ends at page
			// 2, slot 1, so slots 1 to 6 are hidden. With 14, pageIndex equals the page count and
			// nothing is hidden. With 0, all seven slots on the single page are hidden.
			if (pageIndex < pageList.Count)
			{
				for (; itemIndex < ItemPerView; itemIndex++)
				{
					var item = LExtenstion.FindChild(pageList[pageIndex], "Achievement_Unit" + itemIndex);
					item.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// A targetId of 0 refreshes every card. Any other value refreshes only that achievement's
		/// card.
		/// </summary>
		private void RefreshAchieveItems(int targetId = 0)
		{
			foreach (var kv in mAchieveItems)
			{
				int achieveId = kv.Key;
				if (targetId!=0 && achieveId != targetId)
					continue;

				GameObject unit = kv.Value;

				var stepInfo = Gun.Account.GetAchievementStepInfo(achieveId);
				SetAchievementItem(achieveId, unit, stepInfo);
			}
		}

		private void SetAchievementItem(int achieveId, GameObject itemObj, AchievementStepInfo stepInfo)
		{
			Color gray  = new Color32(172, 172, 172, 255);
			Color green = Color.green;
			Color orange = new Color32(230, 148, 25, 255);

			var allSteps = mIdToSteps[achieveId];

			// A null active step means every step is done, which the card treats as cleared.
			var progressStep = Gun.Account.GetAchievementActiveStep(achieveId, allSteps);
			var rewardStep = IsRewardable(allSteps, stepInfo);

			GunGameData.AchievementDataT lastStep = allSteps[allSteps.Count - 1];
			// A cleared achievement shows the text and progress of its final step.
			GunGameData.AchievementDataT displayStep = progressStep ?? lastStep;
			
			bool hasRewardToGet = rewardStep != null;
			bool cleared = progressStep == null;

			// 기본 정보
			var infoObj = LExtenstion.FindChild(itemObj, "Info");

			// 타이틀 / 내용
			SetLabel(infoObj, "Title_Label", Gun.String.AchievementName(achieveId, displayStep.step), cleared ? gray : Color.white);
			SetLabel(infoObj, "Description", Gun.String.AchievementDesc(achieveId, displayStep.step, new LStringParam("value", displayStep.value)));
			
			// 별갯수
			for (int i = 1; i <= 5; i++)
			{
				// Lights one star per claimed step, across five icons.
				LExtenstion.FindChild(itemObj, "Achievement_Level/Icon_" + i).SetActive(i <= stepInfo.RewardReceivedStep);
			}

			// AllClear Gauge
			LExtenstion.FindChild(itemObj, "AllCombo").SetActive(cleared && hasRewardToGet == false);

			// Normal Gauge
			LExtenstion.FindChild(itemObj, "Gauge/Clear").SetActive(cleared ? true : hasRewardToGet);
			// The clear fill shows when the achievement is cleared or a reward is waiting. The
			// normal gauge shows only while a step is in progress.
			LExtenstion.FindChild(itemObj, "Gauge/Normal").SetActive(!cleared);

			var progress = GunAchievement.GetProgress(Gun.Account, displayStep);
			
			// Clamped to 0..1, so 30 out of 20 shows a full bar.
			float achieveProgress = LMath.Saturate((float) progress.Current / progress.Required);
			LExtenstion.FindChild<UISprite>(itemObj, "Gauge/Normal").fillAmount = achieveProgress;

			string progressText = string.Format("({0}/{1})", progress.Current, progress.Required);
			// The count is green when a reward is claimable, gray when cleared and orange while in
			// progress.
			SetLabel(itemObj, "Info/Count", progressText, hasRewardToGet ? green : (cleared ? gray : orange));

			//// Reward Type
			SetReward(itemObj, rewardStep ?? progressStep ?? displayStep);

			// 버튼
			LExtenstion.FindChild(itemObj, "Button").SetActive(hasRewardToGet);
			
			if (hasRewardToGet)
			{
				// The button action is rebound on every refresh, so it always claims the currently
				// pending step.
				ButtonAction(itemObj, "Button/Background", () => OnGetRewardButton(rewardStep));
			}

			// Tries a step-specific icon first and falls back to the per-achievement icon when it
			// does not exist.
			if(SetSprite(itemObj, "Icon", "Achievement_Icon_" + achieveId + "_" + displayStep.step)==false)
				SetSprite(itemObj, "Icon", "Achievement_Icon_" + achieveId);
		}

		/// <summary>
		/// Returns the first step that is completed but not yet claimed and carries a reward, or
		/// null if there is none. For example, received 1 and completed 3 checks steps 2 and 3
		/// (indices 1 and 2).
		/// </summary>
		private GunGameData.AchievementDataT IsRewardable(List<GunGameData.AchievementDataT> steps, AchievementStepInfo stepInfo)
		{
			for (int step = stepInfo.RewardReceivedStep + 1; step <= stepInfo.CompletedStep; step++)
			{
				var s = steps[step-1];
				if (s.rewardType != AchievementReward.None)
					return s;
			}
			return null;
		}

		private void SetReward(GameObject itemObj, GunGameData.AchievementDataT achieveStep)
		{
			bool rewardable = achieveStep != null && achieveStep.rewardType != AchievementReward.None;
			LExtenstion.FindChild(itemObj, "Reward").SetActive(rewardable);

			if (rewardable)
			{
				var radio = new GunRadioUI(itemObj, new string[] { "Reward/Gold", "Reward/Stage" });
				if (achieveStep.rewardType == AchievementReward.Gold)
				{
					var goldObj = radio.Change(0);

					int rewardGold;
					// If the value does not parse, rewardGold stays 0 and the label shows 0.
					int.TryParse(achieveStep.rewardValue, out rewardGold);

					SetLabel(goldObj, "Label", rewardGold.ToCommaString());
				}
				else if (achieveStep.rewardType == AchievementReward.Asset)
				{
					var assetObj = radio.Change(1);

					string backgroundId = achieveStep.rewardValue;		// ex)BG_MissonBackground
					SetLabel(assetObj, "Label", Gun.String.BackgroundName(backgroundId));
					// The icon sprite name comes from the asset id by swapping its prefix.
					SetSprite(assetObj, "Icon", backgroundId.Replace("BG_", "Background_"));
				}
			}
		}

		private void OnGetRewardButton(GunGameData.AchievementDataT rewardStep)
		{
			if(rewardStep==null)
				return;

			Gun.Assets.UISound1.Play();

			var reqpkt = new C_Achieve
			{
				AchieveId = rewardStep.id,
				Step = rewardStep.step,
			};
			// Input stays blocked until the success or error callback unblocks it.
			Gun.UIManager.BlockUI(0);
			// The claimed step travels as userData, so the success handler knows which card to
			// redraw and which reward to show.
			Gun.ServerComm.Send<S_Achieve>("Achieve", reqpkt, OnGetRewardSuccess, OnGetRewardError, userData: rewardStep);
		}

		private void OnGetRewardSuccess(S_Achieve retpkt, object userData)
		{
			Gun.UIManager.UnblockUI();
			// If the response has no account, the UI is unblocked but nothing is redrawn and no
			// popup is shown.
			if (retpkt.Account != null)
			{
				Gun.Assets.StageStart.Play();
				Gun.Account.UpdateWithEvent(retpkt.Account);	// UserData 갱신 이벤트
				var rewardStep = (GunGameData.AchievementDataT)userData;
				
				RefreshAchieveItems(rewardStep.id);

				ShowRewardPopup(rewardStep);
			}
		}

		private void OnGetRewardError(int error, object userData)
		{
			Gun.UIManager.UnblockUI();
			Gun.Assets.BuzzSound.Play();
			GunNetworkHandler.HandleError(error);
		}

		private void ShowRewardPopup(GunGameData.AchievementDataT data)
		{
			var popup = GunPopupUI.Show(GunPopupUI.PopupType.Reward);

			// Any reward type other than Asset is shown as Gold.
			var rewardType = (data.rewardType == AchievementReward.Gold) ? GunPopupUI.RewardType.Gold : 
							 (data.rewardType == AchievementReward.Asset) ? GunPopupUI.RewardType.BgAsset : GunPopupUI.RewardType.Gold;
			popup.SetReward(rewardType, data.rewardValue);
		}

		//----------------------------------------------------------------
		#region Drag to scroll

		private void OnBackgroundDragStart()
		{
			mDragStartX = mAhievementList.localPosition.x;
		}

		private void OnBackgroundDrag(Vector2 delta)
		{
			// Converts screen pixels to list units. For example, a 96-pixel drag on a
			// 1920-pixel-wide screen moves the list 64 units.
			float dx = delta.x * ViewWidth/Screen.width;
			
			float pos = mAhievementList.localPosition.x + dx;
			mAhievementList.localPosition = new Vector3(pos, 0, 0);
			mBackground.localPosition = new Vector3(pos/17, 0, 0);
		}

		private void OnBackgroundDragEnd()
		{
			float delta = mAhievementList.localPosition.x - mDragStartX;
			int threshold = 150;
			// Dragging more than 150 units left goes to the next page, and more than 150 right
			// goes to the previous one. A smaller drag passes 0, which tweens back to the current
			// page.
			int dx = (delta < -threshold) ? 1 : (delta > threshold) ? -1 : 0;
			OnScrollViewButton(dx);
		}
		#endregion
	}
}
