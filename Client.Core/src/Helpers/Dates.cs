using System;
using System.Globalization;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Dates are stored and sent as round-trip text ("o"). Parse also reads the text of
    /// DateTime.ToString in the current culture, as some settings are stored that way.
    /// </summary>
    public static class Dates
    {
        public static string Format(DateTimeOffset date)
        {
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text without an offset is read as a time at offsetHours from UTC (0 by default).
        /// Throws FormatException on text that is no date.
        /// </summary>
        public static DateTimeOffset Parse(string date, double offsetHours = 0d)
        {
            foreach (var culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture })
            {
                if (DateTime.TryParse(date, culture, DateTimeStyles.RoundtripKind, out var parsed))
                {
                    if (parsed.Kind == DateTimeKind.Unspecified)
                    {
                        return new DateTimeOffset(parsed, TimeSpan.FromHours(offsetHours));
                    }

                    return DateTimeOffset.Parse(date, culture);
                }
            }

            throw new FormatException($"'{date}' is not a date");
        }
    }
}
