// Stand-in for NGUI's tweens: UITweener plays a factor from 0 to 1 over game time; TweenPosition moves its object.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    // Unscaled time keeps UI tweens playing while the game is paused.
    public bool ignoreTimeScale = true;
    // Run once when a Once tween reaches its end.
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    bool mForward = true;
    bool mStarted;
    float mWait;

    // An enabled tween advances each frame (after its delay) and applies its value.
    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mWait = delay;
        }
        if (mWait > 0f)
        {
            mWait -= dt;
            return;
        }

        float step = duration > 0f ? dt / duration : 1f;
        mFactor += mForward ? step : -step;
        bool finished = false;
        if (style == Style.Loop)
        {
            mFactor -= (float)System.Math.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 2f - mFactor;
                mForward = false;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mForward = true;
            }
        }
        else if (mForward ? mFactor >= 1f : mFactor <= 0f)
        {
            mFactor = mForward ? 1f : 0f;
            finished = true;
        }

        Sample(mFactor, finished);
        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    // Applies the tween's value at the factor (0 = start, 1 = end).
    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(factor < 0f ? 0f : factor > 1f ? 1f : factor, isFinished);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void Play(bool forward)
    {
        mForward = forward;
        enabled = true;
    }

    // Back to the start of the current direction, the delay to wait again.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }
}
