/*
 * Converts between .NET values and the byte and string forms used in PDF objects. Text is encoded
 * as UTF-16BE with a FE FF mark when PdfEncoding.PrintLine returns true, and through
 * AssemblyOptions.IncreaseAssembly otherwise. Decoding chooses UTF-16BE, UTF-16LE or that same
 * fallback by the first two bytes. Other helpers write bytes as a hex string, read a decimal
 * number from ASCII bytes, and format and parse dates using the local UTC offset from
 * Memory.FindDialog.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class TreeNodeSettings
    {
        public TreeNodeSettings()
        {
        }


        internal static byte[] FindDialog(string categoryInstance)
        {
            // A null string gives a null array.
            byte[] buffer = null;

            if (categoryInstance != null)
            {
                if (Mivoza.Pdf.Core.Encodings.PdfEncoding.PrintLine(categoryInstance))
                {
                    // The buffer holds two bytes per UTF-16 code unit plus the two-byte mark; e.g.
                    // "Ab" gives FE FF 00 41 00 62.
                    buffer = new byte[categoryInstance.Length * 2 + 2];

                    buffer[0] = 0xFE;
                    buffer[1] = 0xFF;

                    var count = System.Text.Encoding.BigEndianUnicode.GetBytes(categoryInstance, 0, categoryInstance.Length, buffer, 2);
                }
                else
                {
                    buffer = AssemblyOptions.IncreaseAssembly.NavigateStub(categoryInstance);
                }
            }

            return buffer;
        }


        /// <summary>
        /// Decodes count bytes from offset. A null array, or a count of zero or less, gives an
        /// empty string.
        /// </summary>
        internal static string ConnectPage(byte[] categoryInstance, int fontEnabled, int userDataCollection)
        {
            if ((categoryInstance != null) && (userDataCollection > 0))
            {
                if (categoryInstance.Length >= (fontEnabled + userDataCollection))
                {
                    // A mark needs two bytes, so this only checks that offset + 1 is inside the
                    // array. The decoded length is count - 2, which skips the mark.
                    if ((fontEnabled + 1) < categoryInstance.Length)
                    {
                        if ((categoryInstance[fontEnabled] == 0xFE) && (categoryInstance[fontEnabled + 1] == 0xFF))
                        {
                            return System.Text.Encoding.BigEndianUnicode.GetString(categoryInstance, fontEnabled + 2, userDataCollection - 2);
                        }

                        if ((categoryInstance[fontEnabled] == 0xFF) && (categoryInstance[fontEnabled + 1] == 0xFE))
                        {
                            return System.Text.Encoding.Unicode.GetString(categoryInstance, fontEnabled + 2, userDataCollection - 2);
                        }
                    }

                    return AssemblyOptions.IncreaseAssembly.DeployProject(categoryInstance, fontEnabled, userDataCollection);
                }
                else
                {
                    // A range past the array end goes to the fallback decoder as is, without a
                    // check for a mark.
                    return AssemblyOptions.IncreaseAssembly.DeployProject(categoryInstance, fontEnabled, userDataCollection);
                }
            }

            return "";
        }


        /// <summary>
        /// Writes each byte as two uppercase hex digits between angle brackets, e.g. 0A FF gives
        /// "&lt;0AFF&gt;". A null or empty array gives "&lt;&gt;".
        /// </summary>
        internal static string CloseAspect(byte[] categoryInstance)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("<");

            if (categoryInstance != null)
            {
                for (int i = 0; i < categoryInstance.Length; i++)
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}", categoryInstance[i]);
                }
            }

            sb.Append(">");

            return sb.ToString();
        }


        /// <summary>
        /// Reads a decimal number from count bytes at offset, scanning right to left. Each digit
        /// adds digit times divider, then multiplies divider by ten. A '.' divides what was read so
        /// far by divider, turning it into the fraction, and resets divider. A '-' negates, and
        /// every other byte is skipped. E.g. for "12.5": 5 gives 5, '.' gives 0.5, 2 gives 2.5 and
        /// 1 gives 12.5.
        /// </summary>
        internal static double ProcessView(byte[] categoryInstance, int fontEnabled, int userDataCollection)
        {
            double value = 0;
            double divider = 1;

            for (int i = fontEnabled + userDataCollection - 1; i >= fontEnabled; i--)
            {
                switch (categoryInstance[i])
                {
                    case 10:
                    case 13:
                    case 32:

                        {
                            continue;
                        }
                    case 46:

                        {
                            value = value / divider;
                            divider = 1;
                            continue;
                        }
                    case 45:

                        {
                            value = -value;
                            continue;
                        }
                    case 48:
                    case 49:
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                    case 55:
                    case 56:
                    case 57:

                        {
                            value = value + (categoryInstance[i] - 48) * divider;
                            divider = divider * 10;
                            continue;
                        }

                    default:
                        {
                            continue;
                        }
                }
            }

            return value;
        }


        /// <summary>
        /// Formats as yyyy-MM-ddTHH:mm:ss followed by the local offset as +hh:mm or -hh:mm.
        /// DateTime.MinValue is replaced by the current time.
        /// </summary>
        internal static string RebuildPath(System.DateTime categoryInstance)
        {
            if (categoryInstance == System.DateTime.MinValue)
            {
                categoryInstance = System.DateTime.Now;
            }

            string rebuildResource = categoryInstance.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            System.TimeSpan span = Memory.FindDialog(categoryInstance);

            // The sign comes from the whole span, and hours and minutes are made positive, so an
            // offset of -5:30 gives "-05:30".
            string sign = span.Ticks < 0 ? "-" : "+";

            int hours = span.Hours < 0 ? -span.Hours : span.Hours;
            int minutes = span.Minutes < 0 ? -span.Minutes : span.Minutes;

            rebuildResource += sign + hours.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture);

            return rebuildResource;
        }


        /// <summary>
        /// Same as RebuildPath but in the PDF date form D:yyyyMMddHHmmss followed by the offset as
        /// +hh'mm', e.g. +02'00' for two hours ahead of UTC.
        /// </summary>
        internal static string DisconnectBuilder(System.DateTime categoryInstance)
        {
            if (categoryInstance == System.DateTime.MinValue)
            {
                categoryInstance = System.DateTime.Now;
            }

            string rebuildResource = "D:" + categoryInstance.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            System.TimeSpan span = Memory.FindDialog(categoryInstance);

            string sign = span.Ticks < 0 ? "-" : "+";

            int hours = span.Hours < 0 ? -span.Hours : span.Hours;
            int minutes = span.Minutes < 0 ? -span.Minutes : span.Minutes;

            rebuildResource += sign + hours.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + "'" + minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + "'";

            return rebuildResource;
        }


        /// <summary>
        /// Parses a PDF date string to local time. An optional D: is dropped, and the text from the
        /// first '+', '-' or 'Z' onward is the offset. Z, or no offset at all, means UTC.
        /// </summary>
        internal static System.DateTime CopyBuilder(string categoryInstance)
        {
            System.DateTime dateTime = System.DateTime.MinValue;

            if (!string.IsNullOrEmpty(categoryInstance))
            {
                if (categoryInstance.StartsWith("D:"))
                {
                    categoryInstance = categoryInstance.Substring(2);
                }

                int offsetIndex = categoryInstance.IndexOfAny(new char[] { '+', '-', 'Z' });

                string sOffset = "";

                if (offsetIndex != -1)
                {
                    sOffset = categoryInstance.Substring(offsetIndex);
                    categoryInstance = categoryInstance.Substring(0, offsetIndex);
                }

                int offsetSign = 1;

                if (sOffset.Length > 0)
                {
                    if (sOffset.StartsWith("Z"))
                    {
                        sOffset = "0000";
                    }
                    else
                    {
                        if (sOffset.StartsWith("-"))
                        {
                            offsetSign = -1;
                        }

                        sOffset = sOffset.Substring(1);
                        // Removing apostrophes turns +05'30' into 0530, read as 5 hours and 30
                        // minutes with the sign applied to both.
                        sOffset = sOffset.Replace("'", "");
                    }
                }
                else
                {
                    sOffset = "0000";
                }

                try
                {
                    // The remaining text must be exactly the fourteen digits yyyyMMddHHmmss.
                    // Shorter forms throw and are caught, leaving MinValue. If the offset then
                    // fails to parse, the parsed time is returned without the shift.
                    dateTime = System.DateTime.ParseExact(categoryInstance, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    int hours = (offsetSign * int.Parse(sOffset.Substring(0, 2)));
                    int minutes = (offsetSign * int.Parse(sOffset.Substring(2, 2)));
                    // Subtracting the offset gives UTC, e.g. 12:00 at +02'00' becomes 10:00.
                    // ParseExact leaves the kind Unspecified, which ToLocalTime treats as UTC.
                    dateTime = dateTime.AddHours(-hours);
                    dateTime = dateTime.AddMinutes(-minutes);
                    dateTime = dateTime.ToLocalTime(); // convert from utc to local time.
                }
                catch { }
            }
            return dateTime;
        }
    }
}
