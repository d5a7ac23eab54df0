// Stand-in for UnityEngine's audio (AudioSource, AudioClip, UnityEngine.Audio's mixer and snapshots): state only, no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool bypassEffects;
        public bool playOnAwake = true;
        public float pitch = 1f;
        public float volume = 1f;

        // Plays silence.
        public void Play()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, AudioMixerSnapshot> mSnapshots = new Dictionary<string, AudioMixerSnapshot>();
        public AudioMixerSnapshot currentSnapshot;

        // A snapshot the mixer lacks is served blank, as the mixer's art is not shipped.
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot;
            if (!mSnapshots.TryGetValue(name, out snapshot))
            {
                snapshot = new AudioMixerSnapshot { name = name, audioMixer = this };
                mSnapshots[name] = snapshot;
            }
            return snapshot;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        public void TransitionTo(float timeToReach)
        {
            audioMixer.currentSnapshot = this;
        }
    }
}
