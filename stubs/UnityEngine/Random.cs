// Stand-in for UnityEngine.Random: the engine's shared random source.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random sRandom = new System.Random();

        public static float value { get { return (float)sRandom.NextDouble(); } }

        // Both ends included for floats; max excluded for ints, as in Unity.
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }
    }
}
