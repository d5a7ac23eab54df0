/*
 * Locale is fetched from LAndroidIxriVo once and cached, while DeviceInfo builds a fresh
 * DeviceLogInfo from Unity's SystemInfo on every read.
 */
using UnityEngine;
using IxriVo.Packet;
using IxriVo.Unity;

namespace GunStrider {
    public class GunSystemInfo {

        static string mLocale;

        public static string Locale { 
            get {
                // A null result is not cached, so GetLocale runs again on the next read.
                if (mLocale == null)
                    mLocale = LAndroidIxriVo.GetLocale();
                return mLocale;
            }
        }

        public static DeviceLogInfo DeviceInfo
        {
            get
            {
                return new DeviceLogInfo
                {
                    OSName = SystemInfo.operatingSystem,
                    DeviceModel = SystemInfo.deviceModel,
                    Memory = SystemInfo.systemMemorySize,
                };
            }
        }
    }
}
