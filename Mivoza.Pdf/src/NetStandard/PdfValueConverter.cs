namespace Mivoza.Pdf.NetStandard
{
	using System;
	using System.Globalization;
	using System.Resources;
	using System.Text;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Standards;

    internal class PdfValueConverter
    {
        public PdfValueConverter()
        {
        }

        /// <summary>
        /// Text that passes the check is written as UTF-16BE with a FE FF byte order mark: 2 + 2n
        /// bytes, so "AB" takes 6 bytes.
        /// </summary>
        internal static byte[] EncodeTextString(string value)
        {
            byte[] valueArray = null;

            if (value != null)
            {
                if (Mivoza.Pdf.Core.Encodings.PdfEncoding.PrintLine(value))
                {
                    valueArray = new byte[value.Length * 2 + 2];
                    valueArray[0] = 0xfe;
                    valueArray[1] = 0xff;
                    int databasePosition = Encoding.BigEndianUnicode.GetBytes(value, 0, value.Length, valueArray, 2);
                }
                else
                {
                    valueArray = WinAnsiEncoding.DeployMenuItem.SortConnection(value);
                }
            }

            return valueArray;
        }

        /// <summary>
        /// Picks the decoding from the byte order mark: EF BB BF means UTF-8, FE FF means UTF-16BE
        /// and FF FE means UTF-16LE; otherwise the fallback decoder is used. Null input or a length
        /// of 0 or less gives "".
        /// </summary>
        internal static string DecodeTextString(byte[] value, int index, int length)
        {
            if (value != null && length > 0)
            {
                if (index + length <= value.Length)
                {
                    if (index + 2 < value.Length && value[index] == 0xef && value[index + 1] == 0xbb && value[index + 2] == 0xbf)
                    {
                        // The UTF-8 mark is passed into the decode along with the text, not
                        // skipped.
                        return Encoding.UTF8.GetString(value, index, length);
                    }
                    else if (index + 1 < value.Length)
                    {
                        if (value[index] == 0xfe && value[index + 1] == 0xff)
                        {
                            return Encoding.BigEndianUnicode.GetString(value, index + 2, length - 2);
                        }
                        else if (value[index] == 0xff && value[index + 1] == 0xfe)
                        {
                            return Encoding.Unicode.GetString(value, index + 2, length - 2);
                        }
                    }

                    return WinAnsiEncoding.DeployMenuItem.DisconnectServer(value, index, length);
                }
                else
                {
                    return WinAnsiEncoding.DeployMenuItem.DisconnectServer(value, index, length);
                }
            }

            return "";
        }

        /// <summary>
        /// Writes bytes as an uppercase hex string; null gives "&lt;&gt;".
        /// </summary>
        internal static string ToHexString(byte[] value)
        {
            StringBuilder retval = new StringBuilder();

            retval.Append("<");

            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    retval.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}", value[i]);
                }
            }

            retval.Append(">");

            return retval.ToString();
        }

        internal static double ParseNumber(byte[] value)
        {
            return ParseNumber(value, 0, value.Length);
        }

        /// <summary>
        /// Scans from right to left, adding each digit times a growing power of ten. At a '.', the
        /// fraction gathered so far is divided down. For example, "12.5" gives 5, then 0.5, then
        /// 12.5.
        /// </summary>
        internal static double ParseNumber(byte[] value, int index, int length)
        {
            double retval = 0;
            double divisor = 1;
            bool hasSign = false;

            for (int i = index + length - 1; i >= index; i--)
            {
                switch (value[i])
                {
                    case (byte)'\n':
                    case (byte)'\r':
                    case (byte)' ':
                    case (byte)'!':
                    case (byte)'"':
                    case (byte)'#':
                    case (byte)'$':
                    case (byte)'%':
                    case (byte)'&':
                    case (byte)'\'':
                    case (byte)'(':
                    case (byte)')':
                    case (byte)'*':
                    case (byte)',':
                    case (byte)'/':
                    {
                        // Delimiters and other unknown bytes are skipped, so characters mixed in
                        // with digits do not stop the parse.
                        break;
                    }
                    case (byte)'.':
                    {
                        retval /= divisor;
                        divisor = 1;
                        break;
                    }
                    case (byte)'+':
                    {
                        hasSign = true;
                        break;
                    }
                    case (byte)'-':
                    {
                        // Only the rightmost sign counts, because the scan runs backwards and this
                        // flag stays set.
                        if (!hasSign)
                        {
                            retval = -retval;
                        }

                        hasSign = true;
                        break;
                    }
                    case (byte)'0':
                    case (byte)'1':
                    case (byte)'2':
                    case (byte)'3':
                    case (byte)'4':
                    case (byte)'5':
                    case (byte)'6':
                    case (byte)'7':
                    case (byte)'8':
                    case (byte)'9':
                    {
                        retval += (value[i] - (byte)'0') * divisor;
                        divisor *= 10;
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Produces an ISO 8601 timestamp with a ±HH:MM offset; DateTime.MinValue is replaced by
        /// the current time.
        /// </summary>
        internal static string FormatIsoDate(DateTime value)
        {
            if (value == DateTime.MinValue)
            {
                value = DateTime.Now;
            }

            string retval = value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            TimeSpan utcOffset = TimeZoneHelper.RebuildControl(value);
            string sign = (utcOffset.Ticks < 0) ? "-" : "+";
            int hours = (utcOffset.Hours < 0) ? -utcOffset.Hours : utcOffset.Hours;
            int minutes = (utcOffset.Minutes < 0) ? -utcOffset.Minutes : utcOffset.Minutes;

            retval = retval + sign + hours.ToString("00", CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", CultureInfo.InvariantCulture);

            return retval;
        }

        /// <summary>
        /// Produces a PDF date such as D:20240102030405+01'00'. The format string here uses the
        /// invariant culture, like the ISO version above.
        /// </summary>
        internal static string FormatPdfDate(DateTime value)
        {
            if (value == DateTime.MinValue)
            {
                value = DateTime.Now;
            }

            string retval = "D:" + value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

            TimeSpan utcOffset = TimeZoneHelper.RebuildControl(value);
            string sign = (utcOffset.Ticks < 0) ? "-" : "+";
            int hours = (utcOffset.Hours < 0) ? -utcOffset.Hours : utcOffset.Hours;
            int minutes = (utcOffset.Minutes < 0) ? -utcOffset.Minutes : utcOffset.Minutes;

            retval = retval + sign + hours.ToString("00", CultureInfo.InvariantCulture) + "'" + minutes.ToString("00", CultureInfo.InvariantCulture) + "'";

            return retval;
        }

        /// <summary>
        /// Parses a PDF date such as D:YYYYMMDDHHmmSS with an optional offset, and returns local
        /// time. The offset must be four digits once apostrophes are removed. Bad input gives
        /// DateTime.MinValue.
        /// </summary>
        internal static DateTime ParsePdfDate(string text)
        {
            DateTime retval = DateTime.MinValue;

            if ((text != "") && (text != null))
            {
                if (text.StartsWith("D:"))
                {
                    text = text.Substring(2);
                }

                // The first '+', '-' or 'Z' starts the time-zone part; for example,
                // "20240102030405-05'30'" gives "0530" with sign -1.
                int timeZonePos = text.IndexOfAny(new char[] { '+', '-', 'Z' });
                string timeZone = "";

                if (timeZonePos != -1)
                {
                    timeZone = text.Substring(timeZonePos);
                    text = text.Substring(0, timeZonePos);
                }

                int sign = 1;

                if (timeZone.Length > 0)
                {
                    if (timeZone.StartsWith("Z"))
                    {
                        timeZone = "0000";
                    }
                    else
                    {
                        if (timeZone.StartsWith("-"))
                        {
                            sign = -1;
                        }

                        timeZone = timeZone.Substring(1);
                        timeZone = timeZone.Replace("'", "");
                    }
                }
                else
                {
                    timeZone = "0000";
                }

                try
                {
                    retval = DateTime.ParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                    int timeZoneHours = sign * int.Parse(timeZone.Substring(0, 2));
                    int timeZoneMinutes = sign * int.Parse(timeZone.Substring(2, 2));

                    // Subtracting the offset turns the parsed time into UTC before it is converted
                    // to local time.
                    retval = retval.AddHours(-timeZoneHours);
                    retval = retval.AddMinutes(-timeZoneMinutes);
                    retval = retval.ToLocalTime();
                }
                catch
                {
                }
            }

            return retval;
        }
	}
}
