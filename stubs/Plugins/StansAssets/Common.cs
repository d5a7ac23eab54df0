// Stand-in for Stan's Assets' common parts: SA.Common.Models.Result, SA.Common.Pattern.Singleton<T>.
using UnityEngine;

namespace SA.Common.Models
{
    public class Result
    {
        bool mSucceeded;

        public Result(bool succeeded = true)
        {
            mSucceeded = succeeded;
        }

        public bool IsSucceeded { get { return mSucceeded; } }
    }
}

namespace SA.Common.Pattern
{
    // The one instance of T, made on a new object on first use.
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                return mInstance;
            }
        }
    }
}
