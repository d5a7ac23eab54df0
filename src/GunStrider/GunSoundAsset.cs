/*
 * Wraps MasterAudio playback. GunSound holds global switches for muting a bus, changing the mixer
 * snapshot and using bullet sounds. GunAudioAsset wraps a DynamicSoundGroup loaded from Resources
 * under "Sound/" and makes sure MasterAudio knows the group before each play. When UseBulletSound
 * is set, it plays the group's BulletSound instead. BgmAudio keeps one acting variation for music
 * so it can fade and stop it, and Instance keeps a PlaySoundResult for later control. The NoSound
 * and NoBgm local flags make playback return early.
 */
using System;

using DarkTonic.MasterAudio;

using UnityEngine;
using UnityEngine.Audio;

using IxriVo;

namespace GunStrider
{
    public class GunSound
    {
        public static bool UseBulletSound;

		public static void SetAudioBusEnable(string busName, bool value)
		{
			if (value)
				MasterAudio.UnmuteBus(busName); 
			else
				MasterAudio.MuteBus (busName);
		}

		public static void ChangeMixerSnapshot(string snapshotName = "_Default", float fadeTime = 0.5f)
		{
			// When no snapshot matches the name, FindSnapshot yields null and the mix is left
			// unchanged.
			AudioMixerSnapshot snapshot = Gun.Assets.AudioMixer.FindSnapshot(snapshotName);
			if (snapshot != null)
				snapshot.TransitionTo(fadeTime);
		}
    }

    public class BgmAudio
    {
        GunAudioAsset mSound;
        SoundGroupVariation mInst;
        bool mFadeAndStopping;

        public BgmAudio(string resourcePath)
        {
            // Load returns null when the resource or its DynamicSoundGroup is missing, so this
            // constructor needs both to exist.
            mSound = GunAudioAsset.Load(resourcePath);
            mSound.EnsureSoundGroupLoaded();
        }

        public BgmAudio(GunAudioAsset sound)
        {
            mSound = sound;
            mSound.EnsureSoundGroupLoaded();
        }

        public bool IsPlaying { get { return mInst != null && mInst.IsPlaying; } }
        public float Volume { get { return mInst != null ? mInst.VarAudio.volume : 0f; } }
        public bool Fading { get { return mFadeAndStopping; } }

        public void Start()
        {
            if (LocalBitFlags.NoBgm.Get())
                return;

            // Stopping first keeps an earlier variation from playing alongside the new one.
            Stop();
            mFadeAndStopping = false;
            var result = MasterAudio.PlaySound(mSound.Sound.name);
            if (result != null)
            {
                // If PlaySound returns null, mInst keeps pointing at the variation that was just
                // stopped.
                mInst = result.ActingVariation;
            }
        }

        public void Stop()
        {
            if (mInst == null)
                return;
            mInst.Stop();
        }

        public void FadeAndStop(float duration)
        {
            if (mInst == null)
                return;
            // The volume fades to 0 over duration, and the delayed call then stops the variation.
            Fade(duration, 0f);
            mFadeAndStopping = true;

            // A Start meanwhile ends the fade, and the music it plays must go on.
            mInst.DelayedCall(duration, () => {
                // The lambda reads the mInst field when it fires rather than when it was created,
                // so it stops whatever variation mInst holds at that moment.
                if (mFadeAndStopping)
                    mInst.Stop();
            });
        }

        public void Fade(float duration, float targetVolume)
        {
            if (mInst == null)
                return;
            mInst.FadeToVolume(targetVolume, duration);
        }
        
    }
    [Serializable]
    public class GunAudioAsset
    {
        public DynamicSoundGroup Sound;
        public int Test;

        public void Preload()
        {
            if (Sound == null || LocalBitFlags.NoSound.Get())
                return;

            EnsureSoundGroupLoaded();
        }

        public static GunAudioAsset Load(string resourcePath)
        {
            var go = Resources.Load<GameObject>("Sound/" + resourcePath);
            if (go != null)
            {
                // GetComponentInChildren also checks the loaded object itself, not only its
                // children.
                var sound = go.GetComponentInChildren<DynamicSoundGroup>();
                if (sound != null)
                {
                    return new GunAudioAsset(){ Sound = sound};
                }
            }
            return null;
        }

        public void EnsureSoundGroupLoaded()
        {
            EnsureSoundGroupLoaded(Sound);
        }
		
