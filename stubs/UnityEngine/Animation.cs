// Stand-in for UnityEngine's legacy animation: Animation, AnimationState, AnimationClip; states advance with game time, no pose is applied.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Unity's clip length is read-only and comes from its keys; here every clip lasts one
        /// second unless set.
        /// </summary>
        public float length = 1f;
    }

    [System.Serializable]
    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public bool enabled;
        public float weight;
        public float speed = 1f;
        public float time;
        // Cross-fade: the weight moves towards mFadeTarget by mFadeRate a second; a state faded to 0 stops.
        internal float mFadeTarget = -1, mFadeRate;

        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return time / length; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { return speed / length; }
            set { speed = value * length; }
        }

        internal void Stop()
        {
            enabled = false;
            time = 0;
            mFadeTarget = -1;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> mStates = new List<AnimationState>();
        List<AnimationState> mQueue = new List<AnimationState>();

        // A clip the object lacks is served as a blank clip one second long.
        public AnimationState this[string name]
        {
            // Unity returns null for a name the component lacks.
            get
            {
                AnimationState state = mStates.Find(s => s.name == name);
                if (state == null)
                {
                    state = new AnimationState { name = name, clip = new AnimationClip { name = name } };
                    mStates.Add(state);
                }
                return state;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return mStates.GetEnumerator();
        }

        public bool IsPlaying(string name)
        {
            return this[name].enabled;
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            foreach (AnimationState s in mStates)
                if (s != state)
                    s.Stop();
            mQueue.Clear();
            state.enabled = true;
            state.weight = 1f;
            state.mFadeTarget = -1;
            // Always true, where Unity returns false for a clip it can't play.
            return true;
        }

        public void CrossFade(string animation, float fadeLength)
        {
            AnimationState state = this[animation];
            mQueue.Clear();
            foreach (AnimationState s in mStates)
                if (s.enabled || s == state)
                {
                    s.mFadeTarget = s == state ? 1f : 0f;
                    s.mFadeRate = fadeLength > 0 ? 1f / fadeLength : float.MaxValue;
                }
            if (!state.enabled)
            {
                state.enabled = true;
                state.weight = 0f;
            }
        }

        // Plays the clip once every playing state has finished.
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (queue == QueueMode.PlayNow || !mStates.Exists(s => s.enabled))
                Play(animation);
            else
                mQueue.Add(state);
            return state;
        }

        public void Stop()
        {
            foreach (AnimationState s in mStates)
                s.Stop();
            mQueue.Clear();
        }

        public void Stop(string name)
        {
            this[name].Stop();
        }

        // Applies the current pose; there is no pose to apply.
        public void Sample()
        {
        }

        // Advances the playing states by the frame's game time; a clip that runs past its end (or,
        // played backwards, its start) stops, and the next queued clip starts.
        void Update()
        {
            float dt = Time.deltaTime;
            foreach (AnimationState s in mStates)
            {
                if (!s.enabled)
                    continue;
                s.time += s.speed * dt;
                if (s.mFadeTarget >= 0)
                {
                    float step = s.mFadeRate * dt;
                    s.weight = s.weight < s.mFadeTarget ? System.Math.Min(s.weight + step, s.mFadeTarget) : System.Math.Max(s.weight - step, s.mFadeTarget);
                    if (s.weight == s.mFadeTarget)
                    {
                        if (s.mFadeTarget == 0)
                            s.Stop();
                        s.mFadeTarget = -1;
                    }
                }
                // There are no wrap modes: every clip stops past its end, where Unity loops a clip
                // set to Loop.
                if (s.time > s.length || s.time < 0)
                    s.Stop();
            }
            if (mQueue.Count > 0 && !mStates.Exists(s => s.enabled))
            {
                AnimationState next = mQueue[0];
                mQueue.RemoveAt(0);
                next.enabled = true;
                next.weight = 1f;
            }
        }
    }
}
