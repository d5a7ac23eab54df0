// Stand-in for Unity's player loop: the scene's objects, messages found by reflection, activation, copies,
// serializable fields and destruction. Host.cs drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<Behaviour> sBehaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, double>> sDestroyQueue = new List<KeyValuePair<Object, double>>();
        internal static bool sInEndOfFrame;
        static readonly Dictionary<(Type, string), List<KeyValuePair<MethodInfo, Type>>> sMethods = new Dictionary<(Type, string), List<KeyValuePair<MethodInfo, Type>>>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The script's own methods named so (with their parameter type, null for none), found up to the
        // engine's base classes.
        static List<KeyValuePair<MethodInfo, Type>> Methods(Type type, string name)
        {
            List<KeyValuePair<MethodInfo, Type>> found;
            if (!sMethods.TryGetValue((type, name), out found))
            {
                found = new List<KeyValuePair<MethodInfo, Type>>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(Members))
                    {
                        var ps = m.GetParameters();
                        if (m.Name == name && ps.Length <= 1 && !found.Exists(o => o.Key.GetBaseDefinition() == m.GetBaseDefinition()))
                        {
                            found.Add(new KeyValuePair<MethodInfo, Type>(m, ps.Length == 0 ? null : ps[0].ParameterType));
                        }
                    }
                }
                sMethods[(type, name)] = found;
            }
            return found;
        }

        // Calls a message as Unity does: a one-parameter method gets the value, a parameterless one is called
        // without it. Exceptions are logged and the loop goes on.
        internal static bool Call(Component c, string name, object value, bool withValue)
        {
            MethodInfo method = null;
            bool passValue = false;
            foreach (var m in Methods(c.GetType(), name))
            {
                var p = m.Value;
                if (p != null && withValue && (value == null ? !p.IsValueType : p.IsInstanceOfType(value))) { method = m.Key; passValue = true; break; }
                if (p == null && method == null) { method = m.Key; }
            }
            if (method == null) { return false; }
            try
            {
                object result = method.Invoke(c, passValue ? new[] { value } : null);
                // Here any message that returns an IEnumerator is started as a coroutine, Update
                // and Awake included, while Unity accepts a coroutine only for some messages such
                // as Start and logs an error for Update or Awake.
                if (result is IEnumerator routine && c is MonoBehaviour mb) { mb.StartCoroutine(routine); }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // Awake (once) and OnEnable on activation; OnDisable and the end of the coroutines on deactivation.
        internal static void Enable(Behaviour b, bool on)
        {
            if (on)
            {
                if (!b.mAwoken) { b.mAwoken = true; Call(b, "Awake", null, false); }
                if (b.mEnabled && !b.mDestroyed && b.gameObject.activeInHierarchy) { Call(b, "OnEnable", null, false); }
            }
            else
            {
                if (b.mEnabled && b.mAwoken) { Call(b, "OnDisable", null, false); }
                if (b is MonoBehaviour mb) { StopCoroutines(mb); }
            }
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (var c in go.mComponents.ToArray())
            {
                if (c is Behaviour b && !b.mDestroyed && go.activeInHierarchy == on) { Enable(b, on); }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.mActiveSelf) { Activate(child.gameObject, on); }
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in sCoroutines)
            {
                if (co.mOwner == mb) { co.mDone = true; }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) { return; }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) { Activate(go, false); }
                DestroyTree(go);
                go.transform.Detach();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.gameObject.activeInHierarchy) { Enable(b, false); }
                DestroyComponent(c);
                c.gameObject.mComponents.Remove(c);
            }
            else
            {
                obj.mDestroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.mComponents.ToArray()) { DestroyComponent(c); }
            foreach (Transform child in go.transform) { DestroyTree(child.gameObject); }
            go.mDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.mAwoken) { Call(b, "OnDestroy", null, false); }
                if (b is MonoBehaviour mb) { StopCoroutines(mb); }
            }
            c.mDestroyed = true;
        }

        // One frame: Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destroys.
        internal static void RunFrame()
        {
            var behaviours = sBehaviours.ToArray();
            foreach (var b in behaviours)
            {
                if (!b.mStarted && b.mAwoken && b.isActiveAndEnabled) { b.mStarted = true; Call(b, "Start", null, false); }
            }
            foreach (var b in behaviours)
            {
                if (b.mStarted && b.isActiveAndEnabled) { Call(b, "Update", null, false); }
            }
            foreach (var co in sCoroutines.ToArray())
            {
                if (!co.mDone && !co.mEndOfFrame && co.Ready) { co.Step(); }
            }
            foreach (var b in behaviours)
            {
                if (b.mStarted && b.isActiveAndEnabled) { Call(b, "LateUpdate", null, false); }
            }
            Host.GuiLabels.Clear();
            foreach (var b in behaviours)
            {
                // OnGUI runs once per frame here, while Unity calls it once for each GUI event: at
                // least a layout and a repaint pass every frame, and more calls for input events.
                if (b.mStarted && b.isActiveAndEnabled) { Call(b, "OnGUI", null, false); }
            }
            sInEndOfFrame = true;
            foreach (var co in sCoroutines.ToArray())
            {
                if (!co.mDone && co.mEndOfFrame && co.Ready) { co.Step(); }
            }
            sInEndOfFrame = false;
            var due = sDestroyQueue.FindAll(d => d.Value <= Time.sTime + 1e-6);
            sDestroyQueue.RemoveAll(d => d.Value <= Time.sTime + 1e-6);
            foreach (var d in due) { DestroyNow(d.Key); }
            sCoroutines.RemoveAll(co => co.mDone);
            sBehaviours.RemoveAll(b => b.mDestroyed);
            sObjects.RemoveAll(go => go.mDestroyed);
        }

        // ---- Serializable fields and copies

        static bool IsStandIn(Type type)
        {
            return type.Assembly == typeof(Object).Assembly || type.Assembly.GetName().Name == "Plugins";
        }

        // Fields Unity's serializer keeps: public or [SerializeField], not [NonSerialized], of a serializable type.
        // Stand-in components keep their state in fields of their own, so a copy takes all of theirs.
        static IEnumerable<FieldInfo> SerializedFields(Type type, bool all)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = all && IsStandIn(t);
                foreach (var f in t.GetFields(Members))
                {
                    if (f.IsInitOnly && !standIn) { continue; }
                    if (standIn || (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            // Through this recursion a nested array or List, such as int[][] or List<int[]>,
            // counts as serializable here, though Unity's serializer does not store nested
            // collections.
            if (t.IsArray) { return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType()); }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { return IsSerializable(t.GetGenericArguments()[0]); }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly) || IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            return !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly;
        }

        // A serializable field is never null after AddComponent, as when Unity's serializer made the object.
        internal static void FillSerializedFields(object obj, Type type, int depth)
        {
            if (depth > 7) { return; }
            foreach (var f in SerializedFields(type, false))
            {
                // A [Serializable] struct field is skipped, so a string, array or List inside it
                // stays null, while Unity's serializer fills those too.
                if (f.GetValue(obj) != null || f.FieldType.IsValueType) { continue; }
                var t = f.FieldType;
                if (t == typeof(string)) { f.SetValue(obj, ""); }
                else if (t.IsArray) { f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0)); }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(obj, Activator.CreateInstance(t)); }
                else if (IsSerializableClass(t)) { var v = New(t); FillSerializedFields(v, t, depth + 1); f.SetValue(obj, v); }
            }
        }

        // A component of a placeholder prefab gets what the prefab would have assigned: a blank asset, for a
        // Transform or GameObject field a placeholder child named after the field, and for an array of Transforms
        // two such children (field name and index), the fewest a line of points (a trail) needs.
        internal static void FillPlaceholderReferences(Component c, GameObject go)
        {
            foreach (var f in SerializedFields(c.GetType(), false))
            {
                var t = f.FieldType;
                if (t == typeof(Transform[]) && ((Array)f.GetValue(c)).Length == 0)
                {
                    f.SetValue(c, new[] { go.transform.Find(f.Name + 0), go.transform.Find(f.Name + 1) });
                }
                if (f.GetValue(c) != null || !typeof(Object).IsAssignableFrom(t) || t.IsAbstract) { continue; }
                if (t == typeof(Transform) || t == typeof(GameObject))
                {
                    var child = go.transform.Find(f.Name);
                    f.SetValue(c, t == typeof(Transform) ? (object)child : child.gameObject);
                }
                else if (!typeof(Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var asset = (Object)Activator.CreateInstance(t);
                    asset.name = f.Name;
                    f.SetValue(c, asset);
                }
            }
            // A prefab's renderer has its material.
            var renderer = c as Renderer;
            if (renderer != null && renderer.sharedMaterials.Length == 0) { renderer.sharedMaterial = new Material { name = "Material" }; }
        }

        static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Copies the object (a GameObject with its hierarchy and components, or a component's whole object),
        // pointing references inside the copy at the copy; a prefab asset gives an active scene copy.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)New(original.GetType());
                foreach (var f in SerializedFields(original.GetType(), true)) { f.SetValue(copy, f.GetValue(original)); }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            if (source.mAsset) { root.mActiveSelf = true; }
            foreach (var pair in map)
            {
                if (pair.Key is Transform || pair.Key is GameObject) { continue; }
                foreach (var f in SerializedFields(pair.Key.GetType(), true))
                {
                    f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map, 0));
                }
            }
            if (position.HasValue) { root.transform.position = position.Value; }
            if (rotation.HasValue) { root.transform.rotation = rotation.Value; }
            if (root.activeInHierarchy) { Activate(root, true); }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { mActiveSelf = source.mActiveSelf, mPlaceholder = source.mPlaceholder, layer = source.layer, tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            var tm = go.transform;
            if (parent != null) { tm.SetParent(parent, false); }
            tm.localPosition = source.transform.localPosition;
            tm.localRotation = source.transform.localRotation;
            tm.localScale = source.transform.localScale;
            foreach (var c in source.mComponents)
            {
                if (c is Transform) { continue; }
                var copy = (Component)New(c.GetType());
                go.Attach(copy);
                map[c] = copy;
                if (c is Behaviour b) { ((Behaviour)copy).mEnabled = b.mEnabled; }
            }
            foreach (Transform child in source.transform) { CopyTree(child.gameObject, tm, map); }
            return go;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null array, List, string or serializable-class value stays null in the copy, while
            // Unity's serializer gives the copy an empty array, List or string, or a new instance
            // of the class.
            if (value == null || value is string || value.GetType().IsValueType) { return value; }
            if (value is Object o) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            var t = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i) { copy.SetValue(CopyValue(array.GetValue(i), map, depth), i); }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) { copy.Add(CopyValue(item, map, depth)); }
                return copy;
            }
            // Past depth 7 a serializable-class value falls through to the shared reference below
            // instead of being copied, while Unity's serializer has a nesting depth limit of 10.
            if (IsSerializableClass(t) && depth < 7)
            {
                var copy = New(t);
                foreach (var f in SerializedFields(t, true)) { f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1)); }
                return copy;
            }
            return value;
        }
    }
}