        void EnsureSoundGroupLoaded(DynamicSoundGroup soundGroup)
        {
            if (soundGroup == null)
                return;
		
            // MasterAudio looks groups up by name. An unregistered group is re-created by clearing
            // its parent creator's _hasCreated flag and running CreateItems again.
            if (!MasterAudio.SoundGroupExists(soundGroup.name))
            {
                var soundParent = soundGroup.transform.parent;
                if (soundParent != null)
                {
                    var soundCreator = soundParent.GetComponent<DynamicSoundGroupCreator>();
                    if (soundCreator != null)
                    {
                        soundCreator._hasCreated = false;
                        soundCreator.CreateItems();
                    }
                }
            }

            // Each link of the BulletSound chain is ensured in turn. The check only stops a group
            // that names itself.
            if (soundGroup.BulletSound != null 
            && soundGroup.BulletSound != soundGroup) // 참조탈거가 존재하고 그게 자기 자신이 아닐때위해
            {
                EnsureSoundGroupLoaded(soundGroup.BulletSound); //Recursive스트콜을 통해 최종적으로 SoundGroup을 찾아낸다.
            }
        }

        public static void Play(string resourcePath, float volume = 1f)
        {
            var asset = Load(resourcePath);
            if (asset != null)
                asset.Play(volume);
        }

        public static void PlayAt(string resourcePath, Transform tm, float volume = 1f)
        {
            var asset = Load(resourcePath);
            if (asset != null)
                asset.PlayAt(tm, volume);
        }

        /// <summary>
        /// Callers check that Sound is non-null first. For example, with UseBulletSound true and a
        /// BulletSound assigned, the BulletSound name is returned; otherwise Sound.name is.
        /// </summary>
        private string GetSoundName()
        {
            if (GunSound.UseBulletSound)
            {
                if (Sound.BulletSound != null)
                {
                    return Sound.BulletSound.name;
                }
            }
            return Sound.name;
        }

        public void Play(float volume = 1f, float? pitch = null)
        {

            if (Sound == null || LocalBitFlags.NoSound.Get())
                return;

            EnsureSoundGroupLoaded();
            MasterAudio.PlaySoundAndForget(GetSoundName(), volume, pitch);
        }

        public void Play(out Instance inst, float volume = 1f, float? pitch = null)
        {
            // inst stays null when sound is disabled or PlaySound returns null, so callers must
            // check it.
            inst = null;

            if (Sound == null || LocalBitFlags.NoSound.Get())
                return;

            EnsureSoundGroupLoaded();
            var res = MasterAudio.PlaySound(GetSoundName(), volume, pitch);
            if (res != null)
            {
                inst = new Instance(res);
            }
        }

        public void PlayAt(Vector3 pos, float volume = 1f)
        {
            if (Sound == null || LocalBitFlags.NoSound.Get())
                return;

            EnsureSoundGroupLoaded();
            MasterAudio.PlaySound3DAtVector3AndForget(GetSoundName(), pos, volume);
        }

        public void PlayAt(Transform tm, float volume = 1f)
        {
            if (Sound == null || LocalBitFlags.NoSound.Get())
                return;

            EnsureSoundGroupLoaded();
            MasterAudio.PlaySound3DAtTransformAndForget(GetSoundName(), tm, volume);
        }

        public void Stop()
        {
            if (Sound == null)
                return;
            // This stops every playing variation of the group name, including those started
            // through other assets that share the group.
            MasterAudio.StopAllOfSound(GetSoundName());
        }

        public class Instance
        {
            PlaySoundResult mPsr;

            public Instance(PlaySoundResult psr)
            {
                mPsr = psr;
            }

            public bool IsPlaying
            {
                // mPsr is never null-checked; Play only builds an Instance from a non-null result.
                get { return mPsr.ActingVariation.IsPlaying; }
            }

            public void FadeOut(float duration)
            {
                if (IsPlaying)
                {
                    mPsr.ActingVariation.FadeOutNow(duration);
                    // Stop is scheduled after the same duration as the fade, but only if the sound
                    // was playing when FadeOut was called.
                    Gun.Context.DelayedCall(duration, () => {
                        mPsr.ActingVariation.Stop();
                    });
                }
            }

            public void Stop()
            {
                mPsr.ActingVariation.Stop();
            }
        }
    }
}
