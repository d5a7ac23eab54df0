// Stand-in for the AdColony plugin: its zones are ready after Configure; showing plays a blank ad that finishes after its length in game and real time and grants the reward.
using System.Collections.Generic;
using Plugins;
using UnityEngine;

public class AdColony : MonoBehaviour
{
    public delegate void VideoFinishedDelegate(bool ad_was_shown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    // Game time a blank ad plays, longer than the 5 s the game requires of a view.
    const float AdLength = 6f;

    public static VideoFinishedDelegate OnVideoFinished;
    public static V4VCResultDelegate OnV4VCResult;
    public static string version = "stand-in";

    static HashSet<string> mZones = new HashSet<string>();
    static float mAdLength = AdLength;

    // For tests only: this start's ads end after that many seconds.
    public static void SetAdLengthForTest(float seconds)
    {
        mAdLength = seconds;
    }

    // The app's process ended: its listeners and the test's length go.
    internal static void EndProcess()
    {
        mAdLength = AdLength;
        OnVideoFinished = null;
        OnV4VCResult = null;
    }

    public static void Configure(string app_version, string app_id, params string[] zone_ids)
    {
        mZones.UnionWith(zone_ids);
    }

    public static bool IsV4VCAvailable(string zone_id)
    {
        return mZones.Contains(zone_id);
    }

    public static string StatusForZone(string zone_id)
    {
        return mZones.Contains(zone_id) ? "active" : "unknown";
    }

    public static bool ShowV4VC(bool popup_result, string zone_id)
    {
        if (!mZones.Contains(zone_id))
            return false;
        StandInRunner.PlayAd(mAdLength, () =>
        {
            if (OnVideoFinished != null)
                OnVideoFinished(true);
            if (OnV4VCResult != null)
                OnV4VCResult(true, "", 0);
        });
        return true;
    }
}
