/*
 * Stage select screen: 24 stage buttons laid out as three pages 1280 units wide, with 8 stages
 * each (Easy, Normal, Hard). Pages change with the arrow buttons or a drag, animated along a
 * curve, while the background moves at 1/17 of the list's speed. The start page comes from the
 * highest cleared stage. A "sight" marker on the recommended stage zooms in each time that page is
 * shown. Clicking a stage records the touch, goes through an ad check, then starts the stage with
 * the recent gun and shape.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider {
//------------------------------------------------
// 스토리 모드 UI
//------------------------------------------------
public class GunStageModeUI : GunUIBase {
	const int ViewCount = 3;
	const int ViewWidth = 1280;
	
	Transform mStageList;
	Transform mBackground;
	/// <summary>
	/// Page index, always kept within 0..2 by SetScrollView.
	/// </summary>
	int mCurrentView;
	bool mScrolling;
	/// <summary>
	/// Nonzero once a stage is chosen, which blocks further stage clicks; this class never resets
	/// it.
	/// </summary>
	int mStartingStageId;
	int mDefaultView;

	Transform mSightTm;
	UIPanel mSightPanel;
	/// <summary>
	/// Makes the zoom-in play once each time the default page is reached, not every time
	/// SetScrollView runs.
	/// </summary>
	bool mSightVisible;
	
	private GunAudioAsset mScrollSound;

	float mDragStartX;
	Vector2 mTouchPos;

	void Start () {
		ButtonAction("Navigation/Back", ()=>OnBackButton());
		
		ButtonAction("Arrow_L", ()=>OnScrollViewButton(-1));
		ButtonAction("Arrow_R", ()=>OnScrollViewButton(+1));

		ButtonAction("Upgrade_Button/Background", ()=>OnUpgradeButton());
		ButtonAction("Navigation/Setting_Button/Background", ()=>OnSettingButton());
		ButtonAction("Navigation/Achieve_Button/Background", ()=>OnAchievementButton());
		
		SetLabel(gameObject, "Navigation/Gold/Label", Gun.Account.TotalGold.ToCommaString());
		
		GunClickable.SetDragAction(gameObject, "Background/Background", OnBackgroundDragStart, OnBackgroundDrag, OnBackgroundDragEnd);
		
		mStageList = this.FindChild<Transform>("StageList");
		mBackground = this.FindChild<Transform>("Background");
		
		mSightTm = this.FindChild<Transform>("Sight");
		mSightTm.gameObject.SetActive(false);
		mSightPanel = mSightTm.GetComponent<UIPanel>();
		
		FillStageList();
		
		int stageId = Gun.Account.GetMaxClearedStageId();
		// Example: highest cleared 10 gives page 1 (Normal); 8 gives page 1, where stage 9 is
		// recommended; 24 gives 3, which SetScrollView clamps to 2.
		mDefaultView = stageId / 8;
		SetScrollView(mDefaultView);

		mScrollSound = GunAudioAsset.Load("UI/Sound_UI_ETC_StageScroll");
		
		OnAccountUpdated(null);
		
		Gun.UserGuide.OnStageModeUI(gameObject);
	}

	public override void OnAccountUpdated(GunAccount prevAccount) {
		int totalGold = Gun.Account.TotalGold;
		SetLabel(gameObject, "Navigation/Gold/Label", totalGold.ToCommaString());
	}
	
	//------------------------------------------------
	// Scroll View
	//------------------------------------------------
	void OnScrollViewButton(int dx) {
		if (mScrolling)
			return;
		
		// A dx of 0 from a short drag animates back to the current page; at the edges the clamp
		// keeps the page where it is.
		int dest = LMath.Clamp(mCurrentView+dx, 0, ViewCount-1);
		float currPos = mStageList.localPosition.x;
		float destPos = -dest * ViewWidth;
		var scrollCurve = Gun.Assets.StageViewScroll;
		
		mScrolling = true;
		// The sound plays only when the page really changes, pitched up when moving right and down
		// when moving left.
		if (dest != mCurrentView)
			mScrollSound.Play(1f, dx > 0 ? 1.1f : 0.9f);
		
		// A 0.3 s animation; mScrolling ignores other presses until it ends, and SetScrollView
		// then snaps the position exactly.
		this.FloatLerp(0f, 1f, 0.3f, (f) => {
			float scrollRatio = scrollCurve.Evaluate(f);
			float posx = LMath.Lerp(currPos, destPos, scrollRatio);
			mStageList.localPosition = new Vector3(posx, 0, 0);
			mBackground.localPosition = new Vector3(posx/17f, 0, 0); // 추가 스크롤 비율 = 1280/75
		}, ()=> {
			mScrolling = false;
			SetScrollView(dest);
		});
	}

	void SetScrollView(int viewIndex) {
		mCurrentView = LMath.Clamp(viewIndex, 0, ViewCount-1);
		mStageList.localPosition = new Vector3(-mCurrentView * ViewWidth, 0, 0);
		mBackground.localPosition = new Vector3(-mCurrentView * ViewWidth / 17f, 0, 0);
		
		this.FindChild("Arrow_L").SetActive(mCurrentView > 0);
		this.FindChild("Arrow_R").SetActive(mCurrentView < ViewCount-1);
		
		//--- 최대 스테이지의 경우 강조 화살표 표시 ---
		if (mCurrentView == mDefaultView) {
			if (mSightVisible == false) {
				mSightVisible = true;

				this.FloatLerp(0f, 1f, 0.4f, (f) => {
					// The scale shrinks from 5 to 1 as the alpha fades in: f=0 gives 5, f=0.5
					// gives 4, f=1 gives 1.
					float scale = LMath.Lerp(1f, 5f, 1f - (f*f));
					mSightTm.localScale = new Vector3(scale, scale, 1f);
					mSightPanel.alpha = f;
				});
			}
		}
		else {
			// Leaving the default page hides the sight and resets the flag, so it zooms in again
			// on return.
			mSightTm.localScale = Vector3.one;
			mSightPanel.alpha = 0f;
			mSightVisible = false;
		}
	}

	//------------------------------------------------
	// Stage List
	//------------------------------------------------
	void FillStageList() {
		int maxClearedStageId = Gun.Account.GetMaxClearedStageId();

		for (int stageId=1; stageId<=24; ++stageId) {
			//--- Target 오브젝트와 스테이지 기록을 알아낸다 ---
			string stage = stageId > 8 ? stageId > 16 ? "Hard" : "Normal" : "Easy";
			var item = this.FindChild(string.Format("StageList/Stage_{0}/Stage_Button_{1:D2}", stage, stageId));
			// Uncleared stages get a default record, whose Point is 0.
			var record = stageId <= maxClearedStageId ? Gun.Account.GetStageRecord(stageId) : default(StageRecord);
			var isRecommended = (stageId == maxClearedStageId+1);
			
			SetStageItem(stageId, item, record, isRecommended);
		}
	}

	void SetStageItem(int stageId, GameObject item, StageRecord record, bool recommend) {
		//--- 획득 라벨 VS 추천 국기 표시 ---
		bool drawPoint = record.Point > 0 && !recommend;
		if (drawPoint) {
			//--- 등급 표시 ---
			int grade = record.GetGrade();
			for (int i=1; i<=3; ++i)
				item.FindChild(string.Format("Grade/Grade_{0:D2}", i)).SetActive(i <= grade);
			
			//--- 획득 점수 표시 ---
			item.FindChild<UILabel>("Point_Num").text = record.Point.ToCommaString();
			
			item.FindChild<UIButton>("Background").onClick.Add(new EventDelegate(()=>OnStageClick(stageId)));
			// Cleared buttons also pass drags through, so paging still works when a drag starts on
			// them.
			GunClickable.SetDragAction(item, "Background", OnBackgroundDragStart, OnBackgroundDrag, OnBackgroundDragEnd);
		}
		else {
			item.FindChild("Grade").SetActive(false);
			item.FindChild("Point_Num").SetActive(false);
			
			if (recommend) {
				var labelTm = item.FindChild<Transform>("StageLabel/Stage_Num");
				mSightTm.gameObject.SetActive(true);
				// The sight is moved under the recommended stage's number label and sits at its
				// origin.
				mSightTm.SetParent(labelTm, false);
				mSightTm.localPosition = Vector3.zero;
				mSightTm.localScale = Vector3.one;
				mSightPanel.alpha = 0f;
				
				item.FindChild<UIButton>("Background").onClick.Add(new EventDelegate(()=>OnStageClick(stageId)));
			}
			else {
				item.FindChild("Stage_Unlock_Button").SetActive(true);
				// Locked stages have their collider turned off, so they take no clicks.
				item.FindChild<BoxCollider>("Background").enabled = false;
			}
		}
	}

	//------------------------------------------------
	// Stage List Background Touch
	//------------------------------------------------
	void OnBackgroundDragStart() {
		mDragStartX = mStageList.localPosition.x;
	}

	void OnBackgroundDrag(Vector2 delta) {
		// Turns screen pixels into UI units; on a 1920-pixel-wide screen, a 96 px drag moves 64
		// units.
		float dx = delta.x * ViewWidth / Screen.width;
		float posx = mStageList.localPosition.x + dx;
		mStageList.localPosition = new Vector3(posx, 0, 0);
		mBackground.localPosition = new Vector3(posx/17f, 0, 0); // 추가 스크롤 비율 = 1280/75
	}

	void OnBackgroundDragEnd() {
		float drag = mStageList.localPosition.x - mDragStartX;
		// Past 150 units the page changes: a drag of -200 goes to the next page, while +100 snaps
		// back.
		int ddx = drag < -150 ? 1 : drag > 150 ? -1 : 0;
		OnScrollViewButton(ddx);
	}

	//------------------------------------------------
	// Stage List Selection
	//------------------------------------------------
	void OnStageClick(int stageId) {
		if (mStartingStageId > 0)
			return;
		
		// Kept so the hit effect can be placed at the touch after the ad check calls back.
		mTouchPos = UICamera.currentTouch.pos;
		mStartingStageId = stageId;
		
		GunRankingModeUI.AdsShowingOnStage(stageId, StartStage);
	}

	void StartStage(string videoAdsId) {
		Gun.Assets.StageStart.Play();
		PlayStageHitEffect();

		var info = new StageStartInfo() {
			StageId = StageId.Staging(mStartingStageId),
			GunKey = Gun.LocalData.RecentGunKey,
			ShapeId = Gun.LocalData.RecentShapeId,
			VideoAdsId = videoAdsId,
		};
		GunStageStarter.Start(info);
	}

	void PlayStageHitEffect() {
		var hitObj = this.FindChild("Hit");
		hitObj.SetActive(true);
		
		// The touch is turned into a world point of the UI camera before InverseTransformPoint
		// places the hit effect in this layer's space.
		var uiCamera = Gun.UIManager.UICamera;
		Vector2 uiClickPos = uiCamera.ViewportToWorldPoint(uiCamera.ScreenToViewportPoint(mTouchPos));
		Vector2 localClickPos = transform.InverseTransformPoint(uiClickPos);
		var hitTm = hitObj.transform;
		hitTm.localPosition = localClickPos;

		var hitTexture = hitObj.GetComponent<UITexture>();
		this.FloatLerp(0f, 1f, 0.5f, (float f) => {
			// The color goes from red to white as it fades out over 0.5 s.
			hitTexture.color = new Color(1f,f,f, 1f-f);
		});
	}

	//------------------------------------------------
	// Bottom Button
	//------------------------------------------------
	void OnSettingButton() {
		Gun.Assets.UISound1.Play();
		Gun.UIManager.AddLayer<GunSettingUI>("Setting");
	}

	void OnAchievementButton() {
		Gun.Assets.UISound1.Play();
		Gun.UIManager.AddLayer<GunAchievementUI>("Achievement");
	}

	void OnUpgradeButton()
	{
		Gun.Assets.UISound1.Play();
		Gun.UIManager.AddLayer<GunUpgradeUI>("Upgrade");
	}
}

} // namespace GunStrider
