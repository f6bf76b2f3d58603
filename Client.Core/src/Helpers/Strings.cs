using System;

namespace Client.Core.Helpers
{
    public static class Strings
    {
        /// <summary>
        /// Null or empty input is returned unchanged; otherwise the result is at most maxLength
        /// characters.
        /// </summary>
        public static string Truncate(this string s, int maxLength)
        {
			if (!string.IsNullOrEmpty(s) && s.Length > maxLength)
            {
                return s.Substring(0, maxLength);
            }

            return s;
        }

        /// <summary>
        /// The Guid the text holds, or null when it holds none.
        /// </summary>
        public static Guid? GetGuidOrNull(this string s)
        {
            return Guid.TryParse(s, out var guid) ? guid : (Guid?)null;
        }

        public static string JoinWithLengthLimit(this string[] source, string separator, int lengthLimit,
            out int additionalStringsCount, int maxStringsToInclude = int.MaxValue, bool trimLastElementToFit = false,
            string ellipsis = "")
        {
            if (lengthLimit <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lengthLimit));
            }

            // Keeps lengthLimit minus the ellipsis length from going negative in the Substring
            // below.
            if (!string.IsNullOrEmpty(ellipsis) && lengthLimit < ellipsis.Length)
            {
                throw new ArgumentOutOfRangeException(
                    $"lengthLimit {lengthLimit} is less than ellipsis length {ellipsis.Length}");
            }

            var currentString = "";
            additionalStringsCount = 0;
            int i = 0;

            for (i = 0; i < source.Length && i < maxStringsToInclude; ++i)
            {
                // if we are trimming last element to fit, then we should just bomb out when currStr is long enough
                if (trimLastElementToFit && currentString.Length > lengthLimit)
                {
                    break;
                }

                // if we are not trimming last element to fit, we should just bomb out when the next string will make it so that the currentString is longer than the max
                if (!trimLastElementToFit && currentString.Length + (i >= 1 ? (separator?.Length ?? 0) : 0) + source[i]?.Length > lengthLimit)
                {
                    // A null item gives a null length, so this comparison is false; null items
                    // never stop the join and add no text.
                    break;
                }

                if (i >= 1)
                {
                    currentString += separator;
                }

                currentString += source[i];
            }

            // i counts the items appended, so this is how many were left out.
            additionalStringsCount = source.Length - i;

            if (trimLastElementToFit && currentString.Length > lengthLimit)
            {
                if (!string.IsNullOrEmpty(ellipsis))
                {
                    // With limit 10 and ellipsis "...", 7 characters are kept and the result is
                    // exactly 10.
                    currentString = currentString.Substring(0, lengthLimit - ellipsis.Length);
                    currentString += ellipsis;
                }
                else
                {
                    currentString = currentString.Substring(0, lengthLimit);
                }
				// The item that was cut also counts as left out.
				additionalStringsCount += 1;
            }

            return currentString;
        }
    }
}
