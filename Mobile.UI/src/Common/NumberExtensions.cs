/*
 * Formats float and double with the invariant culture, so 1.5 always becomes "1.5", never "1,5" on
 * a device with a comma-decimal culture.
 */
using System;
using System.Globalization;

namespace Mobile.UI.Common
{
    public static class NumberExtensions
    {
        public static string ToInvariantCultureString(this float value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        public static string ToInvariantCultureString(this double value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
