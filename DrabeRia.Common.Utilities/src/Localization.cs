using System.Collections.Generic;

namespace DrabeRia.Common.Utilities
{
    public class Localization : System.IEquatable<Localization>
    {
        // Contains a string that references an (I18n) value located in DrabeRia Translations file.
        //      Ex: "ek_date_format_uk"

        public string DateFormat { get; set; }

        // Contains a string that references an (I18n) value located in DrabeRia Translations file.
        //      Ex: "ek_date_editor_order_uk"

        public string DateEditorOrder { get; set; }

        // Contains a string that references an (I18n) value located in DrabeRia Translations file.
        //      Ex: "ek_time_format_uk"

        public string TimeFormat { get; set; }

        public override bool Equals(object obj)
        {
            // An object of another type becomes null here and compares unequal.
            return this.Equals(obj as Localization);
        }

        public bool Equals(Localization other)
        {
            // The null test goes through the overloaded operator. The default comparer settles
            // null operands itself, so this does not call back into Equals.
            return other != default(Localization) &&
                   this.DateFormat == other.DateFormat &&
                   this.DateEditorOrder == other.DateEditorOrder &&
                   this.TimeFormat == other.TimeFormat;
        }

        public override int GetHashCode()
        {
            var hashCode = 205255889;
            // Overflow wraps in the default unchecked context, and a null string adds 0. The hash
            // uses the same three properties as Equals, so changing one after the object is stored
            // as a hash key loses it there.
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.DateFormat);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.DateEditorOrder);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.TimeFormat);
            return hashCode;
        }

        public static bool operator ==(Localization left, Localization right)
        {
            // Two null references are equal; one null against an instance is not.
            return EqualityComparer<Localization>.Default.Equals(left, right);
        }

        public static bool operator !=(Localization left, Localization right)
        {
            return !(left == right);
        }

        public enum DateFormatType
        {
            MomentJS = 0,
            DotNet = 1
        }

        public static string GetDateTimeFormat(string dateTimeString, DateFormatType dateFormatType)
        {
            // A null pattern comes back as null.
            if (dateTimeString == null)
            {
                return dateTimeString;
            }

            switch (dateFormatType)
            {
            case DateFormatType.MomentJS:
                // Replacements run in sequence, so each one sees the output of the ones before it.
                // The older picker patterns are rewritten first, while they still match. Example:
                // "d/m/Y" becomes "dd-MM-Y", then "dd-MM-YYYY", then "DD-MM-YYYY"; "d-F-Y" ends as
                // "DD-MMMM-YYYY".
                var retValueMomentJSDate = dateTimeString
                    // Full date string: ("d-F-Y" output: 7-January-2020)
                    // This is here to we can handle date fields for elements created using online outdated version of date picker
                    .Replace("d-F-Y", "dd-F-Y")

                    // Short date string: ("d/m/Y" output: 07-01-2020)
                    // This is here to we can handle date fields for elements created using online outdated version of date picker
                    .Replace("d/m/Y", "dd-MM-Y")

                    // Ordinal Suffix for day of the month: (st, nd, rd, and th)
                    .Replace("S", "")

                    // Year without leading zeros (format: 1999)
                    .Replace("Y", "YYYY")
                    .Replace("yyyy", "YYYY")
                    .Replace("yy", "YY")

                    // Day of the month, 2 digits with leading zeros.
                    .Replace("dd", "DD")

                    // Day of the month without leading zeros.
                    .Replace("d", "D")

                    // Minutes, 2 digits with leading zeros. (format mm)
                    // DateTime.now().format("h:i A") - time for the digital clock
                    .Replace("i", "mm")

                    // Full month name January through December (format F)
                    .Replace("F", "MMMM")

                    // Uppercase Ante meridiem and Post meridiem (AM or PM (format A))
                    // DateTime.now().format("h:i A") - time for the digital clock
                    .Replace("tt", "A");

                return retValueMomentJSDate;

            case DateFormatType.DotNet:
                // Same sequential rewriting toward .NET notation. Example: "d-F-Y h:i A" becomes
                // "d-MMMM-yyyy h:mm tt".
                var retValueDotNet = dateTimeString
                    // Short date string from the outdated version of date picker ("d/m/Y" output: 07-01-2020)
                    .Replace("d/m/Y", "dd-MM-Y")

                    // Ordinal Suffix for day of the month: (st, nd, rd, and th)
                    .Replace("S", "")

                    // Year without leading zeros (format: 1999)
                    .Replace("Y", "yyyy")

                    // Minutes, 2 digits with leading zeros. (format mm)
                    // DateTime.now().format("h:i A") - time for the digital clock
                    .Replace("i", "mm")

                    // Full month name January through December (format F)
                    .Replace("F", "MMMM")

                    // Uppercase Ante meridiem and Post meridiem (AM or PM (format A))
                    // DateTime.now().format("h:i A") - time for the digital clock
                    .Replace("A", "tt");

                return retValueDotNet;

            // A value outside the enum leaves the pattern unchanged.
            default:
                return dateTimeString;
            }
        }
    }
}
