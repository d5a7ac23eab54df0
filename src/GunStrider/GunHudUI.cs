/*
 * In-stage HUD: Init caches the cameras, container and child objects that every other method uses,
 * so it must run first. OnStartStage and OnClearStage bind and release the current stage and empty
 * the shared tweener list. Update fades the blood overlay and drives all registered tweeners from
 * one looping unscaled clock, while ShowTurn and the counter coroutine play timed banners.
 * AttachedUI keeps UI elements over world objects by converting world position to viewport with
 * the main camera, then to container-local coordinates with the UI camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunHudUI : GunUIBase
	{
		private const float BloodSpeed = 0.5f;

		public Transform Container { get { return mContainer; } }

		private GunStage mStage;

		private Transform mContainer;
		private Camera mWorldViewCamera;
		private Camera mUICamera;

		private UITexture mBloodEffect;
		private float mBloodAlpha;

		private GameObject mTurnObj;
		private float mTweenTime;
		private float mTweenDuration = 1f;
	
		private GameObject mCounterObj;

		private GameObject mDialog;

		List<UITweener> mTweeners = new List<UITweener>();

		public override void Init()
		{
			// Passing true makes the pause fire on press-down rather than on click.
			GunClickable.SetAction(gameObject, "Top_Info/Pause_Icon", () => OnPauseButton(), true);

			mContainer = this.FindChild<Transform>("Container");
			mWorldViewCamera = Camera.main;
			mUICamera = Gun.UIManager.UICamera;

			mBloodEffect = gameObject.FindChild<UITexture>("BloodEffect");

			mTurnObj = gameObject.FindChild("Turn");
			mCounterObj = gameObject.FindChild("Fight_Count");

			mDialog = gameObject.FindChild("Dialog");
		}

		public void OnStartStage(GunStage stage)
		{
			mStage = stage;
			mTweeners.Clear();
			SetActive(true);
		}

		public void OnClearStage()
		{
			mStage = null;
			mTweeners.Clear();
			SetActive(false);
			mCounterObj.SetActive(false);
			mTurnObj.SetActive(false);
			mBloodEffect.gameObject.SetActive(false);
		}

		public override void OnBackButton()
		{
			if(Gun.Stage != null)
				Gun.Stage.OnBackButton();
		}
	
		/// <summary>
		/// Close only logs a warning, so the HUD stays open; hiding goes through OnClearStage.
		/// </summary>
		public override void Close(bool immediate = false)
		{
			GunDebug.LogWarn("Attempt to close HUD");
		}

		void OnPauseButton()
		{
			if(mStage == null)
				return;
		
			Gun.Assets.UISound1.Play();
		
			mStage.Pause();
		}

		public void SetUIViewportPos(Transform tm, Vector3 viewportPos)
		{
			// The result is held as Vector2, so the element's local z is set to 0.
			Vector2 worldPos = mUICamera.ViewportToWorldPoint(viewportPos);
			Vector2 localPos = mContainer.InverseTransformPoint(worldPos);
			tm.localPosition = localPos;
		}

		public Vector3 WorldToViewport(Vector3 worldPos, float yOffset = 0)
		{
			worldPos.y += yOffset;
			return mWorldViewCamera.WorldToViewportPoint(worldPos);
		}

		public Vector3 ScreenToViewport(Vector3 screenPos)
		{
			return mWorldViewCamera.ScreenToViewportPoint(screenPos);
		}

		public AttachedUI AddAttachedUI(Transform uiTm, Transform worldParentTm, Vector3 worldOffset)
		{
			uiTm.SetParent(mContainer, false);
		
			AttachedUI res = new AttachedUI(this, uiTm, worldParentTm, worldOffset);
			res.UpdatePos();
			return res;
		}

		public BoxCollider GetPauseButton()
		{
			return this.FindChild<BoxCollider>("Top_Info/Pause_Icon");
		}

		void Update()
		{
			if(mBloodAlpha > 0)
			{
				// At 0.5 per second a full flash from ShowBloodEffect fades from 1 to 0 in 2 s,
				// and the object is deactivated once alpha reaches 0.
				mBloodAlpha -= Time.deltaTime * BloodSpeed;
				mBloodEffect.alpha = mBloodAlpha;
				mBloodEffect.gameObject.SetActive(mBloodAlpha > 0);
			}
		
			// Unscaled time keeps the tweeners moving even while Time.timeScale is 0. The clock
			// wraps to 0 after passing mTweenDuration, so ratio stays within 0 to 1.
			mTweenTime += Time.unscaledDeltaTime;
			if(mTweenDuration < mTweenTime)
				mTweenTime = 0;

			var ratio = mTweenTime / mTweenDuration;
			for(int i = 0; i < mTweeners.Count; i++)
				mTweeners[i].Sample(ratio, false);
		}

		public void ShowBloodEffect()
		{
			mBloodAlpha = 1;
		}
	
		private static readonly Color[] mTurnColor = new Color[]
		{
			LUtil.Color("#FFFFFF"),
			LUtil.Color("#62D54D"),
			LUtil.Color("#F3C505"),
			LUtil.Color("#F36305"),
			LUtil.Color("#FF0000"),
		};
	
		public void ShowTurn(int turnCount)
		{
			mTurnObj.SetActive(true);
		
			var turnTm = mTurnObj.transform;
			Vector3 pos = turnTm.localPosition;
		
			// Turn 12 shows sprite Img_Text_9, and turn 0 or below shows Img_Text_1.
			mTurnObj.FindChild<UISprite>("Img_Text").spriteName = "Img_Text_" + LMath.Clamp(turnCount, 1, 9);

			// Turn 1 takes the first color, and turns 5 and above take the last.
			Color targetColor = mTurnColor[LMath.Clamp(turnCount - 1, 0, mTurnColor.Length - 1)];
			mTurnObj.FindChild<UISprite>("Img_Text").color = targetColor;
			mTurnObj.FindChild<UISprite>("Img_Text_Turn").color = targetColor;

			var curve = Gun.Assets.StageViewScroll;
		
			this.FloatLerp(new float[] { 0.5f, 0.25f, 1.3f, 0.25f },
				delegate(int index, float f)
				{
					// Only phases 1 and 3 move the banner: phase 1 slides x from -1080 to -640
					// along the curve, and phase 3 plays it back by evaluating 1-f. The other
					// phases hold it, and the final delegate hides the banner.
					if(index == 1)
					{
						pos.x = LMath.Lerp(-1080, -640, curve.Evaluate(f));
						turnTm.localPosition = pos;
					}
					else if(index == 3)
					{
						pos.x = LMath.Lerp(-1080, -640, curve.Evaluate(1-f));
						turnTm.localPosition = pos;
					}
				},
				delegate()
				{
					mTurnObj.SetActive(false);
				});
		}

		public void AddTweener(UITweener[] tweens)
		{
			for(int i = 0; i < tweens.Length; i++)
			{
				mTweeners.Add(tweens[i]);
				// Disabled tweeners don't animate themselves; Update samples them all with the
				// shared ratio until the list is cleared.
				tweens[i].enabled = false;
			}
		}
	
		public void StartCounter(string dialogMsg, float delaySec)
		{
			StartCoroutine(_StartCounter(dialogMsg, delaySec));
		}
	
		IEnumerator _StartCounter(string dialogMsg, float delaySec)
		{
			mDialog.SetActive(dialogMsg.IsValid());
			SetLabel(mDialog, "Text", dialogMsg);
		
			// For delaySec 5: the dialog shows for 2.5 s, Ready appears at 3 s, Fight at 4.5 s,
			// and the counter hides at 5.5 s.
			yield return new WaitForSeconds(delaySec - 2.5f);
			
			mDialog.SetActive(false);
			
			yield return new WaitForSeconds(0.5f);

			var sprite = mCounterObj.FindChild<UISprite>("ImageText");
			var ticker = sprite.GetComponent<GunTickScaler>();

			mCounterObj.SetActive(true);

			sprite.spriteName = "ImgText_Ready";
			ticker.Tick();
			GunAudioAsset.Play("UI/Sound_UI_ETC_AlarmReady", 1f);

			yield return new WaitForSeconds(1.5f);
		
			sprite.spriteName = "ImgText_Fight!";
			ticker.Tick();
			GunAudioAsset.Play("UI/Sound_UI_ETC_AlarmFight", 1f);

			yield return new WaitForSeconds(1f);
		
			mCounterObj.SetActive(false);
		}

		// inner class
		public class AttachedUI
		{
			private GunHudUI mHud;
			private Transform mTm;
		
			private Transform mParent;
			private Vector3 mOffset;
		
			private Vector3 mLastPos;

			public GameObject gameObject { get { return mTm.gameObject; } }
		
			public AttachedUI(GunHudUI hud, Transform tm, Transform parent, Vector3 offset)
			{
				mHud = hud;
				mTm = tm;
				mParent = parent;
				mOffset = offset;

				// Starting at MinValue makes the first UpdatePos always place the element.
				mLastPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			}
		
			public void UpdatePos()
			{
				Vector3 pos = mParent.position + mOffset;

				// Only a change of the target world point triggers a move, so a camera move alone
				// is not picked up.
				if(mLastPos == pos)
					return;
				mLastPos = pos;

				mHud.SetUIViewportPos(mTm, mHud.WorldToViewport(pos));
			}
		
			public void Destroy()
			{
				LExtenstion.Destroy(gameObject);
			}
		}
	}
}
