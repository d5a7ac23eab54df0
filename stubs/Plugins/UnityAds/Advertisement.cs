// Stand-in for Unity Ads (UnityEngine.Advertisements): ready after initialisation; showing plays a blank ad that finishes after its length in game and real time.
using System;
using Plugins;

namespace UnityEngine.Advertisements
{
    public enum PlacementState
    {
        Ready = 0,
        NotAvailable = 1,
        Waiting = 3,
    }

    public enum ShowResult
    {
        Finished = 2,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Game time a blank ad plays, longer than the 5 s the game requires of a view.
        const float AdLength = 6f;

        static bool mInitialized;
        static float mAdLength = AdLength;

        public static string version { get { return "stand-in"; } }

        public static void Initialize(string gameId, bool testMode)
        {
            mInitialized = true;
        }

        // For tests only: this start's ads end after that many seconds.
        public static void SetAdLengthForTest(float seconds)
        {
            mAdLength = seconds;
        }

        // The app's process ended: the test's length goes.
        internal static void EndProcess()
        {
            mAdLength = AdLength;
        }

        public static bool IsReady(string placementId)
        {
            return mInitialized;
        }

        public static PlacementState GetPlacementState(string placementId)
        {
            return mInitialized ? PlacementState.Ready : PlacementState.NotAvailable;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!mInitialized)
                return;
            StandInRunner.PlayAd(mAdLength, () =>
            {
                if (showOptions != null && showOptions.resultCallback != null)
                    showOptions.resultCallback(ShowResult.Finished);
            });
        }
    }
}
