/*
 * Keeps a debug log and a timed status banner on screen through NGUI. Every log line goes to three
 * places: a growing StringBuilder, the Unity console, and a queue of the last 20 lines. That queue
 * is copied into an on-screen label only while the log is toggled visible. Status messages set the
 * banner's text and background color. The banner can auto-hide after a delay, and clicking it also
 * hides it. Init must run before any other call, because every field starts null.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public class GunDebug
    {
        public static void Init()
        {
            mLogUI = GameObject.Find("NGUI/TopMostLayer/Log").GetComponent<UILabel>();
            mStatusUI = GameObject.Find("NGUI/TopMostLayer/Status");
            // Clicking the banner hides it at once. This is the only way to dismiss an error
            // status, which is set with no timeout.
            GunClickable.SetAction(mStatusUI, string.Empty, () => { mStatusUI.SetActive(false); });
            // The capacity is only an initial size. The builder keeps every line for the session
            // and is never trimmed.
            mLogMsg = new StringBuilder(262144);
            mUIMsg = new Queue<string>(UILine);
        }

        public static void Log(string str)
        {
            AddLog(str);
        }

        public static void Log(string fmt, params object[] args)
        {
            AddLog(string.Format(fmt, args));
        }

        public static void LogWarn(string fmt, params object[] args)
        {
            AddLog("FF8080", string.Format(fmt, args));
        }

        public static void StatusInfo(string fmt, params object[] args)
        {
            SetStatus(5,
                new Color32(43, 106, 193, 255),
                string.Format(fmt, args));
        }

        public static void StatusWarn(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            LogWarn("{0}", msg);
            SetStatus(5,
                new Color32(86, 80, 0, 255),
                msg);
        }

        public static void StatusError(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            LogWarn("{0}", msg);
            SetStatus(-1,
                new Color32(86, 0, 0, 255),
                msg);
        }

        private static void AddLog(string msg)
        {
            mLogMsg.AppendLine(msg);            
            Debug.Log(msg);
            AddUIMsg(msg);
        }

        private static void AddLog(string colorCode, string msg)
        {
            mLogMsg.AppendLine(msg);            
            Debug.Log(msg);
            // The colored line is wrapped in NGUI color markup only for the on-screen copy. The
            // StringBuilder and the console get the plain text.
            AddUIMsg(string.Format("[{0}]{1}[-]", colorCode, msg));
        }

        private static void AddUIMsg(string msg)
        {
            // Drops the oldest line once 20 are queued, so the label shows a rolling window of the
            // latest 20 lines.
            if (mUIMsg.Count == UILine)
                mUIMsg.Dequeue();
            mUIMsg.Enqueue(msg);

            if (mLogUIVisible)
                mLogUI.text = string.Join("\n", mUIMsg.ToArray());
        }

        private static void SetStatus(float duration, Color color, string msg)
        {
            var label = mStatusUI.FindChild<UILabel>("Label");
            label.text = msg;
            var bg = mStatusUI.GetComponent<UITexture>();
            bg.color = color;

            mStatusUI.SetActive(true);
            // A duration of zero or less, as StatusError passes (-1), leaves the banner up until
            // it is clicked. Info and warnings hide after 5 seconds.
            if (duration > 0)
                Gun.Context.DelayedCall(duration, () => mStatusUI.SetActive(false));
        }

        public static void ToggleLogVisible()
        {
            var logObj = mLogUI.gameObject;
            var logVis = !logObj.activeSelf;
            logObj.SetActive(logVis);
            mLogUIVisible = logVis;
            // The label is not updated while hidden, so it is rebuilt from the queue when shown
            // again.
            if (mLogUIVisible)
                mLogUI.text = string.Join("\n", mUIMsg.ToArray());
        }

        const int UILine = 20;
        private static UILabel mLogUI;
        private static GameObject mStatusUI;
        private static bool mLogUIVisible;
        private static StringBuilder mLogMsg;
        private static Queue<string> mUIMsg;
    }
}
