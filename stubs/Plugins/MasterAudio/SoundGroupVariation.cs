// Stand-in for Master Audio's SoundGroupVariation: one playable sound of a group; plays silence for its clip's length of game time.
using System.Collections;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        AudioSource mAudio;
        bool mPlaying;
        // Bumped on each play, fade and stop so that older coroutines give up.
        int mPlayId;
        int mFadeId;

        internal static SoundGroupVariation Create(Transform group, string name, AudioClip clip)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(group, false);
            var variation = obj.AddComponent<SoundGroupVariation>();
            variation.mAudio = obj.AddComponent<AudioSource>();
            variation.mAudio.clip = clip;
            return variation;
        }

        public AudioSource VarAudio
        {
            get
            {
                if (mAudio == null)
                    mAudio = GetComponent<AudioSource>();
                return mAudio;
            }
        }

        public bool IsPlaying { get { return mPlaying; } }

        internal void Play(float volume, float? pitch, float delay)
        {
            VarAudio.volume = volume;
            VarAudio.pitch = pitch ?? 1f;
            mPlaying = true;
            mFadeId++;
            // Nothing calls VarAudio.Play, so no audio is heard, unlike Master Audio; only
            // IsPlaying follows the clip's length, divided by the pitch.
            StartCoroutine(PlayRoutine(++mPlayId, delay));
        }

        IEnumerator PlayRoutine(int playId, float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            var clip = VarAudio.clip;
            float pitch = System.Math.Abs(VarAudio.pitch);
            float length = clip != null && pitch > 0 ? clip.length / pitch : 0f;
            yield return new WaitForSeconds(length);
            if (playId == mPlayId)
                mPlaying = false;
        }

        public void FadeToVolume(float newVolume, float fadeTime)
        {
            if (mPlaying)
                StartCoroutine(FadeRoutine(++mFadeId, newVolume, fadeTime, false));
        }

        public void FadeOutNow(float fadeTime)
        {
            if (mPlaying)
                StartCoroutine(FadeRoutine(++mFadeId, 0f, fadeTime, true));
        }

        IEnumerator FadeRoutine(int fadeId, float target, float fadeTime, bool stopAtEnd)
        {
            float start = VarAudio.volume;
            for (float t = 0f; t < fadeTime; t += Time.deltaTime)
            {
                if (fadeId != mFadeId)
                    yield break;
                VarAudio.volume = start + (target - start) * (t / fadeTime);
                yield return null;
            }
            if (fadeId != mFadeId)
                yield break;
            VarAudio.volume = target;
            if (stopAtEnd)
                Stop();
        }

        public void Stop(bool stopEndDetection = false, bool skipLinked = false)
        {
            mPlaying = false;
            mPlayId++;
            mFadeId++;
        }
    }
}
