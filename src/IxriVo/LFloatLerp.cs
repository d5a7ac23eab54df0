using UnityEngine;

namespace IxriVo
{
    /// <summary>
    /// A tween advanced by the caller through Tick instead of a coroutine; one instance may be
    /// reused for successive Do calls.
    /// </summary>
    public class LFloatLerp
    {
        #region Variables

        float mStart, mEnd, mDuration;
        System.Action<float> mAction;
        System.Action mFinish;

        float mValue = 0.0f;
        float mElapsed = 0.0f;

        #endregion

        #region Constructor

        public LFloatLerp()
        {
        }

        #endregion

        #region Get/Set

        public float Value
        {
            get
            {
                return mValue;
            }
        }

        public bool Finished
        {
            get
            {
                // No pending action means the tween has run out, was cancelled, was never started
                // or finished at once because its duration was zero.
                return mAction == null;
            }
        }

        #endregion

        #region Public

        public void Do(float start, float end, float duration, System.Action<float> action, System.Action onFinish = null)
        {
            // A zero or negative duration stops any earlier tween and calls action and onFinish
            // right away.
            if (duration <= 0.0f)
            {
                mAction = null;
                action(end);
                if (onFinish != null) onFinish();
                return;
            }
            
            mStart = start;
            mEnd = end;
            mDuration = duration;
            mAction = action;
            mFinish = onFinish;

            mValue = start;
            mElapsed = 0.0f;
        }

        public void Tick(float deltaTime)
        {
            // Ticking after finish or Cancel does nothing.
            if (mAction == null) return;

            mElapsed += deltaTime;
            float val = LMath.Saturate(mElapsed / mDuration);
            mValue = LMath.Lerp(mStart, mEnd, val);
            mAction.Invoke(mValue);

            // The action is cleared before onFinish runs, so Finished is already true there and a
            // Do inside onFinish starts the next tween.
            if (val == 1.0f)
            {
                mAction = null;
                if (mFinish != null) mFinish.Invoke();
            }
        }

        public void Cancel()
        {
            // onFinish is not called on cancel.
            mAction = null;
        }

        #endregion
    }
}
