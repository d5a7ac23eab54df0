namespace IxriVo
{
    /// <summary>
    /// Logs its arguments on one line, separated by spaces.
    /// </summary>
    public static class LDebug
    {
        public static void Log(params object[] args)
        {
            UnityEngine.Debug.Log(string.Join(" ", args));
        }

        public static void LogError(params object[] args)
        {
            UnityEngine.Debug.LogError(string.Join(" ", args));
        }
    }
}
