/*
 * Plays a clip once after Delay seconds, then replays it with a scale pulse on each click.
 */
using UnityEngine;
using System.Collections;

using IxriVo;

namespace GunStrider
{
    public class GunStarTouch : MonoBehaviour
    {
        public AudioClip Clip;
        public float Delay;
        public float Pitch;

        GunTickScaler mScaler;
        AudioSource mAudio;

        IEnumerator Start()
        {
            mScaler = GetComponent<GunTickScaler>();
            yield return new WaitForSeconds(Delay);
            // The AudioSource exists only after Delay, so clicks before then pulse without sound;
            // a pitch of 0 or below falls back to 1.
            mAudio = gameObject.AddComponent<AudioSource>();
            mAudio.bypassEffects = true;
            mAudio.clip = Clip;
            mAudio.playOnAwake = false;
            mAudio.pitch = Pitch > 0 ? Pitch : 1;
            mAudio.Play();
        }
        
        void OnClick()
        {
            if (mScaler != null)
            {
                mScaler.Tick();
            }
            if (mAudio != null)
            {
                mAudio.Play();
            }
        }
    }
}
