/*
 * Converts between DateTime values and Unix-epoch seconds, formats timestamps as date strings
 * shifted to UTC+8, and formats durations as hh:mm:ss.
 */
using System;

namespace EF.Utils
{
    /// <summary>
    /// 时间戳工具
    /// </summary>
    public static class TimeStampUtil
    {
        public static double GetTimeSpanLocalTime()
        {
            DateTime dt = DateTime.Now.ToUniversalTime();
            // Gives whole seconds since the Unix epoch in UTC: the tick difference is divided as
            // longs, so the fraction of a second is dropped before the conversion to double.
            return (dt.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }

        public static double GetTimeStampTotalSecond(DateTime date)
        {
            // DateTime subtraction ignores Kind, so the date is measured as given: a local time
            // yields seconds shifted by the local zone offset. Fractions are kept.
            return (date - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
        }

        public static double GetTimeStampTotalMilliseconds(DateTime date)
        {
            return (date - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
        }

        /// <summary>
        /// Timestamp 0 gives 1970-01-01 08:00, since 28800 seconds is 8 hours.
        /// </summary>
        public static DateTime TimeStampToDate(double timeStamp)
        {
            //转为东八区时间
            return new DateTime(1970, 1, 1).AddSeconds(timeStamp + 28800);
        }

        public static string TimeStampToDateString(double timeStamp, string format= "y:m:d")
        {
            DateTime time = TimeStampToDate(timeStamp);
            string hourText = MathUtil.SupplementZero(time.Hour);
            string minuteText = MathUtil.SupplementZero(time.Minute);
            string secondText = MathUtil.SupplementZero(time.Second);
            string result = "";
            // Year, month and day are not padded, while hour, minute and second are. For timestamp
            // 0, "y:m:d" gives "1970.1.1", "m:d h:m" gives "1/1 08:00" and "m:s" gives "00:00".
            // Any other format returns an empty string.
            switch (format)
            {
                case "y:m:d":
                    result = time.Year + "." + time.Month + "." + time.Day;
                    break;
                case "m:d h:m":
                    result = time.Month + "/" + time.Day + " " + hourText + ":" + minuteText;
                    break;
                case "m:d":
                    result = time.Month + "月" + time.Day + "日";
                    break;
                case "m:s":
                    result = minuteText + ":" + secondText;
                    break;
            }
            return result;
        }

        public static string SecondsToString(int seconds)
        {
            // 3725 seconds splits into 1 hour, 2 minutes and 5 seconds, giving "01:02:05"; hours
            // are not capped, so 100 hours prints as "100".
            int hour = seconds / 3600;
            int minute = (seconds - hour * 3600) / 60;
            int second = seconds - hour * 3600 - minute * 60;

            return MathUtil.SupplementZero(hour)+":" + MathUtil.SupplementZero(minute) + ":" +
                   MathUtil.SupplementZero(second);
        }
    }
}
