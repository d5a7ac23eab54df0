namespace IxriVo
{
    using System;
    using System.Text;

    public static class LDateTime
    {
        private static int mSyncOffset;
        private static DateTime mPivot = new DateTime(0x7d0, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static int Now
        {
            get
            {
                return (LocalNow + mSyncOffset);
            }
        }
        public static int LocalNow
        {
            get
            {
                return (int)(DateTime.UtcNow - mPivot).TotalSeconds;
            }
        }
        public static void SyncTo(int serverNow)
        {
            mSyncOffset = serverNow - LocalNow;
        }

        public static string TimeStr(int second, string fmt = null)
        {
            int num = second / 0x15180;
            second -= num * 0x15180;
            int num5 = second / 3600;
            int num6 = num5 + (num * 0x18);
            second -= num5 * 0xe10;
            int num7 = second / 60;
            int num8 = num7 + (num6 * 60);
            second -= num7 * 60;
            if (fmt == null)
            {
                return string.Format("{0}:{1:D2}", num8, second);
            }
            StringBuilder builder = new StringBuilder(fmt);
            builder.Replace("{D}", num.ToString());
            builder.Replace("{H}", num5.ToString());
            builder.Replace("{HH}", num5.ToString("D2"));
            builder.Replace("{TH}", num6.ToString());
            builder.Replace("{M}", num7.ToString());
            builder.Replace("{MM}", num7.ToString("D2"));
            builder.Replace("{TM}", num8.ToString());
            builder.Replace("{S}", second.ToString());
            builder.Replace("{SS}", second.ToString("D2"));
            return builder.ToString();
        }

        public static DateTime ToUniversalTime(int sec)
        {
            return mPivot.AddSeconds(sec - mSyncOffset);
        }

        public static DateTime ToLocalTime(int sec)
        {
            return ToUniversalTime(sec).ToLocalTime();
        }

        public static DateTimeOffset ToOffsetTime(int sec, int offsetHour)
        {
            return new DateTimeOffset(ToUniversalTime(sec)).ToOffset(TimeSpan.FromHours(offsetHour));
        }
        public static int DateNum
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                return ((now.Year * 0x2710) + (now.Month * 100) + now.Day);
            }
        }
    }
}
