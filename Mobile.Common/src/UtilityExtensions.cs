/*
 * Formats dates as ISO 8601 round-trip strings in UTC.
 */
using System;

namespace Mobile.Common
{
    public static class UtilityExtensions
    {
        public static string ToDbDate(this DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            // An Unspecified kind is treated as local; the UTC offset prints as +00:00.
            return new DateTimeOffset(dateTime).ToString("o");
        }

        public static string ToUrlDate(this string dateString)
        {
            if (DateTime.TryParse(dateString, out DateTime dateTime))
            {
                // Earlier values clamp up to the floor, so a default DateTime yields 1900;
                // unparsable or null input returns null.
                if (dateTime < new DateTime(1900, 1, 1))
                {
                    dateTime = new DateTime(1900, 1, 1);
                }

                return dateTime.ToUniversalTime().ToString("o");
            }

            return null;
        }
    }
}
