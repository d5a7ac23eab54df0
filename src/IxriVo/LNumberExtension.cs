using System.Collections.Generic;

namespace IxriVo
{
    // Extensions LMath has no overload for, and the one-argument LowerBound (the comparer
    // overloads are in LExtenstion).
    public static class LNumberExtension
    {
        // from at t 0, to at t 1, as the float LMath.Lerp.
        public static float Lerp(this int from, int to, float t)
        {
            return LMath.Lerp(from, to, t);
        }

        // First index whose item is not less than value (Count when all are less); list sorted.
        public static int LowerBound<T>(this IList<T> list, T value)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            int first = 0;
            int count = list.Count;
            while (0 < count)
            {
                int half = count / 2;
                if (comparer.Compare(list[first + half], value) < 0)
                {
                    first += half + 1;
                    count -= half + 1;
                }
                else
                {
                    count = half;
                }
            }
            return first;
        }
    }
}
