/*
 * Holds a float that moves linearly from its value at the last SetDest toward a target over a set
 * duration, advanced only by the caller's Tick calls; Arrived is true whenever no movement is
 * pending.
 */
using UnityEngine;

namespace IxriVo
{
    public class LFloatInterpolator
    {
        float mStart;
        float mDest;
        float mDuration;
        float mElapsed;
        float mValue;
        bool mNeedUpdate;
        
        public LFloatInterpolator(float initValue)
        {
            mValue = initValue;
            mNeedUpdate = false;
        }

        public float Value
        {
            get { return mValue; }
        }

        public bool Arrived
        {
            get { return !mNeedUpdate; }
        }

        public void SetDest(float dest, float duration)
        {
            // A non-positive duration or an unchanged target sets the value at once and leaves
            // nothing for Tick to do.
            if (duration <= 0.0f || dest == mValue)
            {
                // 즉시 변경 또는 변경 없음
                mNeedUpdate = false;
                mValue = dest;
                return;                
            }

            mStart = mValue;
            mDest = dest;
            mDuration = duration;
            mElapsed = 0.0f;
            mNeedUpdate = true;
        }

        public float Tick(float deltaTime)
        {
            if (false == mNeedUpdate)
                return mValue;
            
            mElapsed += deltaTime;
            // Example: from 0 with SetDest(10, 2), Tick(0.5) gives t = 0.25 and value 2.5;
            // Saturate makes the final t exactly 1.
            float t = LMath.Saturate(mElapsed / mDuration);
            
            // 목표에 도달했으면 mNeedUpdate도 false가 됨
            if (t == 1.0f)
                mNeedUpdate = false;
            
            // update: mStart -> mDest
            mValue = LMath.Lerp(mStart, mDest, t);
            return mValue;
        }
        
        // 보간을 즉시 중지 (현재값)
        public void Stop()
        {
            // 목표 시간이 0.0이면 즉시 값 변경
            SetDest(mValue, 0.0f);
        }
    }
}
