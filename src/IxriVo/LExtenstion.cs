/*
 * Extension helpers for strings, streams, sorted lists, Unity hierarchies and components, plus
 * coroutine-driven tweens and delayed calls. LowerBound, UpperBound and EqualRange share one
 * comparison convention, and EqualRange hands off to the other two once it finds a match. The
 * tween and delay methods start a coroutine on the MonoBehaviour passed in, so they run only while
 * it can run coroutines.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

namespace IxriVo
{
    // String utilities
    public static class LExtenstion
    {
        public static bool IsValid(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        public static string Fmt(this string fmt, params object[] args)
        {
            return string.Format(fmt, args);
        }

        public static T FromJson<T>(this string json)
        {
            return LJson.FromJson<T>(json);
        }

        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        // Note : Whitespace not only can a space, but TAB, line feed, return key can be a whitespace.
        // http://msdn.microsoft.com/en-us/library/system.char.iswhitespace.aspx

        public static bool IsWhitespace(this string s)
        {
            // Null and empty return false, unlike string.IsNullOrWhiteSpace; a string of only
            // tabs, spaces and line feeds returns true.
            if (s == null || s.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < s.Length; ++i)
            {
                if (!char.IsWhiteSpace(s, i))
                {
                    return false;
                }
            }
            return true;
        }

        // a portable substring, which given a 'safe' start position and length
        // it won't throw any argument out of range exception but simply return empty.

        public static string SubstringSafe(this string s, int startIndex, int length)
        {
            // Both ends are clamped into [0, s.Length], so s must not be null but any indices
            // work. Example on "hello": start 3, length 10 gives begin 3 and end 5, so "lo"; start
            // -2, length 3 gives "h".
            int begin = LMath.Clamp(startIndex, 0, s.Length);
            int end = LMath.Clamp(startIndex + length, 0, s.Length);

            // A negative length or a start at or past the end leaves end no greater than begin.
            if (end <= begin)
            {
                return string.Empty;
            }
            else
            {
                return s.Substring(begin, end - begin);
            }
        }

        // Stream utilities
        public static byte[] ReadAll(this Stream stream)
        {
            // Reads from the stream's current position to its end.
            using (var memory = new MemoryStream())
            {
                CopyTo(stream, memory);
                return memory.ToArray();
            }
        }

        // Number utilities
        public static string ToCommaString(this int value)
        {
            return value.ToString("N0");
        }

        // Stream copy
        public static void CopyTo(this Stream src, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int count;
            // Read can return fewer bytes than asked before the end, so only count bytes are
            // written each time; a return of 0 is the only stop condition.
            while ((count = src.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }

        // Binary search extension methods

        // lower_bound
        public static int LowerBound<TItem, TKey>(this IList<TItem> list, TKey key, int first, int count, LComparison<TItem, TKey> compare)
        {
            // Returns the first index in [first, first + count) whose item does not compare below
            // key, or first + count if none does; the list must be sorted consistently with
            // compare. Example on [1, 3, 3, 5] with key 3: probing index 2 and then index 1 (both
            // equal) shrinks count, and probing index 0 (1 < 3) sets first to 1, which is the
            // result.
            for (; 0 < count;)
            {
                int count2 = (count / 2);

                int index = first + count2;

                // A negative result means the item sorts before key, so it and everything left of
                // it are dropped.
                if (compare(list[index], key) < 0)
                {
                    first = index + 1;
                    count -= count2 + 1;
                }
                else
                {
                    count = count2;
                }
            }
            return first;
        }


        public static int LowerBound<TItem, TKey>(this IList<TItem> list, TKey key, LComparison<TItem, TKey> compare)
        {
            return LowerBound(list, key, 0, list.Count, compare);
        }

        // upper_bound
        public static int UpperBound<TItem, TKey>(this IList<TItem> list, TKey key, int first, int count, LComparison<TItem, TKey> compare)
        {
            for (; 0 < count;)
            {
                int count2 = (count / 2);

                int index = first + count2;

                // Using <= also skips equal items, so the result is one past the last equal item;
                // [1, 3, 3, 5] with key 3 gives 3.
                if (compare(list[index], key) <= 0)
                {
                    first = index + 1;
                    count -= count2 + 1;
                }
                else
                {
                    count = count2;
                }
            }
            return first;
        }
        public static int UpperBound<TItem, TKey>(this IList<TItem> list, TKey key, LComparison<TItem, TKey> compare)
        {
            return UpperBound(list, key, 0, list.Count, compare);
        }
        // equal_range

        public static bool EqualRange<TItem, TKey>(this IList<TItem> list, TKey key, int first, int count, LComparison<TItem, TKey> compare, out int lowerBound, out int upperBound)
        {
            // Narrows the range as LowerBound does until some item equals key, then finishes each
            // bound only on the side of that match where it can lie.
            while (0 < count)
            {
                int count2 = (count / 2);

                int index = first + count2;

                int compareResult = compare(list[index], key);

                if (compareResult < 0)
                {
                    first = index + 1;
                    count -= count2 + 1;
                }
                else if (compareResult > 0)
                {
                    count = count2;
                }
                else
                {
                    // count - count2 - 1 is the number of items after index in the current range.
                    // On [1, 3, 3, 5] with key 3 the first probe hits index 2, and the bounds come
                    // out as 1 and 3.
                    lowerBound = LowerBound(list, key, first, count2, compare);
                    upperBound = UpperBound(list, key, index + 1, count - count2 - 1, compare);
                    return true;
                }
            }

            // Not found: both outputs are the insertion point that keeps the list sorted.
            lowerBound = first;
            upperBound = first;
            return false;
        }

        public static bool EqualRange<TItem, TKey>(this IList<TItem> list, TKey key, LComparison<TItem, TKey> compare, out int lowerBound, out int upperBound)
        {
            return EqualRange(list, key, 0, list.Count, compare, out lowerBound, out upperBound);
        }

        // move an item from a position to another one

        public static void Move<T>(this IList<T> list, int from, int to)
        {
            // Shifts the items between the two positions one step toward from and puts the saved
            // item at to. Example: [a, b, c, d] with Move(0, 2) gives [b, c, a, d]; Move(3, 1)
            // gives [a, d, b, c]; equal indices change nothing.
            if (from < to)
            {
                T t = list[from];


                for (int i = from + 1; i <= to; ++i)
                {
                    list[i - 1] = list[i];
                }

                list[to] = t;

            }
            else if (to < from)
            {
                T t = list[from];

                for (int i = from - 1; i >= to; --i)
                {
                    list[i + 1] = list[i];
                }

                list[to] = t;
            }
        }

        public static GameObject FindChild(this GameObject go, string path)
        {
            // Transform.Find follows a slash-separated path starting at this object's children; it
            // does not search deeper levels by name alone.
            Transform child = go.transform.Find(path);
            return child != null ? child.gameObject : null;
        }

        public static T FindChild<T>(this GameObject go, string path) where T : Component
        {
            GameObject child = FindChild(go, path);
            return child != null ? child.GetComponent<T>() : null;
        }

        public static GameObject FindChild(this Component comp, string path)
        {
            Transform child = comp.transform.Find(path);
            return child != null ? child.gameObject : null;
        }

        public static T FindChild<T>(this Component comp, string path) where T : Component
        {
            GameObject child = FindChild(comp, path);
            return child != null ? child.GetComponent<T>() : null;
        }

        public static GameObject SearchForName(this GameObject go, string name)
        {
            // Passing true includes inactive objects and this object itself, so the first match in
            // that order wins, possibly the root.
            foreach (var transform in go.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == name)
                {
                    return transform.gameObject;
                }
            }
            return null;
        }

        public static T SearchForName<T>(this GameObject go, string name) where T : Component
        {
            GameObject child = go.SearchForName(name);
            return child != null ? child.GetComponent<T>() : null;
        }

        public static IEnumerable<GameObject> Children(this GameObject go)
        {
            var tm = go.transform;
            // Lazy: childCount is read once when enumeration starts, and each GetChild call runs
            // as the caller advances.
            for (int i = 0, count = tm.childCount; i < count; ++i)
            {
                yield return tm.GetChild(i).gameObject;
            }
        }

        public static IEnumerable<Transform> Children(this Transform tm)
        {
            for (int i = 0, count = tm.childCount; i < count; ++i)
            {
                yield return tm.GetChild(i);
            }
        }

        // Children go at the end of the frame, as with Destroy.
        public static void DestroyChildren(this Transform tm)
        {
            // Because the removal is deferred, enumerating tm is not disturbed, and the children
            // still count in childCount during this frame.
            foreach (Transform child in tm)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            T obj = go.GetComponent<T>();
            if (obj == null)
            {
                obj = go.AddComponent<T>();
            }
            return obj;
        }

        public static void FloatLerp(this MonoBehaviour m, float start, float end, float duration, Action<float> action, Action onFinish = null, Func<float> getTimeRate = null)
        {
            // The first step runs inside StartCoroutine before this returns; later steps run once
            // per frame, and the coroutine stops if m's GameObject is deactivated or destroyed.
            m.StartCoroutine(_FloatLerp(start, end, duration, action, onFinish, getTimeRate));
        }

        static System.Collections.IEnumerator _FloatLerp(float start, float end, float duration, Action<float> action, Action onFinish, Func<float> getTimeRate)
        {
            float elapsed = 0.0f;
            for (; ; )
            {
                // A rate of 0 pauses progress and a rate of 2 doubles it; with no getTimeRate the
                // rate is 1.
                float timeRate = getTimeRate == null ? 1.0f : getTimeRate();
                elapsed += Time.deltaTime * timeRate;
                // Example: 0 to 10 over 2 s at 0.5 s per frame calls action with 2.5, 5, 7.5 and
                // 10, then calls onFinish in that last frame; a non-positive duration gives t = 1
                // on the first step.
                float t = duration > 0.0f ? LMath.Saturate(elapsed / duration) : 1.0f;
                float value = LMath.Lerp(start, end, t);
                action(value);

                // The exact comparison is reachable because Saturate clamps any overshoot to
                // exactly 1.
                if (t == 1.0f)
                {
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        public static void FloatLerp(this MonoBehaviour m, float[] phaseDurations, Action<int, float> action, Action onFinish = null, Func<float> getTimeRate = null)
        {
            m.StartCoroutine(_FloatLerp(phaseDurations, action, onFinish, getTimeRate));
        }

        static System.Collections.IEnumerator _FloatLerp(float[] phaseDurations, Action<int, float> action, Action onFinish, Func<float> getTimeRate)
        {
            for (int index = 0; index < phaseDurations.Length; ++index)
            {
                // elapsed restarts for each phase, so overshoot from one phase is not carried into
                // the next; action receives the phase index and that phase's 0-to-1 progress.
                float elapsed = 0.0f;
                float duration = phaseDurations[index];
                for (; ; )
                {
                    float timeRate = getTimeRate == null ? 1.0f : getTimeRate();
                    elapsed += Time.deltaTime * timeRate;
                    float value = duration > 0.0f ? LMath.Saturate(elapsed / duration) : 1.0f;
                    action(index, value);

                    // After break, the next phase's first step runs in the same frame with the
                    // same deltaTime, so zero-length phases report 1 and pass through at once.
                    if (value == 1.0f)
                    {
                        break;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }

            if (onFinish != null)
            {
                onFinish();
            }
        }

        public static void RemoveComponent<T>(this GameObject go)
        {
            // remove all T componenet in a object
            foreach (var c in go.GetComponents(typeof(T)))
            {
                UnityEngine.Object.Destroy(c);
            }
        }
        public static void Destroy(this GameObject go)
        {
            UnityEngine.Object.Destroy(go);
        }

        public static void Destroy(this GameObject go, float delaySec)
        {
            UnityEngine.Object.Destroy(go, delaySec);
        }

        // SpriteRenderer에 알파값 설정하기 어렵기 때문에 알파값을 다루기 쉽게 만들어준다.
        public static void SetAlpha(this SpriteRenderer sr, float a)
        {
            // color comes back as a struct copy, so it must be assigned back for the change to
            // apply.
            var color = sr.color;
            color.a = a;
            sr.color = color;
        }

        // 마찬가지로 Image(UI)에 알파값 설정하기 어렵기 때문에 알파값을 다루기 쉽게 만들어준다.
        public static void SetAlpha(this UnityEngine.UI.Image image, float a)
        {
            var color = image.color;
            color.a = a;
            image.color = color;            
        }        

        public static void PlayAudio(this GameObject go, AudioClip clip)
        {
            // Each call adds its own AudioSource, so sounds can overlap; each source is removed
            // 0.1 s after the clip's length.
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            UnityEngine.Object.Destroy(source, clip.length + 0.1f);
        }

        public static void DelayedCall(this MonoBehaviour mb, float delay, Action action)
        {
            mb.StartCoroutine(_DelayedCall(delay, action));
        }

        static System.Collections.IEnumerator _DelayedCall(float delay, Action action)
        {
            // With no positive delay, action runs synchronously inside StartCoroutine; otherwise
            // WaitForSeconds counts scaled game time.
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }
            action();
        }

        public static bool IsSucceeded(this WWW www)
        {
            return string.IsNullOrEmpty(www.error);
        }

        public static bool IsFailed(this WWW www)
        {
            return !www.IsSucceeded();
        }

        public static void SetLayerRecusively(this GameObject go, int layer)
        {
            // change all transform's object layer
            foreach (var transform in go.GetComponentsInChildren<Transform>(true))
            {
                // Passing true reaches inactive descendants as well as this object.
                transform.gameObject.layer = layer;
            }
        }

        // Transform 컴포넌트의 x값 위치를 localPosition으로 설정해주는 함수. 현재 load된 위치를 유지시킴.    
        public static void SetLocalX(this Transform tm, float x)
        {
            // localPosition is a struct copy, so y and z are written back unchanged.
            var v = tm.localPosition;
            v.x = x;
            tm.localPosition = v;
        }

        public static void ForceStart(this ParticleSystem p)
        {
            // Simulate with zero time, children included and restart set resets the system before
            // Play starts it together with its children.
            p.Simulate(0.0f, true, true);
            p.Play(true);
        }

        public static void SetPlaybackSpeed(this ParticleSystem p, float speed)
        {
            // Includes p itself but skips inactive child systems, which keep their old speed.
            foreach (var c in p.GetComponentsInChildren<ParticleSystem>())
            {
                c.playbackSpeed = speed;
            }
        }
    }
}
