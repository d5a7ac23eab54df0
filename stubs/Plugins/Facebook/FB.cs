// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, FB.Mobile, HttpMethod, results): signs in the one local player, who has no friends.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Plugins;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        /// <summary>
        /// The SDK's enum also has POST and DELETE.
        /// </summary>
        GET = 0,
    }

    public interface IResult
    {
        /// <summary>
        /// Only RawResult here; the SDK's results also carry Error and Cancelled.
        /// </summary>
        string RawResult { get; }
    }
    public interface ILoginResult : IResult
    {
    }
    public interface IGraphResult : IResult
    {
    }
    public interface IAppInviteResult : IResult
    {
    }

    class StandInResult : ILoginResult, IGraphResult, IAppInviteResult
    {
        public StandInResult(string rawResult)
        {
            RawResult = rawResult;
        }

        public string RawResult { get; private set; }
    }

    public static class FB
    {
        static bool mInitialized;
        static bool mLoggedIn;
        static bool mFailNextLogIn;

        public static bool IsInitialized { get { return mInitialized; } }
        public static bool IsLoggedIn { get { return mLoggedIn; } }

        // For tests only: the next log-in fails (as cancelled).
        public static void FailNextLogInForTest()
        {
            mFailNextLogIn = true;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onHideUnity is never called here; the SDK calls it when its views cover the game.
            StandInRunner.Later(0, () =>
            {
                mInitialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        // Logs in the player named by the environment (GAME_PLAYER_ID, GAME_PLAYER_NAME).
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Permissions are ignored and no dialog shows, unlike the SDK's.
            bool fail = mFailNextLogIn;
            mFailNextLogIn = false;
            StandInRunner.Later(0, () =>
            {
                mLoggedIn = !fail;
                string raw = fail ? "{\"cancelled\":true}" : JsonSerializer.Serialize(new Dictionary<string, string>() { { "user_id", StandInRunner.PlayerId } });
                if (callback != null)
                    callback(new StandInResult(raw));
            });
        }

        public static void LogOut()
        {
            mLoggedIn = false;
        }

        // Answers the Graph calls the game makes: the player's own profile (no picture) and an empty friend list.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            StandInRunner.Later(0, () =>
            {
                // Other queries answer an empty string here, where the SDK sends each to the Graph
                // API.
                string raw = "";
                if (mLoggedIn && query.StartsWith("me/friends"))
                {
                    raw = "{\"data\":[]}";
                }
                else if (mLoggedIn && (query == "me" || query.StartsWith("me?")))
                {
                    raw = JsonSerializer.Serialize(new
                    {
                        id = StandInRunner.PlayerId,
                        name = StandInRunner.PlayerName,
                        picture = new { data = new { url = "" } },
                    });
                }
                if (callback != null)
                    callback(new StandInResult(raw));
            });
        }

        public static class Mobile
        {
            // The invite dialog closes at once, as if the invites were sent.
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                StandInRunner.Later(0, () =>
                {
                    if (callback != null)
                        callback(new StandInResult("{\"didComplete\":true}"));
                });
            }
        }
    }
}
