/*
 * Drives the bullet-time UI. Notice is a cut-in panel with the player's character sprite and eye
 * effects, slid and faded by a curve sampled at a normalized time. Gauge is a circular meter that
 * remembers its state, so child objects are toggled only on a change of state, while fill, flame
 * and countdown text update on every call.
 */
using UnityEngine;
using IxriVo;
using System.Linq;

namespace GunStrider
{
	public class GunBulletTimeUI
	{
		public class Notice
		{
			UIPanel mParent;
			Transform mCharacter;
			Transform mImageText;
			AnimationCurve mCurve;
			
			public Notice(GameObject parent)
			{
				mParent = parent.GetComponent<UIPanel>();
				mCharacter = parent.FindChild<Transform>("CutScene_Character");
				mImageText = parent.FindChild<Transform>("CutScene_Text");
				
				mCurve = Gun.Assets.BulletNoticeSlide;
				
				mParent.gameObject.SetActive(false);
				
				SetPlayerCharacter(Gun.Player);
			}
			
			void SetPlayerCharacter(GunPlayer player)
			{
				mCharacter.GetComponent<UISprite>().spriteName = "CutScene_" + player.ShapeId;

				foreach (var child in mCharacter.gameObject.Children())
				{
					child.SetActive(false);
				}
				{
					var eye = mCharacter.FindChild("Eye_" + player.ShapeId);
					eye.gameObject.SetActive(true);
					// remove child in 1st
					for (var i = 0; i < eye.childCount; ++i)
					{
						var child = eye.GetChild(i);
						// Old effects are cleared from every eye slot first, so a repeated call
						// does not stack effect instances.
						child.DestroyChildren();
					}
					// add child in 2nd
					for (var i = 0; i < eye.childCount; ++i)
					{
						var child = eye.GetChild(i);

						// One eye effect is added per child slot, centered on it, with its
						// renderers set to queue 3100 so they sort after standard transparent
						// geometry (queue 3000).
						var fx = LUtil.Instantiate("Effect/FXEye_UI").transform;
						fx.SetParent(child,false);
						fx.localPosition = Vector3.zero;
						
						SetTransparentRenderQueue(fx,3100);
					}
					
				}
			}
			
			public void Open()
			{
				mParent.gameObject.SetActive(true);

				var tweens = mParent.gameObject.GetComponentsInChildren<UITweener>(true);
				for (int i = 0; i < tweens.Length; ++i)
				{
					tweens[i].ResetToBeginning();
					tweens[i].PlayForward();
				}
			}
			
			public void Close()
			{
				mParent.gameObject.SetActive(false);
			}
			
			public void Animate(float time)
			{
				var show = mCurve.Evaluate(time);
				
				// The curve value moves character and text 700 units in opposite directions: show
				// 0 puts the character at x -250 and the text at 320, show 1 puts them at 450 and
				// -380.
				float charX = -250 + 700 * show;
				mCharacter.SetLocalX(charX);
				
				float textX = 320 - 700 * show;
				mImageText.SetLocalX(textX);
				
				// Alpha follows the nearer end of time: at time 0.1 it is 0.7, fully opaque from
				// about 0.143 to 0.857, and back to 0 at time 1.
				mParent.alpha = LMath.Saturate(LMath.Min(time, 1-time) * 7);
			}

			static void SetTransparentRenderQueue(Transform tm, int renderQueue)
			{
				foreach (var renderer in tm.GetComponentsInChildren<Renderer>())
				{
					renderer.material.renderQueue = renderQueue;
				}
			}
		}
		
		public class Gauge
		{
			enum State
			{ 
				Invalid,
				Hide,
				Charging,
				Consume,
			}

			State mState;
			GameObject mParent;
			
			UISprite mCircle;
			UISprite mOutCircle;
			Transform mFlame;
			UILabel mTime;
			GameObject mIcon;
			int mConsumeTimeInt;
			
			GunTickScaler mTimeTickScaler;
			
			public Gauge(GameObject parent)
			{
				mParent = parent;
				mCircle = parent.FindChild<UISprite>("Background/Sprite");
				mOutCircle = parent.FindChild<UISprite>("Background");
				mFlame = parent.FindChild<Transform>("Effect");
				mTime = parent.FindChild<UILabel>("Label");
				mTimeTickScaler = mTime.GetComponent<GunTickScaler>();
				mIcon = parent.FindChild("Icon");
				
				// Starting from Invalid keeps SetHide's same-state early return from skipping the
				// first hide.
				mState = State.Invalid;
				SetHide();
			}
			
			public void SetHide()
			{
				if (mState == State.Hide)
				{
					return;
				}
				mState = State.Hide;
				
				mParent.SetActive(false);
			}
			
			public void SetCharging(float ratio)
			{
				if (mState != State.Charging)
				{
					mState = State.Charging;
					
					mParent.SetActive(true);
					mTime.gameObject.SetActive(false);
					mFlame.gameObject.SetActive(false);
					mIcon.SetActive(false);
				}
				
				mCircle.fillAmount = ratio;
				mOutCircle.fillAmount = ratio;
			}
			
			public void SetConsume(float elapsed, float total)
			{
				if (mState != State.Consume)
				{
					mState = State.Consume;
					mParent.SetActive(true);
					mTime.gameObject.SetActive(true);
					mFlame.gameObject.SetActive(true);
					mIcon.SetActive(true);
				}
				
				// Remaining time; with total 5 and elapsed 1.5 it is 3.5, so the circle is filled
				// to 0.7.
				float timerCount = total - elapsed;
				
				/* circle mask */
				float ratio = LMath.Saturate(timerCount / total);
				mCircle.fillAmount = ratio;
				mOutCircle.fillAmount = ratio;
				
				/* animated flame */
				const float radius = 33.0f;
				// The flame sits on the circle edge at the fill angle, clockwise from the top:
				// ratio 1 gives (0, 33), ratio 0.25 gives (33, 0).
				float angle = ratio * LMath.PI * 2.0f;
				mFlame.localPosition = new Vector3(radius*LMath.Sin(angle), radius*LMath.Cos(angle), 0);
				mFlame.localRotation = Quaternion.Euler(0, 0, LRandom.RandFloat(0.0f, 360.0f));
				float scale = 1.0f + 0.2f * LMath.Cos(timerCount * 25.0f);
				mFlame.localScale = new Vector3(scale, scale, 1);
				
				/* animated string */
				int timeInt = LMath.Ceiling(timerCount);
				mTime.text = timeInt.ToString();
				// Ceiling shows 4 for 3.2 seconds left; the tick scaler fires once each time the
				// shown integer changes to 3 or less, e.g. on the step from 4 to 3.
				if (timeInt != mConsumeTimeInt && timeInt <= 3)
				{
					mTimeTickScaler.Tick();
				}
				mConsumeTimeInt = timeInt;
			}
		}
	}
}
