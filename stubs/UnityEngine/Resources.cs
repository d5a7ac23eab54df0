// Stand-in for UnityEngine.Resources: no asset is shipped, so Load gives a blank placeholder named after the
// path's last part (a prefab is an inactive placeholder GameObject; other assets are made with their public
// parameterless constructor). The same path gives the same asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            bool prefab = typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T));
            string key = prefab ? path : path + "|" + typeof(T).FullName;
            Object asset;
            if (!sCache.TryGetValue(key, out asset) || asset == null)
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (prefab)
                {
                    asset = GameObject.CreatePlaceholder(name, null, true);
                    ((GameObject)asset).mActiveSelf = false;
                }
                else
                {
                    asset = Activator.CreateInstance<T>();
                    asset.name = name;
                }
                sCache[key] = asset;
            }
            var go = asset as GameObject;
            return go != null && typeof(T) != typeof(GameObject) ? (T)(object)go.GetComponent(typeof(T)) : (T)asset;
        }

        public static Object Load(string path) { return Load<GameObject>(path); }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
