/*
 * Converts between DateTime values and the string forms the app uses: sortable UTC stamps, the
 * "yyyy-MM-dd HH:mm:ss" pattern, date-only strings and culture-dependent display text via
 * Locale.CurrentCulture. The two parsing helpers never throw on bad input. They return an empty
 * string or the default DateTime (DateTime.MinValue) and write the error to the console or Logger.
 */
using System;
using System.Globalization;
using quaveTix.UI.Helper;

namespace quaveTix.Helper
{
    public class DateFormatter
    {
        public static DateTime GetTimestampUtcNow()
        {
            // The result has Kind Utc, so a later ToLocalTime converts it.
            return DateTimeOffset.Now.UtcDateTime;
        }

        /// <summary>
        /// Liefert den aktuell UTC-Timestamp als String im ISO-Format zurueck, z.B. 2019-05-07T12:35:42
        /// </summary>
        /// <returns></returns>
        public static string FormattedUtcTimestampNow()
        {
            string result = "";

            DateTime dateTimeUtc = GetTimestampUtcNow();
            if (dateTimeUtc >= DateTime.MinValue && dateTimeUtc <= DateTime.MaxValue)
            {
                // The "s" format carries no offset or "Z", so readers must already know the stamp
                // is UTC.
                result = dateTimeUtc.ToString("s", CultureInfo.InvariantCulture);
            }

            return result;
        }

        public static string UtcToLocal()
        {
            var utcTimeString = GetTimestampUtcNow();

            return utcTimeString.ToLocalTime().ToString();
        }

        public static string UtcToLocal(string dateTimeString)
        {
            if (string.IsNullOrWhiteSpace(dateTimeString))
            {
                return "";
            }

            string result = "";
            try
            {
                // ParseExact yields Kind Unspecified, and ToLocalTime treats that as UTC. In a
                // UTC+2 zone, 12:35:42 becomes 14:35:42, which is then formatted with the current
                // culture's default pattern.
                result = DateTime.ParseExact(dateTimeString, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToLocalTime().ToString();
                Console.WriteLine("DateFormatter: given utc date:{0}  parsedDate:{1} ", dateTimeString, result);
                return result;

            }
            catch (Exception e)
            {
                Console.WriteLine("DateFormatter: try parse utc string to datetime " + e);

                return result;
            }
        }

        public static string Format(DateTime date)
        {
            return date.ToString("d", Locale.CurrentCulture);
        }

        public static string FormatFull(DateTime date, bool showSeconds = true)
        {
            // " Uhr" is appended only when the culture name is exactly de-DE, not for other German
            // cultures such as de-AT.
            return date.ToString(showSeconds ? "G" : "g", Locale.CurrentCulture) + (Locale.CurrentCulture.Name == "de-DE" ? " Uhr" : "");
        }

        public const string PATTERN_PTA_EFFECTIVE = "yyyy-MM-dd HH:mm:ss";
        public static string GetPtaEffectiveTime()
        {
            // Uses local time, not UTC, unlike GetTimestampUtcNow.
            return DateTime.Now.ToString(PATTERN_PTA_EFFECTIVE);
        }

        public const string PATTERN_NEXT_INSPECTION = "yyyy-MM-dd";

        public static DateTime ParseStringToDateTime(string date, string pattern)
        {
            if (String.IsNullOrWhiteSpace(date) || String.IsNullOrWhiteSpace(pattern))
            {
                return new DateTime();
            }

            try
            {
                // In a custom pattern, ':' stands for the culture's time separator, so a culture
                // whose separator is not ':' can fail here.
                return DateTime.ParseExact(date, pattern, Locale.CurrentCulture);
            }
            catch (FormatException ex) when (!pattern.Equals(PATTERN_PTA_EFFECTIVE))
            {
                Logger.WriteLine(ex.Message);
                return new DateTime();
            }
            catch (Exception e)
            {
                Console.WriteLine("DateFormatter " + e);
                Console.WriteLine("DateFormatter " + string.Format("could not parse {0} with pattern {1}", date, pattern));
                // The length check (19 for this pattern) guards the fixed offsets used below.
                if (date.Length == pattern.Length && pattern.Equals(PATTERN_PTA_EFFECTIVE))
                {
                    // Reads digits at fixed offsets and ignores the separator characters between
                    // them. An out-of-range field makes the DateTime constructor throw, which is
                    // caught below.
                    try
                    {
                        // manual parse
                        int year = Convert.ToInt32(date.Substring(0, 4));
                        int month = Convert.ToInt32(date.Substring(5, 2));
                        int day = Convert.ToInt32(date.Substring(8, 2));
                        int hour = Convert.ToInt32(date.Substring(11, 2));
                        int minute = Convert.ToInt32(date.Substring(14, 2));
                        int second = Convert.ToInt32(date.Substring(17, 2));

                        // This path marks the result Utc, whereas a successful ParseExact returns
                        // Kind Unspecified.
                        return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                    }
                    catch (Exception manualEx)
                    {
                        Console.WriteLine("DateFormatter " + manualEx);
                    }
                }
                return new DateTime();
            }
        }

        public const int DT_TO_STRING_SHORT = 0;
        public const int DT_TO_STRING_FULL = 1;

        /// <summary>
        /// Any mode other than the two constants returns the placeholder "0000-00-00".
        /// </summary>
        public static string ParseDateTimeToString(DateTime dt, int mode = DT_TO_STRING_SHORT)
        {
            string result = "0000-00-00";
            if (mode == DT_TO_STRING_SHORT)
            {
                result = string.Format("{0:yyyy-MM-dd}", dt);
            }
            else if (mode == DT_TO_STRING_FULL)
            {
                result = string.Format("{0:s}", dt);
            }

            return result;
        }

        public static string ParseDateTimeToPTAEffectiveFormatString(DateTime dt)
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss}", dt);
        }

        /// Returns time in 24h format
        public static string To24hTimeString(DateTime dateTime)
        {
            return dateTime.ToString("HH:mm:ss");
        }

        /// Returns time in 24h format
        public static string To24hTimeString(TimeSpan timeSpan)
        {
            // The span's ticks become a time on the first day of year 1, so only the time of day
            // is printed. For example, 25.5 hours gives "01:30:00", and a negative span throws
            // from the DateTime constructor.
            return To24hTimeString(new DateTime(timeSpan.Ticks));
        }
        
        public static string GetTimeNowSortable()
        {
            return String.Format("{0:s}", DateTime.Now);
        }
    }
}
