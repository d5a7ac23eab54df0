/*
 * Rainy street background that slows the shader time of the light projectors during the Bullet
 * step of bullet time and restores normal speed for every other step.
 */
using IxriVo;
using IxriVo.Unity;
using UnityEngine;

namespace GunStrider
{
    public class GunBgRainnyStreet : GunBgBase
    {
        /// <summary>
        /// Starts at 1, so a non-Bullet step before any slowdown leaves the materials untouched.
        /// </summary>
        float mTimeRate = 1f;
        const float TimeRateCoef = 0.03f;

        public override void Init()
        {
        }

        void SetTimeRate(float timeRate)
        {
            if (mTimeRate == timeRate)
                return;
            mTimeRate = timeRate;

            var proj = mBackground.LightProjection;
            if (proj != null)
            {
                //타임레이트
                foreach (var it in proj.Projectors)
                {
                    Material mat = it.QuadMaterialInstance;
                    // The shader receives the rate times 0.03: a rate of 0.1 gives 0.003 in bullet
                    // time, and a rate of 1 gives 0.03 otherwise.
                    mat.SetFloat(LUnityConst.Property_TimeRate, timeRate * TimeRateCoef);
                }
            }
        }

        public override void OnBulletTime(BulletStep step)
        {
            if (step == BulletStep.Bullet)
            {
                SetTimeRate(0.1f);
            }
            else
            {
                SetTimeRate(1f);
            }
        }
    }
}
