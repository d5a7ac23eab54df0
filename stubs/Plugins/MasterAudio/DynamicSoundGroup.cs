// Stand-in for Master Audio's DynamicSoundGroup and DynamicSoundGroupCreator: a sound prefab's group and the object that registers its groups.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class DynamicSoundGroup : MonoBehaviour
    {
        // The group the game plays instead while bullet sounds are on (the game's own field).
        public DynamicSoundGroup BulletSound;
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public bool _hasCreated;

        // Registers the groups among this object's children with MasterAudio, once.
        public void CreateItems()
        {
            if (_hasCreated)
                return;
            foreach (var group in gameObject.GetComponentsInChildren<DynamicSoundGroup>(true))
                MasterAudio.CreateGroup(group);
            _hasCreated = true;
        }
    }
}
