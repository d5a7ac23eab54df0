// Not part of any SDK: the hidden object on which the SDK stand-ins call back later, in game time.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Plugins
{
    internal class StandInRunner : MonoBehaviour
    {
        static StandInRunner mInstance;

        // Calls the action after that much game time; 0 means on the next frame, as an SDK answers.
        public static void Later(float seconds, Action action)
        {
            if (mInstance == null)
                mInstance = new GameObject("SdkStandIns").AddComponent<StandInRunner>();
            mInstance.StartCoroutine(Run(seconds, action));
        }

        // A blank ad of that length: it ends after that much game time and at least that much real time, as the
        // game times a view with the clock.
        public static void PlayAd(float seconds, Action finished)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Later(seconds, () =>
            {
                TimeSpan rest = end - DateTime.Now;
                if (rest > TimeSpan.Zero)
                    Thread.Sleep(rest);
                finished();
            });
        }

        // Host.Reset destroys this object: the app's process ends, and with it what the SDKs keep for it.
        void OnDestroy()
        {
            if (mInstance != this)
                return;
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            UTNotifications.Manager.EndProcess();
            AdColony.EndProcess();
            UnityEngine.Advertisements.Advertisement.EndProcess();
            GameCenterManager.EndProcess();
        }

        static IEnumerator Run(float seconds, Action action)
        {
            if (seconds > 0)
                yield return new WaitForSeconds(seconds);
            else
                yield return null;
            action();
        }

        // The local player every sign-in stand-in signs in, from the environment with a plain default.
        public static string PlayerId
        {
            get { return FromEnvironment("GAME_PLAYER_ID", "1"); }
        }
        public static string PlayerName
        {
            get { return FromEnvironment("GAME_PLAYER_NAME", "Player"); }
        }

        // The achievements set up for the game in the stores' consoles: the datasheet's store ids.
        public static readonly string[] StoreAchievementIds = { "achievement_kill_10", "achievement_stage_8", "achievement_fan_page" };

        static string FromEnvironment(string name, string plain)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? plain : value;
        }
    }
}
