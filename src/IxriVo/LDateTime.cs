/*
 * Counts time as whole seconds since the start of 2000 UTC and can shift that count to match a
 * server clock. SyncTo stores the difference once and Now applies it. The conversion methods take
 * it off again before turning a count into a DateTime.
 */
namespace IxriVo
{
    using System;
    using System.Text;

    public static class LDateTime
    {
        private static int mSyncOffset;
        private static DateTime mPivot = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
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
            // If the server reports 1000 while the local count is 990, the offset is 10 and Now
            // runs 10 seconds ahead of LocalNow.
            mSyncOffset = serverNow - LocalNow;
        }

        /// <summary>
        /// Splits the count into days, hours within a day, minutes and seconds, plus running totals
        /// of hours and minutes. Without fmt it prints total minutes and two-digit seconds, so 3725
        /// gives "62:05".
        /// </summary>
        public static string TimeStr(int second, string fmt = null)
        {
            int days = second / 86400;
            second -= days * 86400;
            int hours = second / 3600;
            int totalHours = hours + (days * 24);
            second -= hours * 3600;
            int minutes = second / 60;
            int totalMinutes = minutes + (totalHours * 60);
            second -= minutes * 60;
            if (fmt == null)
            {
                return string.Format("{0}:{1:D2}", totalMinutes, second);
            }
            StringBuilder builder = new StringBuilder(fmt);
            builder.Replace("{D}", days.ToString());
            builder.Replace("{H}", hours.ToString());
            builder.Replace("{HH}", hours.ToString("D2"));
            builder.Replace("{TH}", totalHours.ToString());
            builder.Replace("{M}", minutes.ToString());
            builder.Replace("{MM}", minutes.ToString("D2"));
            builder.Replace("{TM}", totalMinutes.ToString());
            builder.Replace("{S}", second.ToString());
            builder.Replace("{SS}", second.ToString("D2"));
            return builder.ToString();
        }

        public static DateTime ToUniversalTime(int sec)
        {
            // Removing the offset means a value taken from Now maps back to the device's own UTC
            // clock.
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
                return ((now.Year * 10000) + (now.Month * 100) + now.Day);
            }
        }
    }
}
