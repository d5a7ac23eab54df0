// Stand-in for UnityEngine.GameObject: activity, layer, components, messages and Find; on a placeholder object
// (made by Find or Resources.Load, or a copy or child of one) GetComponent<T> adds a blank T when there is none.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal bool mActiveSelf = true;
        internal bool mPlaceholder;
        internal bool mAsset;
        internal readonly List<Component> mComponents = new List<Component>();
        private Transform mTransform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            mTransform = new Transform();
            Attach(mTransform);
            PlayerLoop.sObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) { AddComponent(type); }
        }

        internal static GameObject CreatePlaceholder(string name, Transform parent, bool asset = false)
        {
            var go = new GameObject(name) { mPlaceholder = true, mAsset = asset || (parent != null && parent.gameObject.mAsset) };
            if (parent != null) { go.transform.SetParent(parent, false); }
            return go;
        }

        public Transform transform { get { return mTransform; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) { return this.tag == tag; }
        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get { var parent = mTransform.parent; return mActiveSelf && (parent == null || parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) { return; }
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (was != activeInHierarchy) { PlayerLoop.Activate(this, !was); }
        }

        internal void Attach(Component c)
        {
            c.mGameObject = this;
            mComponents.Add(c);
            if (c is Behaviour b) { PlayerLoop.sBehaviours.Add(b); }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Adds the required components first, fills the serializable fields as Unity's serializer would,
        // and runs Awake/OnEnable when the object is active.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (mComponents.Find(c => req.m_Type0.IsInstanceOfType(c)) == null) { AddComponent(req.m_Type0); }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            PlayerLoop.FillSerializedFields(c, c.GetType(), 0);
            if (mPlaceholder) { PlayerLoop.FillPlaceholderReferences(c, this); }
            Attach(c);
            if (c is Behaviour b && activeInHierarchy) { PlayerLoop.Enable(b, true); }
            return c;
        }

        internal Component Placeholder(Type type)
        {
            bool canAdd = mPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform);
            // A collider that can't be added as such is a box, as on the game's widgets.
            return canAdd ? AddComponent(type == typeof(Collider) ? typeof(BoxCollider) : type) : null;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in mComponents)
            {
                if (type.IsInstanceOfType(c)) { return c; }
            }
            return Placeholder(type);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type)
        {
            return mComponents.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>() { return Collect<T>(true, true, false).ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = Collect<T>(false, false, includeInactive);
            if (found.Count == 0 && mPlaceholder)
            {
                found = Collect<T>(false, false, true);
                if (found.Count == 0) { return (T)(object)Placeholder(typeof(T)); }
            }
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(true, false, includeInactive).ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (var tm = mTransform; tm != null; tm = tm.parent)
            {
                if (!tm.gameObject.activeInHierarchy) { continue; }
                foreach (var c in tm.gameObject.mComponents)
                {
                    if (c is T t) { return t; }
                }
            }
            return default(T);
        }

        // Depth first, the object itself first; inactive objects only when asked for.
        List<T> Collect<T>(bool all, bool selfOnly, bool includeInactive)
        {
            var result = new List<T>();
            if (selfOnly || includeInactive || activeInHierarchy) { CollectInto(result, all, selfOnly, includeInactive); }
            return result;
        }

        void CollectInto<T>(List<T> result, bool all, bool selfOnly, bool includeInactive)
        {
            foreach (var c in mComponents)
            {
                if (c is T t) { result.Add(t); if (!all) { return; } }
            }
            if (selfOnly) { return; }
            foreach (Transform child in mTransform)
            {
                if (!includeInactive && !child.gameObject.mActiveSelf) { continue; }
                child.gameObject.CollectInto(result, all, false, includeInactive);
                if (!all && result.Count > 0) { return; }
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) { return; }
            bool received = false;
            foreach (var c in mComponents.ToArray())
            {
                if (c is Behaviour && !c.mDestroyed)
                {
                    received |= PlayerLoop.Call(c, methodName, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // Finds the scene object at a path ("NGUI/TopMostLayer/Log"), creating the missing part as placeholders.
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            GameObject current = null;
            foreach (var go in PlayerLoop.sObjects)
            {
                if (!go.mDestroyed && !go.mAsset && go.transform.parent == null && go.name == parts[0]) { current = go; break; }
            }
            if (current == null && parts.Length == 1)
            {
                current = PlayerLoop.sObjects.Find(go => !go.mDestroyed && !go.mAsset && go.activeInHierarchy && go.name == name);
            }
            if (current == null) { current = CreatePlaceholder(parts[0], null); }
            for (int i = 1; i < parts.Length; ++i)
            {
                current = (current.transform.FindChildNamed(parts[i]) ?? CreatePlaceholder(parts[i], current.transform).transform).gameObject;
            }
            return current;
        }
    }
}
