// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass, the phone's Java side: only the calls the code
// makes (UnityPlayer.currentActivity, the maker's plug-in's init and getLocale, and its audio bypass, whose
// register/play/release work on ids).
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string mClassName;
        int mNextSoundId = 1;
        int mNextStreamId = 1;

        public AndroidJavaObject(string className, params object[] args) { mClassName = className; }

        public void Dispose() { }

        public T GetStatic<T>(string fieldName)
        {
            // Any field but currentActivity throws, and the class name is ignored, where Unity
            // reads the real Java field.
            if (fieldName == "currentActivity") { return (T)(object)new AndroidJavaObject("android.app.Activity"); }
            throw new Exception("No Java field " + mClassName + "." + fieldName);
        }

        /// <summary>
        /// The arguments are ignored here, where Unity passes them to Java.
        /// </summary>
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName); }
        public void Call(string methodName, params object[] args) { Invoke(methodName); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName); }

        object Invoke(string methodName)
        {
            switch (methodName)
            {
                case "init": case "release": return null;
                case "getLocale":
                    string culture = CultureInfo.CurrentCulture.Name;
                    return culture.Length == 0 ? "en_US" : culture.Replace('-', '_');
                case "createAudioBypass": return new AndroidJavaObject("AudioBypass");
                case "register": return mNextSoundId++;
                case "play": return mNextStreamId++;
            }
            throw new Exception("No Java method " + mClassName + "." + methodName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
