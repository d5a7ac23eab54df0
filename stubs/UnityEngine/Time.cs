// Stand-in for UnityEngine.Time: game time advanced by the host, 1/60 s a frame scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        internal static double sTime, sUnscaledTime;
        internal static float sDeltaTime, sUnscaledDeltaTime;
        internal static int sFrameCount;
        static float sTimeScale = 1f;

        public static float timeScale { get { return sTimeScale; } set { sTimeScale = value < 0f ? 0f : value; } }
        public static float deltaTime { get { return sDeltaTime; } }
        public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }
        public static float time { get { return (float)sTime; } }
        public static float unscaledTime { get { return (float)sUnscaledTime; } }
        // Frames run as fast as the machine goes, so "real" time is the unscaled game time.
        public static float realtimeSinceStartup { get { return (float)sUnscaledTime; } }
        public static int frameCount { get { return sFrameCount; } }

        internal static void Advance(float frameTime)
        {
            sUnscaledDeltaTime = frameTime;
            sDeltaTime = frameTime * sTimeScale;
            sUnscaledTime += frameTime;
            sTime += sDeltaTime;
            ++sFrameCount;
        }

        internal static void Reset()
        {
            sTime = sUnscaledTime = 0;
            sDeltaTime = sUnscaledDeltaTime = 0f;
            sFrameCount = 0;
            sTimeScale = 1f;
        }
    }
}
