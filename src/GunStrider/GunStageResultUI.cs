/*
 * Runs the end-of-stage result screen. Init picks one of three panels (stage clear, stage failed,
 * ranking clear) from the stage type and the outcome, builds the player model, and starts a
 * coroutine that reveals records, gold, and then grade or rank step by step with sounds. A tap on
 * the background sets the shared mSkipResult flag. That flag turns each Wait into a one-frame
 * yield, mutes SoundPlay and makes PlayScoreCalc jump to its final value, so the sequence finishes
 * almost at once. The bottom buttons stay disabled until a sequence calls SetButtonEnable(true);
 * Retry, Next, share and video-ad rewards then run through ad and server callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using IxriVo;

namespace GunStrider
{
    public class GunStageResultUI : GunUIBase
    {
		GunStage mStage;
		bool mSuccess;
		StageRecord mStageRecord;
		/// <summary>
		/// Never null after Init, because a missing server result is replaced by an empty one with
		/// zero ranks and empty gold info.
		/// </summary>
		S_StageResult mStageResultPacket;

		/// <summary>
		/// Radio over the three result panels: index 0 is clear, 1 is failed and 2 is ranking, as
		/// passed to Change by the Show methods.
		/// </summary>
		GunRadioUI mPanelRadio;

		GunAudioAsset mTingSound, mScoreSound;
		
		/// <summary>
		/// Set by a background tap; it is set back to false before the grade shots, the closing
		/// rank sound and the video gold, so those still play.
		/// </summary>
		bool mSkipResult;

		GunPlayer mPlayerModel;
		GunModelTouchpad mTouchpad;
		
		/// <summary>
		/// Music from the win or lose jingle, faded out when leaving the screen; the ranking path
		/// never sets it, hence the null checks.
		/// </summary>
		GunAudioAsset.Instance mSoundInst;

		public void Init(GunStage stage, bool success, StageRecord record, S_StageResult resultPkt)
		{
			mStage = stage;
			mSuccess = success;
			mStageRecord = record;
			mStageResultPacket = resultPkt;
			// Without a packet, mNoPacket keeps the video-ad button from being shown, and the zero
			// defaults let ShowReward and RankingClear run unchanged.
			if (mStageResultPacket == null)
			{
				mNoPacket = true;
				mStageResultPacket = new S_StageResult();
				mStageResultPacket.GoldInfo = new StageGoldInfo();
				mStageResultPacket.CurrRank = 0;
				mStageResultPacket.PrevRank = 0;
			}
			
			mTingSound = GunAudioAsset.Load("UI/Sound_UI_Score_Result");
			mScoreSound = GunAudioAsset.Load("UI/Sound_UI_Score_Calculate");

			// Next replaces Retry only for a successful normal stage; failed stages and ranking
			// stages get Retry.
			InitButtons(stage.StageType == StageType.Staging && success);
			// Must run before the Show methods, which use mPlayerModel and mTouchpad.
			LoadCharModel();

			mPanelRadio = new GunRadioUI(gameObject, "StageClear", "StageFailed", "RankingClear");

			// Any other stage type starts no sequence, so the buttons stay disabled.
			if (stage.StageType == StageType.Staging)
			{
				if (success)
				{
					ShowStageSuccess();
				}
				else
				{
					ShowStageFailed();
				}
			}
			else if (stage.StageType == StageType.Ranking)
			{
				ShowRankingClear();
			}
		}
		
		void InitButtons(bool showNextButton)
		{
			ButtonAction("Button/Home/Background_button",    delegate{ OnHomeButton(); });
			ButtonAction("Button/Upgrade/Background_button", delegate{ OnUpgradeButton(); });
			ButtonAction("Button/Retry/Background_button",   delegate{ OnRetryButton(); });
			ButtonAction("Button/Next/Background_button",    delegate{ OnNextButton(); });
			ButtonAction("Button/Share/Background_button",   delegate{ OnShareButton(); });
			// The background tap stays live while the buttons are disabled and is what triggers
			// skipping.
			GunClickable.SetAction(gameObject, "Background", () => mSkipResult = true);
			
			SetButtonEnable(false);
			
			gameObject.FindChild("Button/Retry").SetActive(!showNextButton);
			gameObject.FindChild("Button/Next").SetActive(showNextButton);
		}
		
		/// <summary>
		/// Share is not in this list, so it stays clickable during the reveal.
		/// </summary>
		void SetButtonEnable(bool enableValue)
		{
			gameObject.FindChild<UIButton>("Button/Home/Background_button").isEnabled = enableValue;
			gameObject.FindChild<UIButton>("Button/Upgrade/Background_button").isEnabled = enableValue;
			gameObject.FindChild<UIButton>("Button/Retry/Background_button").isEnabled = enableValue;
			gameObject.FindChild<UIButton>("Button/Next/Background_button").isEnabled = enableValue;
			
			if (enableValue)
			{
				// Enabling also tells the user guide the stage id, the first-clear flag and the
				// outcome.
				Gun.UserGuide.OnStageResultUI(gameObject, mStage.StartInfo.StageId, mStageResultPacket != null && mStageResultPacket.FirstClear, mSuccess);
			}
		}
		
		void SoundPlay(GunAudioAsset sound)
		{
			if (mSkipResult) return;
			sound.Play();
		}
		YieldInstruction Wait(float sec)
		{
			// A null yield inside a coroutine waits one frame, so a skipped sequence moves on
			// almost at once.
			if (mSkipResult) return null;
			return new WaitForSeconds(sec);
		}
		
		//-------------------------------------------- Stage Success

		void ShowStageSuccess()
		{
			// The difficulty radio indexes Easy, Normal and Hard by the enum's integer value.
			var panel = mPanelRadio.Change(0);
			SetLabel(panel, "Stage_Label", "Stage {0}".Fmt(mStage.StartInfo.StageId));
			GunRadioUI diffRadio = new GunRadioUI(panel,
				"Stage_Label/Difficulty Easy",
				"Stage_Label/Difficulty Normal",
				"Stage_Label/Difficulty Hard");
			diffRadio.Change((int)mStage.Difficulty);
			StartCoroutine(StageSuccess(panel));
		}
		
		IEnumerator StageSuccess(GameObject panel)
		{
			var sound = GunAudioAsset.Load("UI/Sound_UI_MusicalFX_Win");
			sound.Play(out mSoundInst);
			mPlayerModel.Anim.Success();
			
			yield return Wait(0.7f);
			// ShowRecord and ShowReward are IEnumerables, so their yields are passed on one by one
			// to keep this coroutine's timing.
			foreach(var r in ShowRecord(panel)) yield return r;
			yield return Wait(0.7f);
			foreach(var r in ShowReward(panel)) yield return r;
			
			yield return Wait(0.7f);
			var grade = mStageRecord.GetGrade();
            var gradeBullets = new GunUIItemList(panel,
                "Grade/Grade_01",
                "Grade/Grade_02",
                "Grade/Grade_03");
			var gradeSound = GunAudioAsset.Load("UI/Sound_UI_Result_ClearImpact");
            for(int i=0; i<grade; i++)
            {
                // Cleared on each bullet so every grade shot plays with its 0.3s spacing, even
                // after a skip.
                mSkipResult = false;
                gradeBullets[i].SetActive(true);
                // Aims at 180° ± 45°; for example, a random 30 gives 210°, so the target is (sin,
                // 0, cos) ≈ (-0.5, 0, -0.87).
                var rot = LMath.DegToRad(180f + LRandom.RandFloat(-45f, 45f));
                var targetPos = new Vector3(LMath.Sin(rot), 0f, LMath.Cos(rot));
                mPlayerModel.Anim.Shoot(targetPos);
                gradeSound.Play();
                yield return Wait(0.3f);
            }
            var button = panel.FindChild("Clear_Condition_Button/Icon");
            // The clear-condition hint appears only when fewer than 3 grades were earned.
            button.SetActive(grade < 3);
            ButtonAction(button, string.Empty, delegate { OnClearConditionButton(); });
            
            SetButtonEnable(true);
            mTouchpad.AutoRotate = 10;
		}

		//-------------------------------------------- Stage Failed

		void ShowStageFailed()
		{
			// On failure the lose music plays, Share is hidden, and the model shows a death pose
			// with the gun hidden, eyes closed and tap-to-shoot off.
			var sound = GunAudioAsset.Load("UI/Sound_UI_MusicalFX_Lose");
			sound.Play(out mSoundInst);
			
			var panel = mPanelRadio.Change(1);
			SetLabel(panel, "Stage_Label", "Stage {0}".Fmt(mStage.StartInfo.StageId));
			GunRadioUI diffRadio = new GunRadioUI(panel,
				"Stage_Label/Difficulty Easy",
				"Stage_Label/Difficulty Normal",
				"Stage_Label/Difficulty Hard");
			diffRadio.Change((int)mStage.Difficulty);
			
			gameObject.FindChild("Button/Share").SetActive(false);
			
			var gun = mPlayerModel.AttachedGun;
			gun.SetVisible(false, false);
			mPlayerModel.Anim.DeathPose(50f);
			mPlayerModel.Material.SetEyeColor(mPlayerModel.EyeClose);
			mTouchpad.ClickToShot = false;
			StartCoroutine(StageFailed(panel));
		}
		
		/// <summary>
		/// Shows the "you die" backdrop after one second (one frame if skipped), then enables the
		/// buttons; no record or reward is shown on failure.
		/// </summary>
		IEnumerator StageFailed(GameObject panel)
		{
			var back = panel.FindChild("Background_YouDie");
			back.SetActive(false);
			yield return Wait(1f);
			
			back.SetActive(true);
			GunAudioAsset.Play("UI/Sound_UI_Result_DieImpact");
			
			SetButtonEnable(true);
		}
		
		//-------------------------------------------- Ranking Clear
		
		void ShowRankingClear()
		{
			var panel = mPanelRadio.Change(2);
			mTouchpad.AutoRotate = 10;
			GunRadioUI diffRadio = new GunRadioUI(panel,
				"Difficulty/Diehard",
				"Difficulty/Nightmare");
			// The ranking panel has only two difficulty entries, so an enum value of 1 picks
			// Diehard and 2 picks Nightmare.
			diffRadio.Change((int)mStage.Difficulty - 1);
			StartCoroutine(RankingClear(panel));
		}
		IEnumerator RankingClear(GameObject panel)
		{
			mPlayerModel.Anim.BulletTime();
			yield return Wait(0.7f);
			foreach(var r in ShowRecord(panel)) yield return r;
			yield return Wait(0.7f);
			foreach(var r in ShowReward(panel)) yield return r;
			
			yield return Wait(0.7f);
			var prevRankUI = panel.FindChild("MyRank/Ex_Rank");
			var currRankUI = panel.FindChild("MyRank/Current_Rank");
			int prevRank = mStageResultPacket.PrevRank;
			// Smaller rank numbers are better, so currRank < prevRank means the player moved up.
			int currRank = mStageResultPacket.CurrRank;
			
			currRankUI.SetActive(true);
			var currLabel = currRankUI.FindChild<UILabel>("Rank_Label");
			
			// Ordinal suffixes are set on both labels even when the previous-rank block stays
			// hidden.
			SetLabel(currRankUI, "th_Label", LStringGrammar.GetOrdinalPostfix(currRank));
			SetLabel(prevRankUI, "th_Label", LStringGrammar.GetOrdinalPostfix(prevRank));
			
			if (currRank < prevRank)
			{
				prevRankUI.SetActive(true);
				SetLabel(prevRankUI, "Rank_Label", prevRank.ToString());
				// The label first shows the old rank before moving to the new one.
				currLabel.text = prevRank.ToString();
				SoundPlay(mTingSound);
				yield return Wait(0.5f);
				// For example, prev 150 and curr 100 give 0.5s, while a gap of 1000 would give 10s
				// and is clamped to 2s.
				var duration = LMath.Clamp((prevRank - currRank) * 0.01f, 0.2f, 2f);
				// Here from is the larger old rank, so PlayScoreCalc's from < to check sends it
				// straight to writing currRank.
				foreach(var r in PlayScoreCalc(currLabel, prevRank, currRank, duration)) yield return r;
			}
			else
			{
				currLabel.text = currRank.ToString();
				SoundPlay(mTingSound);
			}
			
			yield return Wait(0.5f);
			// Cleared so the closing sound plays even after a skip.
			mSkipResult = false;
			SoundPlay(Gun.Assets.StageStart);
			currLabel.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			
			SetButtonEnable(true);
		}

		//-------------------------------------------- Common
		
		IEnumerable ShowRecord(GameObject panel)
		{
            var recordLabels = new GunUIItemList(panel,
                "Record/ChainKill/Record_Label",
                "Record/Point/Record_Label",
                "Record/NPC/Record_Label"
            );
            
            recordLabels[0].GetComponent<UILabel>().text = mStageRecord.ChainKill.ToString();
            recordLabels[1].GetComponent<UILabel>().text = mStageRecord.Point.ToCommaString();
            recordLabels[2].GetComponent<UILabel>().text = mStageRecord.NpcKill.ToString();
            for (int i=0; i<3; i++)
            {
                recordLabels[i].SetActive(true);
                if (i == 0)
                {
                    // The chain-kill feedback sprite appears only when the stat table returns a
                    // name for this count.
                    var sprite = mStage.Stat.GetChainKillSpriteName(mStageRecord.ChainKill);
                    if (sprite != null)
                    {
                        GameObject feedback = panel.FindChild("Record/ChainKill/Feedback");
                        feedback.GetComponent<UISprite>().spriteName = sprite;
                        feedback.SetActive(true);
                    }
                }
                SoundPlay(mTingSound);
                yield return Wait(0.2f);
            }
		}
		/// <summary>
		/// Counts base gold up from 0 and shows the ad button, then counts any bonus on top on the
		/// same label, then shows first-clear gold.
		/// </summary>
		IEnumerable ShowReward(GameObject panel)
		{
			var goldInfo = mStageResultPacket.GoldInfo;
			int pureGold, bonusGold;
			goldInfo.ExtractGold(out pureGold, out bonusGold);

            var goldLabel = panel.FindChild<UILabel>("Reward/Reward/Gold_Label");
			// Takes 0.002s per gold, clamped to 0.2–1s: 300 gold counts for 0.6s, and 500 or more
			// for 1s.
			foreach(var r in PlayScoreCalc(goldLabel, 0, pureGold, LMath.Clamp(pureGold * 0.002f, 0.2f, 1f), true)) yield return r;
			
			ShowVideoAdsButton();
			if (bonusGold > 0)
			{
				yield return Wait(0.5f);
                panel.FindChild("Reward/Reward/Option_Label").SetActive(true);
                var bonusLabel = panel.FindChild<UILabel>("Reward/Reward/Bonus_Label");
				bonusLabel.gameObject.SetActive(true);
                bonusLabel.text = "+{0}%".Fmt(goldInfo.GoldBonus);
                SoundPlay(mTingSound);
                yield return Wait(0.5f);
                foreach (var r in PlayScoreCalc(goldLabel, pureGold, pureGold + bonusGold, 
                    LMath.Clamp((float)bonusGold / pureGold, 0.5f, 1), true))
                    yield return r;
			}
			
			if (goldInfo.FirstClearGold > 0)
			{
				var firstClear = panel.FindChild("Reward/FirstClear");
				// A panel without this child skips the first-clear display.
				if (firstClear != null)
				{
					yield return Wait(0.5f);
					firstClear.SetActive(true);
					
					yield return Wait(0.5f);
					var firstGoldLabel = firstClear.FindChild<UILabel>("Gold_Label");
					foreach(var r in PlayScoreCalc(firstGoldLabel, 0, goldInfo.FirstClearGold, 0.8f, true)) yield return r;
				}
			}
		}
		
		/// <summary>
		/// Writes interpolated, rounded values frame by frame while from &lt; to, and stops early
		/// on a skip; in every case the exact target is written last. For example, counting 0 to
		/// 500 over 1s shows 200 at 0.4s. A null prepend becomes empty.
		/// </summary>
		IEnumerable PlayScoreCalc(UILabel label, int from, int to, float duration, bool useComma = false, string prepend = null)
		{
			if(prepend == null) prepend = string.Empty;
            if (from < to)
            {
                SoundPlay(mScoreSound);
                float elapsed = 0;
                while (elapsed < duration && !mSkipResult)
                {
                    elapsed += Time.deltaTime;
                    var t = (elapsed / duration).Saturate();
                    var curr = from.Lerp(to, t).Round();
                    label.text = prepend + (useComma ? curr.ToCommaString() : curr.ToString());
                    yield return null;
                }
                // Stops the count sound started above, whether the loop ran out or was skipped.
                mScoreSound.Stop();
            }
            label.text = prepend + (useComma ? to.ToCommaString() : to.ToString());
		}

		
        /// <summary>
        /// Adds the touchpad component only once, builds the model from the stage player's shape
        /// id, mounts it on ModelBase with that player's gun asset, then scales the base by
        /// CameraFovUtil.CharacterScale.
        /// </summary>
        void LoadCharModel()
        {
			var modelRoot = gameObject.FindChild("Character_Model");
			if (mTouchpad == null) mTouchpad = modelRoot.FindChild("Touchpad").AddComponent<GunModelTouchpad>();
			
            var modelId = mStage.Player.ShapeId;
            var model = GunPlayer.Create(modelId);
            GameObject modelBase = modelRoot.FindChild("ModelBase");
            model.InitForLobby(modelBase.transform, Vector3.zero, Gun.Account.HaveMuffler());
            mTouchpad.SetPlayer(model);
            model.AttachedGun.Attach(mStage.Player.AttachedGun.Asset);
            mPlayerModel = model;
            
			var scale = CameraFovUtil.CharacterScale;
			modelBase.transform.localScale = new Vector3(scale, scale, scale);
        }
        
		void OnHomeButton()
		{
			Gun.Assets.UISound1.Play();
			// Closes this layer before the lobby switch; music fades over 0.8s if a jingle is
			// playing.
			Close();
			mStage.GotoLobby();
			if (mSoundInst != null) mSoundInst.FadeOut(0.8f);
		}

		void OnUpgradeButton()
		{
			Gun.Assets.UISound1.Play();
			Gun.UIManager.AddLayer<GunUpgradeUI>("Upgrade");
		}

		/// <summary>
		/// Shared by Retry and Next and never cleared here, so only the first press of either
		/// starts a stage; later presses buzz.
		/// </summary>
		bool mRetrying;
		void OnRetryButton()
		{
			if (mRetrying)
			{
				Gun.Assets.BuzzSound.Play();
				return;
			}
			mRetrying = true;
			
			Gun.Assets.UISound1.Play();
			// The stage restarts inside the ad callback, with the ad's id, the latest shape id and
			// Retry set on the start info.
			GunRankingModeUI.AdsShowingOnStage(mStage.StartInfo.StageId, delegate(string videoAdsId) {
				var prev = mStage.StartInfo;
				prev.ShapeId = Gun.LocalData.RecentShapeId;
	            prev.VideoAdsId = videoAdsId;
                prev.Retry = true;
                GunStageStarter.Start(prev);

                if (mSoundInst != null) mSoundInst.FadeOut(0.8f);
            });
		}

        void OnNextButton()
        {
            if (mRetrying)
            {
                Gun.Assets.BuzzSound.Play();
                return;
            }
            mRetrying = true;
            Gun.Assets.UISound1.Play();
                       
            // For other stage types the press only plays the click and sets mRetrying.
            if (mStage.StageType == StageType.Staging)
            {
				var prev = mStage.StartInfo;
				var nextId = prev.StageId + 1;
                GunRankingModeUI.AdsShowingOnStage(nextId, delegate(string videoAdsId) {
	                var stageData = Gun.GameData.GetStageData(nextId);
	                // With no data for the next id no stage starts, though the music still fades.
	                if (stageData != null)
	                {
						prev.StageId = nextId;
						prev.ShapeId = Gun.LocalData.RecentShapeId;
	                    prev.VideoAdsId = videoAdsId;
	                    GunStageStarter.Start(prev);
	                }

		            if (mSoundInst != null) mSoundInst.FadeOut(0.8f);
                });
            }
        }
		
		public override void OnBackButton()
        {
            // Back acts as Home rather than the base class's close.
            OnHomeButton();
        }
        
        void OnClearConditionButton()
        {
            Gun.Assets.UISound1.Play();
			GunPopupUI.Show(GunPopupUI.PopupType.Clear_Condition);
        }
        
		bool mShared;
		/// <summary>
		/// Works once: it shares, hides the button and reports the share achievement flag;
		/// OnShareSuccess applies any returned account.
		/// </summary>
		void OnShareButton()
		{
			if (mShared)
			{
				Gun.Assets.BuzzSound.Play();
				return;
			}
			mShared = true;
			Gun.Assets.UISound1.Play();
			
			GunFacebook.Share();
	    	gameObject.FindChild("Button/Share").SetActive(false);
	        
			// Facebookでシェアボタンを押した場合
            var flagPkt = new C_AchieveFlag();
            flagPkt.Flag = AchievementCondition.FBShare;
            Gun.ServerComm.Send<S_Achieve>("AchieveFlag",
                flagPkt,
                OnShareSuccess,
                null, null);
		}
		
		void OnShareSuccess(S_Achieve pkt, object userData)
		{
			if (pkt.Account != null)
			{
				Gun.Account.UpdateWithEvent(pkt.Account);
			}
			
		}
		
		/// <summary>
		/// True when Init received no server result.
		/// </summary>
		bool mNoPacket = false;
		/// <summary>
		/// Shows and pulses the ad button on the active panel; ButtonAction replaces earlier
		/// handlers, so repeated calls don't stack.
		/// </summary>
		void ShowVideoAdsButton()
		{
			if (mNoPacket) return;
			var panel = mPanelRadio.Active;
			var videoAdsButton = panel.FindChild("Reward/Reward/Ad_Video_Button");
			videoAdsButton.SetActive(true);
			var ticker = videoAdsButton.GetComponent<GunTickScaler>();
			if (ticker != null)
			{
				ticker.Tick();
			}
			ButtonAction(videoAdsButton, "Button", delegate { OnVideoAdsButton(); });
		}
		void OnVideoAdsButton()
		{
			// The reward request is sent only when the ad reports true, keyed by this run's id.
			GunAdvertisement.StartAds(AdvertiseZone.stage_result, delegate(bool ret) {
				if (ret)
				{
					var pkt = new C_StageVideoAds();
					pkt.RunId = mStage.RunId;
					Gun.ServerComm.Send<S_StageVideoAds>("StageVideo", pkt, OnStageVideoSuccess, null, null);
				}
			});
		}
		
		void OnStageVideoSuccess(S_StageVideoAds pkt, object userData)
		{
			// The screen may have closed while the ad and the request ran; in that case nothing is
			// updated.
			if (!Gun.UIManager.IsValid(this)) return;
			var panel = mPanelRadio.Active;
			panel.FindChild<UIButton>("Reward/Reward/Ad_Video_Button/Button").isEnabled = false;
			Gun.Account.UpdateWithEvent(pkt.Account);
			
			// Cleared so the gold count below runs even after an earlier skip.
			mSkipResult = false;
			StartCoroutine(ShowVideoGoldReward(pkt.Gold));
		}
		
		/// <summary>
		/// Slides the reward block 160 units left along the scroll curve over 0.5s while fading the
		/// ad button, then counts "+ gold" and pulses the label.
		/// </summary>
		IEnumerator ShowVideoGoldReward(int gold)
		{
			SoundPlay(mTingSound);
			
			var panel = mPanelRadio.Active;
			var slide = panel.FindChild("Reward/Reward");
			var slideTm = slide.transform;
			var goldLabel = slide.FindChild<UILabel>("AdsGold_Label");
			goldLabel.gameObject.SetActive(true);
			var videoButton = slide.FindChild<UIWidget>("Ad_Video_Button");
			var slideCurve = Gun.Assets.StageViewScroll;
			
			var pos = slideTm.localPosition;
			this.FloatLerp(0f, 1f, 0.5f, delegate(float f){
				pos.x = LMath.Lerp(0f, -160f, slideCurve.Evaluate(f));
				slideTm.localPosition = pos;
				videoButton.alpha = 1f - f;
			});
			
			// A plain WaitForSeconds, so this pause is not shortened by a skip.
			yield return new WaitForSeconds(1f);
			
			foreach(var r in PlayScoreCalc(goldLabel, 0, gold, LMath.Clamp(gold * 0.002f, 0.2f, 1f), true, "+ "))
				yield return r;
			yield return Wait(0.5f);
			var ticker = goldLabel.GetComponent<GunTickScaler>();
			if (ticker != null)
			{
				ticker.Tick();
			}
			SoundPlay(Gun.Assets.StageStart);
		}
    }
}
