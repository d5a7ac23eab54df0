/*
 * Reuses Unity GameObjects per integer type id instead of instantiating a new copy each time. Each
 * type is registered with a prefab and the index of the container its idle copies sit under.
 * Acquire takes the last idle copy or instantiates a new one, then parents it, activates it and
 * records it as active. Release moves it back under its container, deactivates it and returns it
 * to the type's list. Enum overloads convert to int, and the type must be registered before
 * Acquire.
 */
using UnityEngine;
using System.Collections.Generic;


namespace IxriVo.Unity
{
    public class LGameObjectPool
    {
        /// <summary>
        /// Containers that idle objects are parented to, picked per type by PoolIndex; if null is
        /// passed, a single new "GameObjectPool" object is used.
        /// </summary>
        private Transform[] mPoolContainer;

        private Dictionary<int, Prefab> mPrefabDic = new Dictionary<int, Prefab>();
        private Dictionary<int, List<GameObject>> mPool = new Dictionary<int, List<GameObject>>();
        /// <summary>
        /// Maps each handed-out instance to its type, so Release can find the right list without
        /// the caller passing the type.
        /// </summary>
        private Dictionary<GameObject, int> mActiveObjects = new Dictionary<GameObject, int>();

        /// <summary>
        /// Counter for instance-name suffixes; for example, the first new copy of prefab "Bullet"
        /// is named "Bullet_100".
        /// </summary>
        private int mInstanceId = 100;
        /// <summary>
        /// Ids handed to prefabs that GetPrefabType registers on the fly count up from this value.
        /// </summary>
        private int mImplicitPrefabType = 100000;


        public LGameObjectPool(Transform[] poolContainers)
        {
            mPoolContainer = poolContainers;
            if (null == mPoolContainer)
            {
                mPoolContainer = new Transform[] { new GameObject("GameObjectPool").transform };
            }
        }

        public void SetPrefab(int type, string prefabPath, int poolIndex = 0)
        {
            var prefabObj = Resources.Load<GameObject>(prefabPath);
            if (null == prefabObj)
            {
                throw new System.Exception(string.Format("Prefab '{0}' (in Resources folder) is not found", prefabPath));
            }
            SetPrefab(type, prefabObj, poolIndex);
        }

        public void SetPrefab(System.Enum type, string prefabPath, int poolIndex = 0)
        {
            SetPrefab(System.Convert.ToInt32(type), prefabPath, poolIndex);
        }

        /// <summary>
        /// Searches the registered prefabs one by one by reference; an unknown prefab is registered
        /// under the next implicit id in container 0.
        /// </summary>
        public int GetPrefabType(GameObject prefabObj)
        {
            foreach (var keyVal in mPrefabDic)
            {
                var prefab = keyVal.Value;
                if (prefab.PrefabObj == prefabObj) { return keyVal.Key; }
            }
            var type = mImplicitPrefabType++;
            SetPrefab(type, prefabObj);
            return type;
        }

        public void SetPrefab(int type, GameObject prefabObj, int poolIndex = 0)
        {
            // Only the upper bound is checked; poolIndex must index into the container array.
            if (poolIndex >= mPoolContainer.Length)
            {
                throw new System.Exception();
            }
            mPrefabDic[type] = new Prefab { PoolIndex = poolIndex, PrefabObj = prefabObj };
            // Registering a type again replaces its prefab and starts an empty pool for it.
            mPool[type] = new List<GameObject>();
        } 

        public void SetPrefab(System.Enum type, GameObject prefabObj, int poolIndex = 0)
        {
            SetPrefab(System.Convert.ToInt32(type), prefabObj, poolIndex);
        }
        
        public GameObject GetPrefab(System.Enum typeEnum)
        {
            int type = System.Convert.ToInt32(typeEnum);
            Prefab prefab;
            if (mPrefabDic.TryGetValue(type, out prefab))
            {
                return prefab.PrefabObj;
            }
            return null;
        }

        public GameObject Acquire(int type, Transform parent = null)
        {
            GameObject go;
            List<GameObject> pool = mPool[type];
            if (pool.Count > 0)
            {
                // Takes the last item so removal does not shift the rest of the list.
                int lastIndex = pool.Count - 1;
                go = pool[lastIndex];
                pool.RemoveAt(lastIndex);
            }
            else
            {
                // Throws if the type was never registered, because the dictionary indexer is used
                // rather than TryGetValue.
                var prefab = mPrefabDic[type];
                go = GameObject.Instantiate(prefab.PrefabObj);
                go.name = string.Format("{0}_{1}", prefab.PrefabObj.name, mInstanceId++);
            }
            // Passing false keeps the prefab's local transform values; a null parent puts the
            // object at the scene root.
            go.transform.SetParent(parent, false);
            go.SetActive(true);
            mActiveObjects[go] = type;
            return go;
        }

        public GameObject Acquire(System.Enum type, Transform parent = null)
        {
            return Acquire(System.Convert.ToInt32(type), parent);
        }        

        public GameObject AcquireFromPrefab(GameObject prefab, Transform parent = null)
        {
            int type = GetPrefabType(prefab);
            return Acquire(type, parent);
        }

        public void Release(GameObject go)
        {
            int type;
            // An object that is not currently acquired, for example one released twice, is only
            // logged and left as it is.
            if (mActiveObjects.TryGetValue(go, out type))
            {
                var prefab = mPrefabDic[type];
                var poolContainer = mPoolContainer[prefab.PoolIndex];
                go.transform.SetParent(poolContainer, false);
                go.SetActive(false);
                mPool[type].Add(go);
                mActiveObjects.Remove(go);
            }
            else
            {
                Debug.LogErrorFormat("ObjectPool : Not active ({0})", go.name);
            }
        }

        public void CheckAllRelesed()
        {
            foreach (var keyVal in mActiveObjects)
            {
                // Logs one error per object still out, with the object as log context and its type
                // id in the message.
                Debug.LogErrorFormat(keyVal.Key, "Item not yet released in ObjectPool : {0}", keyVal.Value);
            }
        }


        private struct Prefab
        {
            public int PoolIndex;
            public GameObject PrefabObj;
        }
    }

}
