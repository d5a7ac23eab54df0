/*
 * Shows the startup logo, logs in to the server, then opens the lobby through the main UI and
 * closes itself. On first launch login waits for LogoDuration; later launches jump the logo tweens
 * to their end and log in at once, but the lobby still appears no earlier than LogoDuration after
 * Start.
 */
using System.Collections;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunLogoUI : GunUIBase
    {
        // Constants
        const float LogoDuration = 2.0f;

        // Data Members
        float mStartTime;
        bool mLoginFinished;

        void Start()
        {
            // Logo
            mStartTime = Time.time;
            Gun.Platform.Init();
            if (Gun.LocalData.LogoShown)
            {
                // Sampling each tween at 1 and disabling it shows the finished logo without
                // playing the animation.
                foreach (var tweener in gameObject.GetComponentsInChildren<UITweener>())
                {
                    tweener.Sample(1.0f, true);
                    tweener.enabled = false;
                }
                StartLogin();
            }
            else
            {
                this.DelayedCall(LogoDuration, () => StartLogin());
                Gun.LocalData.LogoShown = true;
            }

            GunEventTracking.TrackLaunch();
        }

        void StartLogin()
        {
            GunServerLogin.StartLogin(OnLoginSuccess, OnLoginError);
        }

        void OnLoginSuccess(S_Login pkt)
        {
            mLoginFinished = true;
            // Example: on a repeat launch where login ends 0.7 s after Start, remain is 1.3 and
            // the lobby opens at 2.0 s; a retried login keeps the original mStartTime.
            var deltaTime = Time.time - mStartTime;
            var remain = LogoDuration - deltaTime;
            StartCoroutine(OnLogoEnd(remain));

            GunLobbyJob.Do();
        }

        void OnLoginError(int error)
        {
            mLoginFinished = true;
            if (error == (int)GunServer.LoginError.VERSION)
            {
                // Falls back to fixed English text when the string table is not loaded yet.
                string message = Gun.String.IsTableReady ?
                    Gun.String.Get("System_ClientVersion") :
                    "The game version is too low. Please update to the latest version.";

                GunPopupUI.MsgBox(message, () =>
                {
                    Gun.Platform.OpenAppPage();
                    this.DelayedCall(3.0f, () => Gun.ExitGame());
                });
            }
            else
            {
                string message = Gun.String.IsTableReady ?
                    Gun.String.Get("System_Retry") :
                    "Retry login?";

                GunPopupUI.YesNo(message,
                    () => StartLogin(),
                    () => Gun.ExitGame());
            }
        }

        IEnumerator OnLogoEnd(float remain)
        {
            yield return new WaitForSeconds(remain);
            Gun.MainUI.StartLobby(true);
            yield return null;
            // The lobby is started and given one frame before this screen closes.
            Close();
        }

        public override void OnBackButton()
        {
            Gun.ExitGame();
        }
    }
}
