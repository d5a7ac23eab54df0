/*
 * Keeps time for the current stage and shows it on the HUD. A Staging stage counts down from its
 * data end time and reports success once the remaining time falls below zero. A Ranking stage
 * shows the elapsed time counting up. Other types count down from a large fixed end time. Update
 * is called with each frame's delta. Elapsed pauses during replay, map changes and guide freezes,
 * while TotalElapsed keeps running.
 */
using System.Linq;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunStageTime
	{
		public GunStageTime(GunStage stage)
		{
			mStageType = stage.StageType;
			// The ShortStage dev flag replaces the data end time with 5 seconds.
			if (mStageType == StageType.Staging)
			{
                int endTime = Gun.GameData.GetStageData(stage.StartInfo.StageId).endTime;
                if (GunDevCommand.ShortStage)
                    endTime = 5;

				mStageEndTime = endTime;
			}
			else
				mStageEndTime = 1000000;

			mTimeUI = stage.Hud.FindChild<UILabel>("Top_Info/Time/Label");
            mTimeUITm = mTimeUI.transform;
            // Resets the label's color, scale and position, because the highlight style changes
            // them and they are not set back during the stage.
            mTimeUI.color = Color.white;
            mTimeUITm.localScale = Vector3.one;
            mTimeUITm.localPosition = new Vector3(43, 0, 0);
            UpdateUI();
		}

		public float Elapsed { get { return mElapsed; } }
		public float Remain { get { return mStageEndTime - mElapsed; } }
		public float TotalElapsed { get { return mTotalElapsed; } }

		public void Update(float deltaTime)
		{
			//재생/스텝 리쿼스트면 갱신 안함
			bool freeze = Gun.Stage.BulletTime.Step == BulletStep.Replay || Gun.Stage.Phase.IsMapChanging || Gun.Stage.FreezedByGuide;
			if (!freeze)
				mElapsed += deltaTime;
			mTotalElapsed += deltaTime;
			UpdateUI();

			// Success goes through the bullet-time handler when bullet time is active, and
			// straight to the stage otherwise.
			if (mStageType == StageType.Staging && Remain < 0)
			{
				if (Gun.Stage.BulletTime.Step != BulletStep.Inactive)
					Gun.Stage.BulletTime.OnStageSuccess();
				else
					Gun.Stage.OnStageModeSuccess();
			}
		}

        private void UpdateUI()
        {
            if (mStageType == StageType.Ranking)
                SetTimeStr(mElapsed, false);
            else
            {
                // Clamps at zero, so the display never goes negative after the end time passes.
                float remain = LMath.Max(Remain, 0);
                bool highlight = remain < StageEndHighlight;
                SetTimeStr(remain, highlight);
            }
        }

        private void SetTimeStr(float time, bool highlight)
        {
            string str;
            // Splits whole seconds into minutes and seconds. Example: 65.37 gives si = 65, min = 1
            // and sec = 5, shown as "1:05".
            int si = LMath.Floor(time);
            int min = si / 60;
            int sec = si - (min * 60);
            if (highlight)
            {
                // f is the fraction of the current second. Example: 3.25 seconds shows "3.25",
                // with scale 2 + 0.0625 = 2.0625 and green and blue at 0.9375. The text grows and
                // turns redder within each second.
                float f = time - si;
                int fract = (int)((time - si) * 100);
                str = string.Format("{0}.{1:D2}", sec, fract);
                float scale = 2f + LMath.Pow(f, 2f);
                mTimeUITm.localScale = new Vector3(scale, scale, 1);
                mTimeUITm.localPosition = new Vector3(73, -7, 0);
                float g = 1f - LMath.Pow(f, 2f);
                mTimeUI.color = new Color(1, g, g);
            }
            else
                str = string.Format("{0}:{1:D2}", min, sec);

            // Assigns the text only when it changes.
            if (mTimeUI.text != str)
                mTimeUI.text = str;
        }

		/// <summary>
		/// Lets a GunStageTime be used directly as a float, giving its Elapsed value.
		/// </summary>
		public static implicit operator float(GunStageTime t)
		{
			return t.Elapsed;
		}

		/// <summary>
		/// The countdown switches to the highlighted seconds-and-hundredths style once fewer than
		/// this many seconds remain.
		/// </summary>
		const float StageEndHighlight = 10f;		
		private StageType mStageType;
		private float mElapsed;
		private float mTotalElapsed;
		private int mStageEndTime;
		private UILabel mTimeUI;
        private Transform mTimeUITm;
	}
}
