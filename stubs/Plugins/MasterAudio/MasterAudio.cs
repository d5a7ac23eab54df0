// Stand-in for Master Audio's MasterAudio: keeps the sound groups, muted buses and playing variations; makes no sound,
// but logs each sound it plays.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        static MasterAudio mInstance;

        Dictionary<string, List<SoundGroupVariation>> mGroups = new Dictionary<string, List<SoundGroupVariation>>();
        HashSet<string> mMutedBuses = new HashSet<string>();

        /// <summary>
        /// The instance is made here on first use, whereas Master Audio expects a MasterAudio
        /// object already placed in the scene.
        /// </summary>
        static MasterAudio Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new GameObject("MasterAudio").AddComponent<MasterAudio>();
                return mInstance;
            }
        }

        // Makes the group live under this object, with a copy of each variation it holds (one blank one if none).
        internal static void CreateGroup(DynamicSoundGroup group)
        {
            var groups = Instance.mGroups;
            if (groups.ContainsKey(group.name))
                return;

            var groupObj = new GameObject(group.name);
            groupObj.transform.SetParent(Instance.transform, false);
            var variations = new List<SoundGroupVariation>();
            foreach (var source in group.gameObject.GetComponentsInChildren<SoundGroupVariation>(true))
                variations.Add(SoundGroupVariation.Create(groupObj.transform, source.name, source.VarAudio != null ? source.VarAudio.clip : null));
            if (variations.Count == 0)
                variations.Add(SoundGroupVariation.Create(groupObj.transform, group.name, null));
            groups[group.name] = variations;
        }

        public static bool SoundGroupExists(string soundGroupName)
        {
            return mInstance != null && mInstance.mGroups.ContainsKey(soundGroupName);
        }

        /// <summary>
        /// The bus name is only recorded: nothing reads mMutedBuses, so sounds on a muted bus still
        /// play and log here, whereas Master Audio silences the groups on a muted bus.
        /// </summary>
        public static void MuteBus(string busName)
        {
            Instance.mMutedBuses.Add(busName);
        }

        public static void UnmuteBus(string busName)
        {
            Instance.mMutedBuses.Remove(busName);
        }

        // Plays a free variation of the group (the named one if given); null for an unknown group.
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            List<SoundGroupVariation> variations;
            if (!SoundGroupExists(sType) || !mInstance.mGroups.TryGetValue(sType, out variations))
                return null;

            SoundGroupVariation chosen = null;
            // Takes the named variation, or else the first one not playing, falling back to the
            // first of the group; Master Audio instead chooses among variations by the group's own
            // variation mode.
            foreach (var variation in variations)
            {
                if (variationName != null ? variation.name == variationName : !variation.IsPlaying)
                {
                    chosen = variation;
                    break;
                }
            }
            if (chosen == null)
            {
                if (variationName != null)
                    return null;
                chosen = variations[0];
            }

            chosen.Play(volumePercentage, pitch, delaySoundTime);
            Debug.Log("MasterAudio plays " + sType + " (" + chosen.name + ")");
            return new PlaySoundResult() { ActingVariation = chosen };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null)
        {
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName) != null;
        }

        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null)
        {
            var result = PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName);
            if (result == null)
                return false;
            result.ActingVariation.transform.position = sourcePosition;
            return true;
        }

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null)
        {
            return PlaySound3DAtVector3AndForget(sType, sourceTrans.position, volumePercentage, pitch, delaySoundTime, variationName);
        }

        public static void StopAllOfSound(string sType)
        {
            if (!SoundGroupExists(sType))
                return;
            foreach (var variation in mInstance.mGroups[sType])
                variation.Stop();
        }
    }

    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation { get; set; }
    }
}
