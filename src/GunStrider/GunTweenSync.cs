/*
 * Drives every UITweener under this object, inactive ones included, from one shared looping clock.
 * Awake disables the tweeners and sums the cycle length, and Update advances the clock, wraps it
 * and samples all tweeners at the same ratio.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider {
    public class GunTweenSync : MonoBehaviour {
        private UITweener[] mTweeners;

        public float Duration;
        public float PreDelay;
        public float PostDelay;

        public bool IgnoreTimeScale;

        private float mTime;
        private float mTotalTime;

        private void Awake() {
            this.mTweeners = this.gameObject.GetComponentsInChildren<UITweener>(true);
            foreach (UITweener tween in this.mTweeners) {
                tween.enabled = false;
            }

            this.mTime = 0f;
            this.mTotalTime = this.PreDelay + this.Duration + this.PostDelay;
        }

        private void Update() {
            this.mTime += this.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            // The clock wraps only after it strictly exceeds PreDelay + Duration + PostDelay; for
            // example, 0.5 + 1 + 0.5 gives a 2 s cycle, with the last 0.5 s holding after the
            // tween.
            if (this.mTotalTime < this.mTime) {
                this.mTime = 0f;
            }

            float ratio = LMath.Ratio(this.mTime, this.PreDelay, this.Duration + this.PreDelay);

            for (int i = 0; i < this.mTweeners.Length; ++i) {
                this.mTweeners[i].Sample(ratio, false);
            }
        }
    }
}
