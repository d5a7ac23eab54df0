/*
 * Shows frames per second on screen through OnGUI.
 */
using UnityEngine;

namespace IxriVo.Unity
{
	public class LFPSDisplay : MonoBehaviour
	{
		public int FontSize = 25;
		public Color Color = Color.white;

		public TextAnchor Anchor;

		Rect mRect;
		GUIStyle mStyle;

		void Start()
		{
			mRect = new Rect(2, 2, Screen.width - 4, Screen.height - 4);
			mStyle = new GUIStyle();
			// Scales the font against a 720-pixel screen height, so a size of 25 becomes 50 at
			// 1440.
			mStyle.fontSize = FontSize * Screen.height / 720;
			mStyle.normal.textColor = Color;
			mStyle.alignment = Anchor;
			mStyle.clipping = TextClipping.Overflow;
		}

		float mDeltaTime = 0.0f;
		void Update()
		{
			// Moves the average frame time 10% toward each new delta, which smooths the displayed
			// value.
			mDeltaTime += (Time.deltaTime - mDeltaTime) * 0.1f;
		}

		void OnGUI()
		{
			var fps = LMath.Round(1 / mDeltaTime);
			GUI.Label(mRect, fps.ToString(), mStyle);
		}
	}
}
