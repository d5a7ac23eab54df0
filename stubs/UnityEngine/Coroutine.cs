// Stand-in for Unity's coroutines and yield instructions. A coroutine may yield null (next frame),
// WaitForSeconds (game time), WaitForEndOfFrame, a Coroutine or a nested IEnumerator (waited for); a
// CustomYieldInstruction (e.g. WWW) is an IEnumerator that keeps the coroutine waiting while keepWaiting.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal bool mDone;
        internal bool mEndOfFrame;
        int mWaitFrame;
        double mWaitTime = -1;
        Coroutine mWaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
            mStack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                return Time.frameCount >= mWaitFrame && (mWaitTime < 0 || Time.sTime + 1e-6 >= mWaitTime)
                    && (mWaitFor == null || mWaitFor.mDone);
            }
        }

        // Runs until the next yield; a nested IEnumerator runs at once and the outer one resumes when it ends.
        internal void Step()
        {
            mWaitFor = null;
            mWaitTime = -1;
            mEndOfFrame = false;
            while (mStack.Count > 0 && !mDone)
            {
                var top = mStack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more) { mStack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { mStack.Push(nested); continue; }
                mWaitFrame = Time.frameCount + 1;
                if (current is WaitForSeconds wait) { mWaitTime = Time.sTime + wait.mSeconds; }
                else if (current is WaitForEndOfFrame) { mEndOfFrame = true; mWaitFrame = PlayerLoop.sInEndOfFrame ? Time.frameCount + 1 : Time.frameCount; }
                else if (current is Coroutine co) { mWaitFor = co; }
                return;
            }
            mDone = true;
            // Whoever waits on this coroutine resumes at once, as in Unity.
            foreach (var waiter in PlayerLoop.sCoroutines.ToArray())
            {
                if (waiter.mWaitFor == this && !waiter.mDone) { waiter.Step(); }
            }
        }
    }
}
