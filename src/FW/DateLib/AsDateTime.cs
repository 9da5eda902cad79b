/*
 * Stores an instant as UTC together with a zone offset in minutes and a summer-time flag. Local
 * time is the UTC time plus the offset, plus 60 minutes when the flag is set. FromLocalTime
 * reverses that sum, FromNow builds a value from this PC's clock and zone, and
 * GetDateTimeFromString parses the player's date strings.
 */
using System;
using System.Globalization;

namespace Lorvolin.Bus.Asx.FW.DateLib
{
    /// <summary>
    /// GMT 時刻とタイムゾーン (分)・サマータイムの組
    /// </summary>
    public class AsDateTime
    {
        #region constructor

        /// <param name="gmt">GMT 時刻</param>
        /// <param name="timeZone">タイムゾーン (GMT からの分)</param>
        /// <param name="summertime">サマータイム中か</param>
        public AsDateTime(DateTime gmt, int timeZone, bool summertime)
        {
            // SpecifyKind only relabels the value; gmt must already hold UTC, because nothing is
            // converted.
            Gmt = DateTime.SpecifyKind(gmt, DateTimeKind.Utc);
            TimeZone = timeZone;
            Summertime = summertime;
        }

        #endregion

        #region public property

        /// <summary>GMT 時刻</summary>
        public DateTime Gmt { get; private set; }

        /// <summary>タイムゾーン (GMT からの分)</summary>
        public int TimeZone { get; private set; }

        /// <summary>サマータイム中か</summary>
        public bool Summertime { get; private set; }

        /// <summary>現地時刻</summary>
        public DateTime LocalTime
        {
            // Example: Gmt 00:00, TimeZone 540, Summertime true gives 00:00 plus 600 minutes,
            // which is 10:00, with Kind Unspecified.
            get { return DateTime.SpecifyKind(Gmt.AddMinutes(TimeZone + (Summertime ? 60 : 0)), DateTimeKind.Unspecified); }
        }

        #endregion

        #region public static method

        /// <summary>
        /// 現在時刻 (この PC のタイムゾーン)
        /// </summary>
        public static AsDateTime FromNow()
        {
            DateTime now = DateTime.Now;
            bool summertime = System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(now);
            // BaseUtcOffset leaves out daylight saving, so summer time is counted once, through
            // the flag. A zone at +60 in summer yields local time UTC+120.
            int timeZone = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
            return new AsDateTime(now.ToUniversalTime(), timeZone, summertime);
        }

        /// <summary>
        /// 現地時刻から作る
        /// </summary>
        public static AsDateTime FromLocalTime(DateTime localTime, int timeZone, bool summertime)
        {
            // The same sum is subtracted, so local 10:00 with 540 and true gives 00:00 GMT, and
            // LocalTime returns 10:00 again.
            return new AsDateTime(localTime.AddMinutes(-(timeZone + (summertime ? 60 : 0))), timeZone, summertime);
        }

        /// <summary>
        /// プレーヤーの日時文字列 ("yyyy/MM/dd HH:mm:ss:fff" または "yyyy/MM/dd HH:mm:ss") を読む
        /// </summary>
        /// <param name="value">日時文字列</param>
        /// <param name="withMillisecond">ミリ秒まで読むか</param>
        public static DateTime GetDateTimeFromString(string value, bool withMillisecond)
        {
            // Milliseconds follow a ':'; a string matching neither format throws FormatException.
            DateTime result = DateTime.ParseExact(value,
                new[] { "yyyy/MM/dd HH:mm:ss:fff", "yyyy/MM/dd HH:mm:ss" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
            // Subtracting the millisecond part drops it: 12:34:56:789 becomes 12:34:56.000.
            return withMillisecond ? result : result.AddMilliseconds(-result.Millisecond);
        }

        #endregion
    }
}
