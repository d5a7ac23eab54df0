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
            // A zero or negative duration calls action and onFinish right away and leaves the
            // earlier state untouched.
            if (duration <= 0.0f)
            {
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

            // The action is cleared only after onFinish returns, so Finished is still false while
            // onFinish runs; a Do inside onFinish is then overwritten by this null.
            if (val == 1.0f)
            {
                if (mFinish != null) mFinish.Invoke();
                mAction = null; // 태클의 여지가 있으니까 finish action이 끝나고 호출 상태를 주어라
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
