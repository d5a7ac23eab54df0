// Stand-in for Stan's Assets' push service (GoogleCloudMessageService), native utility (IOSNativeUtility) and share utility (UM_ShareUtility): they do nothing visible.
using SA.Common.Pattern;
using UnityEngine;

public class GoogleCloudMessageService : Singleton<GoogleCloudMessageService>
{
    public void Init()
    {
    }
}

public class IOSNativeUtility : Singleton<IOSNativeUtility>
{
    public static void RedirectToAppStoreRatingPage()
    {
    }
}

public static class UM_ShareUtility
{
    // The share sheet closes at once, as if the user shared.
    public static void FacebookShare(string caption, Texture2D texture)
    {
    }
}
