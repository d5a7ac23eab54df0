/*
 * Tweens an LVector3 from start to end over a duration as the caller feeds Tick, passing each
 * value and its 0-to-1 progress to an action and calling onFinish once at the end.
 */
using UnityEngine;

namespace IxriVo
{
    public class LVectorLerp
    {
        #region Variables

        LVector3 mStart, mEnd;
        float mDuration;
        System.Action<LVector3, float> mAction;
        System.Action mFinish;

        #endregion

        public LVectorLerp(LVector3 start, LVector3 end, float duration, System.Action<LVector3, float> action, System.Action onFinish = null)
        {
            // OnFinish까지 메모리 할당 없이 간단하게 돌아가도록.
            if (duration <= 0.0f)
            {
                // With a non-positive duration the tween completes here: mAction stays null, so
                // Finished is true and Tick returns true at once.
                action(end, 1.0f);
                if (onFinish != null) onFinish.Invoke();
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

        #region Get/Set

        public LVector3 Value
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
                return mAction == null;
            }
        }

        #endregion

        #region Member

        LVector3 mValue = new LVector3();
        float mElapsed = 0.0f;

        public bool Tick(float deltaTime)
        {
            if (mAction == null) return true;

            mElapsed += deltaTime;
            float val = LMath.Saturate(mElapsed / mDuration);
            mValue = LVector3.Lerp(mStart, mEnd, val);
            mAction.Invoke(mValue, val);

            if (val == 1.0f)
            {
                // onFinish runs before mAction is cleared, so Finished still reads false inside
                // it; Tick returns true only on this last step or after it.
                if (mFinish != null) mFinish.Invoke();
                mAction = null; // 태클의 여지가 있으니까 finish action이 끝나고 호출 상태를 주어라
                return true;
            }
            return false;
        }

        #endregion
    }
}
