using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxriVo
{
    // Random helpers over one shared, thread-safe source. Ranges are min inclusive, max exclusive.
    public static class LRandom
    {
        const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        const string Digits = "0123456789";

        static System.Random Rand { get { return System.Random.Shared; } }

        // Non-negative.
        public static int RandInt()
        {
            return Rand.Next();
        }

        public static int RandInt(int min, int max)
        {
            return max <= min ? min : Rand.Next(min, max);
        }

        public static ulong RandUInt64()
        {
            return (ulong)Rand.NextInt64() ^ ((ulong)Rand.Next(2) << 63);
        }

        // In [0, 1).
        public static float RandFloat()
        {
            return (float)Rand.NextDouble();
        }

        public static float RandFloat(float min, float max)
        {
            return min + (max - min) * RandFloat();
        }

        // A direction of length 1, uniform over the sphere.
        public static Vector3 RandVector()
        {
            float z = RandFloat(-1f, 1f);
            float a = RandFloat(0f, LMath.PI * 2f);
            float r = LMath.Sqrt(1f - z * z);
            return new Vector3(r * LMath.Cos(a), r * LMath.Sin(a), z);
        }

        // True with the given probability (0..1).
        public static bool Test(float probability)
        {
            return RandFloat() < probability;
        }

        public static string RandString(int length)
        {
            return RandChars(Letters, length);
        }

        public static string RandNumberString(int length)
        {
            return RandChars(Digits, length);
        }

        static string RandChars(string chars, int length)
        {
            char[] s = new char[length];
            for (int i = 0; i < length; ++i)
            {
                s[i] = chars[Rand.Next(chars.Length)];
            }
            return new string(s);
        }

        // default(T) for an empty list (GunComboAnimSet relies on it).
        public static T SelectAny<T>(this IList<T> list)
        {
            return list.Count == 0 ? default(T) : list[Rand.Next(list.Count)];
        }

        // Index picked with the chance weights[i] / sum of weights.
        public static int Select(IList<float> weights)
        {
            float sum = 0f;
            foreach (float w in weights)
            {
                sum += w;
            }
            float r = RandFloat() * sum;
            for (int i = 0; i < weights.Count; ++i)
            {
                r -= weights[i];
                if (r < 0f)
                {
                    return i;
                }
            }
            // Rounding left r at the top: the last item with weight.
            for (int i = weights.Count - 1; i > 0; --i)
            {
                if (weights[i] > 0f)
                {
                    return i;
                }
            }
            return 0;
        }

        public static T Select<T>(IDictionary<T, float> weights)
        {
            List<T> keys = new List<T>(weights.Keys);
            return keys[Select(new List<float>(weights.Values))];
        }

        public static T Select<T>(IList<T> list, Func<T, float> weight)
        {
            List<float> weights = new List<float>(list.Count);
            foreach (T item in list)
            {
                weights.Add(weight(item));
            }
            return list[Select(weights)];
        }

        // Fisher-Yates, in place.
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = Rand.Next(i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        // The indices start..start+count-1, from a random one outward to both sides in turn,
        // like a snake winding away from its head; a side that runs out leaves the other.
        public static List<int> SnakeShuffle(int start, int count)
        {
            List<int> result = new List<int>(Math.Max(count, 0));
            if (count <= 0)
            {
                return result;
            }
            int head = Rand.Next(count);
            int step = Rand.Next(2) == 0 ? 1 : -1;
            result.Add(start + head);
            for (int d = 1; result.Count < count; ++d)
            {
                int a = head + d * step, b = head - d * step;
                if (0 <= a && a < count) result.Add(start + a);
                if (0 <= b && b < count) result.Add(start + b);
            }
            return result;
        }
    }
}
