/*
 * Plays a short scale pulse, plus an optional color flash, each time Tick is called; Update runs
 * it for Duration seconds, then disables the component.
 */
using UnityEngine;

using IxriVo;

namespace GunStrider
{
	public class GunTickScaler : MonoBehaviour
	{
		public AnimationCurve ScaleCurve = new AnimationCurve(new Keyframe(0f, 1.5f, -1.5f, -1.5f), new Keyframe(1f, 1f, 0f, 0f));
		public float Duration = 0.3f;
		public float ScaleAspect = 1f;
		public bool AdditiveScale = false;
		public Color TickColor;
		public UIWidget TickColorWidget;
		public bool SetZScale = false;

		Transform mTm;
		Vector3 mBaseScale;
		Color mBaseColor;

		float mTime;

		void Awake()
		{
			mTm = transform;
			mBaseScale = mTm.localScale;
			if (TickColorWidget != null) mBaseColor = TickColorWidget.color;
			// MaxValue keeps Update idle until the first Tick.
			mTime = float.MaxValue;
		}

		public void SetBaseScale(Vector3 scale)
		{
			mBaseScale = scale;
		}
		
		public void SetBaseScale(float scale)
		{
			mBaseScale = new Vector3(scale, scale, scale);
		}
		
		public void Tick()
		{
			mTime = 0f;
			enabled = true;
		}
		
		void Update()
		{
			if (mTime < Duration)
			{
				mTime += Time.deltaTime;
				var aspect = (mTime / Duration).Saturate();
				Sample(aspect);
				if (TickColorWidget != null)
				{
					// The squared aspect holds the flash color longer: at half time the blend is
					// only 0.25 toward the base color.
					TickColorWidget.color = Color.Lerp(TickColor, mBaseColor, (aspect * aspect));
				}
				if (mTime >= Duration) enabled = false;
			}
		}

		void Sample(float aspect)
		{
			var val = ScaleCurve == null ? 1f : ScaleCurve.Evaluate(aspect);
			// X also lerps from ScaleAspect to 1; with the default curve and ScaleAspect 2, the
			// first frame gives x 3 and y 1.5, ending at 1, 1.
			var scale = new Vector3(val * ScaleAspect.Lerp(1f, aspect), val, SetZScale ? val : 1f);
			if (AdditiveScale)
			{
				// Additive mode adds the curve scale to the base, so a base of 1 peaks near 2.5.
				mTm.localScale = mBaseScale + scale;
			}
			else
			{
				mTm.localScale = Vector3.Scale(mBaseScale, scale);
			}
		}

		public void Reset()
		{
			if (mTm != null) {
				mTm.localScale = mBaseScale;
			}
		}
	}
}
