using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DrabeRia.Calculator
{
    public static class Extensions
    {
        public static decimal Normalize(this decimal value)
        {
            var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var val = value.ToString(CultureInfo.CurrentCulture);
            // Only trailing zeros after the separator are trimmed, so 1.500 becomes 1.5 and 100 is
            // unchanged. The round trip goes through the current culture at both ends.
            val = val.Contains(decimalSeparator) ? val.TrimEnd('0').TrimEnd(decimalSeparator.ToCharArray()) : val;
            return decimal.Parse(val);
        }

        // Description: Converts the excel ? wildcard of an escaped expression into the regex . wildcard (~? stays a literal ?)
        //
        // Parameters:
        //   :input: - the excel compatible wildcard as a string 
        //
        // Returns:
        //   string the equivalent regex wildcard
        public static string ConvertExcelQuestionWildcard(this string input)
        {
            // The Escape function in Regex escapes ? and * (since it converts all the special characters to their escaped equivalent)
            // So we basically need to find out which ? and * are escaped and revert that.
            return Regex.Replace(input, @"(?<!~)\\\?", ".").Replace(@"~\?", @"\?");
        }

        // Description: Converts an excel wildcard for * into a regex compatible * 
        //
        // Parameters:
        //   :input: - the excel compatible wildcard as a string 
        //
        // Returns:
        //   string the equivalent regex wildcard
        public static string ConvertExcelAsteriskWildcard(this string input)
        {
            // The Escape function in Regex escapes ? and * (since it converts all the special characters to their escaped equivalent)
            // So we basically need to find out which ? and * are escaped and revert that.
            return Regex.Replace(input, @"(?<!~)\\\*", ".*").Replace(@"~\*", @"\*");
        }

        // Description: Check if a given excel criteria, allowing the use of wildcards, matches the value provided.
        //
        // Parameters:
        //   :excelRegex: - the excel compatible regex and/or wildcard to use when searching values 
        //   :value: - the value to check
        //
        // Returns:
        //   bool true if the value match the expression, false if not
        public static bool IsExcelBasedMatch(this string excelRegex, string value)
        {
            // The criterion is escaped first, so regex metacharacters in user text match
            // literally; only ? and * are then turned back into wildcards, and ~? and ~* stay
            // literal. The pattern is anchored, so it must match the whole value, and matching is
            // case-sensitive.
            var escapedRegex = Regex.Escape(excelRegex);
            var regex = $"^{ConvertExcelAsteriskWildcard(ConvertExcelQuestionWildcard(escapedRegex))}$";
            return Regex.IsMatch(value, regex);
        }
    }
}
