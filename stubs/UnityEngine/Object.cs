// Stand-in for UnityEngine.Object: names, copies (Instantiate), destruction at the end of the frame, and the
// null semantics of destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string mName;
        internal bool mDestroyed;

        public string name
        {
            get { var c = this as Component; return c != null ? c.gameObject.name : mName; }
            set { var c = this as Component; if (c != null) { c.gameObject.name = value; } else { mName = value; } }
        }

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return (mDestroyed ? "null" : name) + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object
        {
            // A null original fails inside Clone with a NullReferenceException here, while Unity
            // throws an ArgumentException saying the object to instantiate is null.
            return (T)PlayerLoop.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)PlayerLoop.Clone(original, position, rotation);
        }

        // Destroyed at the end of the frame (or after t seconds of game time); until then it stays usable.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
            {
                PlayerLoop.sDestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.sTime + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            PlayerLoop.DestroyNow(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in PlayerLoop.sObjects)
            {
                if (go.mDestroyed || go.mAsset || !go.activeInHierarchy) { continue; }
                if (type.IsInstanceOfType(go)) { return go; }
                foreach (var c in go.mComponents)
                {
                    if (type.IsInstanceOfType(c)) { return c; }
                }
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
