/*
 * Holds the state of one load: a cache name and flag, an optional WWW request and a fallback fake
 * progress.
 */
using UnityEngine;

namespace GunStrider {
    public class LeanLoading {
        public string cacheName;
        public bool cacheUsed;

        public WWW www;

        public float fakeProgress;

        public LeanLoading() {
            this.fakeProgress = -1f;
        }

        /// <summary>
        /// Uses the request's progress first, then any non-negative fakeProgress; the constructor's
        /// -1 marks it as unset, which gives 0.
        /// </summary>
        public float progress {
            get {
                if (this.www != null) {
                    return this.www.progress;
                }

                if (0f <= this.fakeProgress) {
                    return this.fakeProgress;
                }

                return 0f;
            }
        }
    }
}
