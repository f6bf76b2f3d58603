/*
 * Implements spreadsheet-style text functions over calculator values: converting text to numbers,
 * formatting numbers and date serials with a display pattern, testing for numeric text and turning
 * a code into a character. Each public async entry awaits all of its arguments from
 * IFunctionArguments, then either hands the array to a synchronous worker (ValueInternal,
 * TextInner) or processes it inline. TEXT picks its path from the format. Patterns with digit
 * placeholders go through numberFormat, which builds the integer part on reversed strings so
 * placeholders align from the units digit outward. Other patterns are scanned token by token with
 * DatePattern. Value and IsNumber return one result per argument, as a RangeList when there is
 * more than one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace DrabeRia.Calculator
{
    public class TextFunctions
    {
        /// <summary>
        /// Matches every character other than digits, '.' and ','. Replace with it strips signs,
        /// currency symbols, percent marks and spaces, leaving only digits and separators.
        /// </summary>
        static readonly Regex NumericOnly = new Regex("[^0-9\\.,]");
        /// <summary>
        /// Matches everything but '0' and '#', so the length after Replace is the count of digit
        /// placeholders; for the fractional format "0#" that count is 2.
        /// </summary>
        static readonly Regex ZeroesOnly = new Regex("[^0#]");
        /// <summary>
        /// Alternatives are tried left to right at each position, so longer tokens are listed
        /// before their prefixes: "yyyy" wins over "yy" and "mmmmm" over "mmm". Matching is
        /// case-sensitive, so tokens such as "YYYY" or "DD" stay literal text.
        /// </summary>
        static readonly Regex DatePattern = new Regex("yyyy|yy|mmmmm|mmmm|mmm|\\[mm\\]|mm|\\[m\\]|m|dddd|ddd|dd|d|\\[h\\]|\\[hh\\]|hh|h|\\[ss\\]|ss|\\[s\\]|s|AM/PM|am/pm|A/P|a/p");
        /// <summary>
        /// Used to decide whether an hour token should be shown on a 12-hour clock.
        /// </summary>
        static readonly Regex Ampm = new Regex("AM/PM|am/pm|A/P|a/p");

        /// <summary>
        /// Indexed with Month - 1; the first letter, first three letters or full name serve the
        /// mmmmm, mmm and mmmm tokens.
        /// </summary>
        static readonly string[] Months = new string[] {
                "January",
                "February",
                "March",
                "April",
                "May",
                "June",
                "July",
                "August",
                "September",
                "October",
                "November",
                "December"
            };

        /// <summary>
        /// Ordered to match System.DayOfWeek, where Sunday is 0, so the enum value can index it
        /// directly.
        /// </summary>
        static readonly string[] DayOfWeek = new string[] {
                "Sunday",
                "Monday",
                "Tuesday",
                "Wednesday",
                "Thursday",
                "Friday",
                "Saturday"
            };

        /// <summary>
        /// Selects the unit DateFormatter divides elapsed ticks into; any value other than Minute
        /// or Second is treated as Hour.
        /// </summary>
        enum DecimalTimeUnit
        {
            Minute, Hour, Second
        }

        // returns a decimal hour, minute, second -- unit
        static double DateFormatter(DateTimeOffset d, DecimalTimeUnit unit)
        {
            // The number of ticks that represent the date and time of this instance.
            // A single tick represents one hundred nanoseconds or one ten-millionth of a second.
            double secs = d.Ticks;
            // Measures how far d lies past DateFunctions.ResetEpoch, converts ticks to seconds at
            // 10,000,000 ticks per second, then to the requested unit, keeping the fraction. For d
            // 36 hours past the epoch, Hour gives 36, Minute 2160 and Second 129600. TextInner
            // uses it for the bracketed elapsed-time tokens.
            double resetTime = DateFunctions.ResetEpoch.Ticks;
            double elapsedTime;
            
            elapsedTime = (secs - resetTime); 

            double unitCount;
            switch (unit)
            {
                case DecimalTimeUnit.Second:
                    unitCount = (elapsedTime / 10000000);
                    break;

                case DecimalTimeUnit.Minute:
                    unitCount = (elapsedTime / 10000000) / 60;
                    break;

                case DecimalTimeUnit.Hour:
                default:
                    unitCount = ((elapsedTime / 10000000) / 60) / 60;
                    break;

            }
            return unitCount;
        }

        /// <summary>
        /// Converts one calculation value to a decimal by passing it through ValueInternal as a
        /// one-element array, which yields that element itself rather than a list. Null,
        /// null-valued or empty input returns null instead of the 0 ValueInternal would produce.
        /// </summary>
        internal static decimal? Value(ICalculationValue op)
        {
            if (op == null || op.Value == null || op.ToString() == "")
            {
                return null;
            }

            return (decimal?)ValueInternal(new[] { op }, null)?.Value;
        }

        /// <summary>
        /// True when an AM/PM style marker appears anywhere in s; callers pass the rest of the
        /// format after an hour token.
        /// </summary>
        protected static bool isAMPM(string s)
        {
            return Ampm.IsMatch(s);
        }

        /// <summary>
        /// Formats numeric text with a pattern of '0', '#', the culture's separators and literal
        /// characters. The fractional part is built left to right, while the integer part is built
        /// on reversed strings so the units digit meets the rightmost placeholder. With '.' and ','
        /// separators, format "#,##0.00" and "1234.5" give "1,234.50", and format "0%" and "0.25"
        /// give "25%".
        /// </summary>
        protected static string numberFormat(string format, string origNumberTxt)
        {
            // Rejects text that CalcCulture cannot parse as a number before any formatting work,
            // throwing ArgumentException.
            try
            {
                double.Parse(origNumberTxt, CalculatorContext.CalcCulture);
            }
            catch (Exception)
            {
                throw new ArgumentException("origNumberTxt is not a valid number");
            }

            string typicalDecimalSeperator, typicalGroupSeperator;
            typicalDecimalSeperator = CalculatorContext.CalcCulture.NumberFormat.NumberDecimalSeparator;
            typicalGroupSeperator = CalculatorContext.CalcCulture.NumberFormat.NumberGroupSeparator;

            string numericNumTxt = NumericOnly.Replace(origNumberTxt, string.Empty);

            string txtAfterDec, formatAfterDec;
            string newNumTextAfterDec = "";
            string newNumTxt = "";


            // The sign is taken from the original text because NumericOnly strips '-' from
            // numericNumTxt; a '-' anywhere in the text marks the result negative.
            bool negetive = false;
            if (origNumberTxt.IndexOf('-') != -1)
            {
                negetive = true;
            }

            // A '%' in the format scales a value that has no '%' of its own by 100: two zeros are
            // appended and the separator moves two places right, so "0.25" becomes "0.2500" then
            // "025.00".
            if (format.IndexOf('%') != -1 && origNumberTxt.IndexOf('%') == -1)
            {
                numericNumTxt = numericNumTxt + "00";

                int indexOfP = numericNumTxt.IndexOf(typicalDecimalSeperator);

                if (indexOfP != -1)
                {
                    numericNumTxt = numericNumTxt.Remove(indexOfP, 1);
                    numericNumTxt = numericNumTxt.Insert(indexOfP + 2, typicalDecimalSeperator);
                }
            }

            // Fraction handling runs only when the format has a decimal separator; otherwise the
            // value is rounded to a whole number below.
            if (format.IndexOf(typicalDecimalSeperator) != -1)
            {
                txtAfterDec = numericNumTxt.IndexOf(typicalDecimalSeperator) != -1
                ? numericNumTxt.Substring(numericNumTxt.IndexOf(typicalDecimalSeperator) + 1)
                : "";

                formatAfterDec = format.Substring(format.IndexOf(typicalDecimalSeperator) + 1);
                // The number of '0' and '#' placeholders after the separator sets the rounding
                // precision, kept to 0..20 digits.
                int decimalToDisplay = ZeroesOnly.Replace(formatAfterDec, "").Length;
                if (decimalToDisplay >= 0 && decimalToDisplay <= 20)
                {
                    // Rounding is applied to the full number and replaces numericNumTxt, so a
                    // carry into the integer part (9.999 with two places becoming "10.00") is seen
                    // when the integer part is read later.
                    decimal tempK = decimal.Parse(numericNumTxt.Replace(typicalGroupSeperator, ""), CalculatorContext.CalcCulture);
                    numericNumTxt = tempK.ToString("F" + decimalToDisplay.ToString());

                    txtAfterDec = numericNumTxt.IndexOf(typicalDecimalSeperator) != -1
                    ? numericNumTxt.Substring(numericNumTxt.IndexOf(typicalDecimalSeperator) + 1)
                    : "";

                }

                // A '0' placeholder shows a digit or pads with 0, a '#' shows a digit only if one
                // exists, a group separator is dropped and any other character is copied as
                // literal text.
                for (int i = 0; i < formatAfterDec.Length; i++)
                {
                    if (formatAfterDec[i] == '0')
                    {
                        if (txtAfterDec.Length > i)
                        {
                            newNumTextAfterDec += txtAfterDec[i].ToString();
                        }
                        else
                        {
                            newNumTextAfterDec += "0";
                        }
                    }
                    else if (formatAfterDec[i] == '#')
                    {
                        if (txtAfterDec.Length > i)
                        {
                            newNumTextAfterDec += txtAfterDec[i].ToString();
                        }
                    }
                    else if (formatAfterDec[i].ToString() != typicalGroupSeperator)
                    {
                        newNumTextAfterDec += formatAfterDec[i].ToString();
                    }
                }

                newNumTextAfterDec = typicalDecimalSeperator + newNumTextAfterDec;

            }
            else
            {
                // Without fractional placeholders the value is rounded to an integer with "F0", so
                // "2.6" under format "0" becomes "3".
                numericNumTxt = numericNumTxt.Replace(typicalGroupSeperator, "");
                if (numericNumTxt.IndexOf(typicalDecimalSeperator) != -1)
                {
                    numericNumTxt = decimal.Parse(numericNumTxt, CalculatorContext.CalcCulture).ToString("F0");
                }
                
            }


            // From here txtAfterDec and formatAfterDec are reused to hold the integer parts, left
            // of the separator, of the number and the format.
            txtAfterDec = numericNumTxt.IndexOf(typicalDecimalSeperator) == -1 ? numericNumTxt : numericNumTxt.Substring(0, numericNumTxt.IndexOf(typicalDecimalSeperator));
            formatAfterDec = format.IndexOf(typicalDecimalSeperator) == -1 ? format : format.Substring(0, format.IndexOf(typicalDecimalSeperator));

            // Reversing both lets index 0 be the units digit and the rightmost placeholder, so
            // digits line up from the right whatever the lengths.
            txtAfterDec = Reverse(txtAfterDec);
            formatAfterDec = Reverse(formatAfterDec);

            // Grouping is on when a group separator sits between two placeholders, as in "#,##0";
            // a separator with a placeholder on only one side does not switch it on.
            bool group = new Regex(@"[#0]" + typicalGroupSeperator + "[#0]").IsMatch(formatAfterDec);

            // Index, in the reversed format, of the leftmost placeholder of the original format;
            // every digit beyond the placeholder count is emitted there.
            int numFollowFlag = Math.Max(formatAfterDec.LastIndexOf('#'), formatAfterDec.LastIndexOf('0'));

            // k counts digits consumed while i walks the format, so literals between placeholders
            // do not shift digits. With format "0" and "123", the single placeholder is also the
            // leftmost one, so "3" is written and then the remaining "21", which reverses to
            // "123".
            for (int i = 0, k = 0; i < formatAfterDec.Length; i++)
            {
                if (formatAfterDec[i] == '0' || formatAfterDec[i] == '#')
                {
                    if (txtAfterDec.Length > k)
                    {
                        newNumTxt += txtAfterDec[k].ToString();
                    }
                    if (numFollowFlag == i)
                    {
                        if (txtAfterDec.Length > k + 1)
                        {
                            newNumTxt += txtAfterDec.Substring(k + 1);
                        }
                        else if (formatAfterDec[i] == '0' && txtAfterDec.Length <= k)
                        {
                            newNumTxt += "0";
                        }
                    }
                    k++;
                }
                else if (formatAfterDec[i].ToString() != typicalGroupSeperator)
                {
                    newNumTxt += formatAfterDec[i].ToString();
                }
            }

            // The reversed output is regrouped by inserting a separator after every third
            // character when a digit follows, so "4321" becomes "432,1" and then "1,234" once
            // reversed. The digit check keeps a separator from landing before a leading literal
            // such as a currency sign.
            if (group)
            {
                char[] chart = newNumTxt.ToCharArray();
                newNumTxt = "";
                for (int i = 0; i < chart.Length; i++)
                {
                    newNumTxt += chart[i].ToString();
                    int outputMarker;
                    if ((i + 1) % 3 == 0 && i != 0 && i < chart.Length - 1 && int.TryParse(chart[i + 1].ToString(), out outputMarker))
                    {
                        newNumTxt += typicalGroupSeperator;
                    }
                }
            }

            newNumTxt = Reverse(newNumTxt);
            // Puts the sign in front of the literal prefix and digits, then appends the fractional
            // part built earlier.
            return ((negetive || origNumberTxt[0] == '-') ? "-" : "") + newNumTxt + newNumTextAfterDec;
        }

        /// <summary>
        /// Returns a reversed copy of the text; null passes through as null.
        /// </summary>
        private static string Reverse(string text)
        {
            if (text == null) return null;
            char[] charArray = text.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Awaits every argument and converts each with ValueInternal; the context is passed along.
        /// </summary>
        public static async Task<ICalculationValue> Value(IFunctionArguments functionArguments, CalculatorContext context)
        {
            return ValueInternal(await functionArguments.GetAllArguments(), context);
        }

        /// <summary>
        /// Converts each value to a decimal, trying in order: decimal parsing, double parsing
        /// within the decimal type's range, then the same two parses on the text stripped by
        /// NumericOnly, with the sign restored from a leading '-'. Text that fails all four becomes
        /// an error value whose Value is null, and null or empty items become 0. For "-$5" the
        /// first two parses fail, the stripped "5" parses, and the leading '-' gives -5.
        /// </summary>
        private static ICalculationValue ValueInternal(ICalculationValue[] ops, CalculatorContext context)
        {
            if (ops == null) return null;
            var retList = new RangeList();

            foreach (var item in ops)
            {
                if (item != null && item.Value != null && item.ToString() != "")
                {
                    decimal retVal;
                    if (decimal.TryParse(item.ToString(), out retVal))
                    {
                        retList.Add(new CalculationValue(retVal));
                    }
                    else
                    {
                        double d;
                        // The bounds match the limit of the decimal type, so decimal.Parse of the
                        // double's text cannot overflow; NumberStyles.Float lets that text carry
                        // an exponent such as "1E+20".
                        if (double.TryParse(item.ToString(), out d) && d <= 7.922816251426434E+28 && d >= -7.922816251426434E+28)
                        {
                            retList.Add(new CalculationValue(decimal.Parse(d.ToString(), System.Globalization.NumberStyles.Float)));
                        }
                        else if (NumericOnly.Replace(item.ToString(), "") != "" && decimal.TryParse(NumericOnly.Replace(item.ToString(), ""), out retVal))
                        {
                            retList.Add(new CalculationValue(item.ToString()[0] != '-' ? retVal : retVal * -1));
                        }
                        else if (NumericOnly.Replace(item.ToString(), "") != "" && double.TryParse(NumericOnly.Replace(item.ToString(), ""), out d) && d <= 7.922816251426434E+28 && d >= -7.922816251426434E+28)
                        {
                            retList.Add(new CalculationValue(item.ToString()[0] != '-' ? decimal.Parse(d.ToString()) : decimal.Parse(d.ToString()) * -1));
                        }
                        else
                        {
                            retList.Add(new CalculationErrorValue() { Value = null });
                        }
                    }
                }
                else
                {
                    retList.Add(new CalculationValue(0.0M));
                    
                }
            }

            // A single argument yields its value itself; several yield a RangeList in argument
            // order.
            return retList.Count == 1 ? retList[0] : (ICalculationValue)retList;
        }

        /// <summary>
        /// This function implements the text() function, converting a number to text according to a specified display format given by the second operand.
        /// </summary>
        /// <param name="functionArguments">Input arguments</param>
        /// <param name="context">Function context</param>
        /// <returns></returns>
        public static async Task<ICalculationValue> Text(IFunctionArguments functionArguments, CalculatorContext context)
        {
            return TextInner(await functionArguments.GetAllArguments(), context);
        }


        /// <summary>
        /// Needs exactly two arguments, value and format, and returns null otherwise. A value whose
        /// text does not parse as a double is returned unchanged. Otherwise formats containing '#',
        /// '0' or '?' go to numberFormat, and the rest are treated as date and time patterns.
        /// </summary>
        public static ICalculationValue TextInner(ICalculationValue[] ops, CalculatorContext context)
        {
            if (ops == null || ops.Length != 2 || ops[0]?.Value == null || ops[1]?.Value == null)
            {
                return null;
            }

            double dVal = 0.0;

            // Doubles are written in fixed-point with 20 decimals so that very small or large
            // values reach numberFormat as plain digits rather than exponent notation such as
            // "1E-05".
            string input = ops[0].Value is double
                ? ((double)ops[0].Value).ToString("F20")
                : ops[0].Value.ToString();

            string format = ops[1].Value.ToString();

            string ret = input;

            if (double.TryParse(input, out dVal))
            {
                if (format.IndexOf("#", StringComparison.Ordinal) != -1 || format.IndexOf("0", StringComparison.Ordinal) != -1 || format.IndexOf("?", StringComparison.Ordinal) != -1)
                {
                    ret = numberFormat(format, input);
                }
                else
                {
                    // The date is built from the absolute value, so the sign is kept here and
                    // written in front of the elapsed-time tokens.
                    bool negative = dVal < 0 || input[0] == '-';
                    DateTimeOffset dT = DateFunctions.DeDateValue(Math.Abs(dVal));
                    ret = "";
                    int currIndex = 0;
                    bool minuteFormt = false;

                    // Each token match is replaced by its value, and the literal text between
                    // matches is copied unchanged; currIndex marks the end of the last match.
                    var c = DatePattern.Matches(format);

                    for (var dpI = 0; dpI < c.Count; dpI++)
                    {
                        var i = c[dpI];
                        ret += format.Substring(currIndex, i.Index - currIndex);
                        double hourFormatted;
                        switch (i.Value)
                        {
                            case "yyyy":
                                ret += dT.Year.ToString();
                                break;
                            case "yy":
                                // Substring(2) keeps the last two digits of a four-digit year.
                                ret += dT.Year.ToString().Substring(2);
                                break;
                            case "mmmmm":
                                ret += Months[dT.Month - 1][0];
                                break;
                            case "mmmm":
                                ret += Months[dT.Month - 1];
                                break;
                            case "mmm":
                                ret += Months[dT.Month - 1].Substring(0, 3);
                                break;
                            // Bracketed tokens show total elapsed time from DateFormatter rather
                            // than a clock field, so they can exceed 59 or 23; [mm] floors to
                            // whole minutes and pads values below 10 with a leading zero.
                            case "[mm]":
                                {
                                    var minutesFormatted = DateFormatter(dT, DecimalTimeUnit.Minute);
                                    if (negative)
                                        ret += "-";

                                    if (Math.Abs(minutesFormatted) < 10)
                                    {
                                        ret += ("0" + (Math.Floor(minutesFormatted))).ToString();
                                        break;
                                    }
                                    ret += (Math.Floor(minutesFormatted)).ToString();
                                }
                                break;
                            // [m] and [s] append the unrounded elapsed value, fraction included.
                            case "[m]":
                                if (negative)
                                    ret += "-";
                                ret += DateFormatter(dT, DecimalTimeUnit.Minute).ToString();
                                break;
                            // "mm" and "m" mean minutes when the previous token was an hour token
                            // (minuteFormt) or the next token begins with 's', and months
                            // otherwise. So "h:mm" and "mm:ss" show minutes, while "mm/dd" shows
                            // the month. The next-token test ignores case, but bracketed seconds
                            // tokens begin with '[' and do not count.
                            case "mm":
                                {
                                    if (minuteFormt || ((dpI < c.Count - 1) && c[dpI + 1].Value.StartsWith("s", StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        ret += Math.Abs(dT.Minute) < 10 ? "0" + dT.Minute : dT.Minute.ToString();
                                    }
                                    else
                                    {
                                        ret += Math.Abs(dT.Month) < 10 ? "0" + dT.Month : dT.Month.ToString();
                                    }
                                    break;
                                }
                            case "m":
                                {
                                    if (minuteFormt || ((dpI < c.Count - 1) && c[dpI + 1].Value.StartsWith("s", StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        ret += dT.Minute.ToString();
                                    }
                                    else
                                    {
                                        ret += dT.Month.ToString();
                                    }
                                }
                                break;
                            case "dddd":
                                ret += DayOfWeek[(int)dT.DayOfWeek];
                                break;
                            case "ddd":
                                ret += DayOfWeek[(int)dT.DayOfWeek].Substring(0, 3);
                                break;
                            case "dd":
                                ret += dT.Day < 10 ? "0" + dT.Day : dT.Day.ToString();
                                break;
                            case "d":
                                ret += dT.Day.ToString();
                                break;
                            // Elapsed hours are truncated toward zero: Ceiling for negative
                            // values, Floor otherwise.
                            case "[h]":
                                if (negative)
                                    ret += "-";
                                hourFormatted = DateFormatter(dT, DecimalTimeUnit.Hour);

                                if (hourFormatted < 0)
                                    ret += (Math.Ceiling(hourFormatted)).ToString();
                                else
                                    ret += (Math.Floor(hourFormatted)).ToString();
                                break;
                            // Same truncation as [h], with a leading zero added below 10 hours.
                            case "[hh]":
                                {
                                    if (negative)
                                        ret += "-";

                                    double hourFormat = DateFormatter(dT, DecimalTimeUnit.Hour);

                                    if (Math.Abs(hourFormat) < 10)
                                    {
                                        if (hourFormat < 0)
                                            ret += ("0" + Math.Abs(Math.Ceiling(hourFormat)));
                                        else
                                            ret += ("0" + (Math.Floor(hourFormat)));
                                    }
                                    else
                                    {
                                        if (hourFormat < 0)
                                            ret += (Math.Ceiling(hourFormat)).ToString();
                                        else
                                            ret += (Math.Floor(hourFormat)).ToString();
                                    }
                                }
                                break;

                            // Hours switch to a 12-hour clock when an AM/PM marker appears
                            // anywhere later in the format: 0 becomes 12, 13..23 become 1..11, and
                            // 12 stays 12.
                            case "hh":
                                hourFormatted = dT.Hour;
                                if (format.Length > (i.Index + i.Length) && isAMPM(format.Substring(i.Index + i.Length)))
                                {
                                    if (hourFormatted > 12)
                                        hourFormatted -= 12;
                                    else if (hourFormatted == 0)
                                        hourFormatted = 12;
                                }

                                ret += (Math.Abs(hourFormatted) < 10 ? "0" + hourFormatted : hourFormatted.ToString());
                                break;
                            case "h":
                                hourFormatted = dT.Hour;
                                if (format.Length > (i.Index + i.Length) && isAMPM(format.Substring(i.Index + i.Length)))
                                {
                                    if (hourFormatted > 12)
                                        hourFormatted -= 12;
                                    else if (hourFormatted == 0)
                                        hourFormatted = 12;
                                }
                                ret += hourFormatted.ToString();
                                break;
                            // Elapsed seconds floored, zero-padded below 10.
                            case "[ss]":
                                if (negative)
                                    ret += "-";
                                var sForm = DateFormatter(dT, DecimalTimeUnit.Second);
                                ret += (Math.Abs(sForm) < 10) ? "0" + Math.Floor(sForm) : Math.Floor(sForm).ToString();
                                break;
                            case "[s]":
                                if (negative)
                                    ret += "-";
                                ret += DateFormatter(dT, DecimalTimeUnit.Second).ToString();
                                break;
                            case "ss":
                                ret += (Math.Abs(dT.Second) < 10) ? "0" + dT.Second : dT.Second.ToString();
                                break;
                            case "s":
                                ret += dT.Second.ToString();
                                break;
                            // Hours 0..11 count as morning; the marker's case and length follow
                            // the token.
                            case "AM/PM":
                                ret += (dT.Hour < 12) ? "AM" : "PM";
                                break;
                            case "am/pm":
                                ret += (dT.Hour < 12) ? "am" : "pm";
                                break;
                            case "A/P":
                                ret += (dT.Hour < 12) ? "A" : "P";
                                break;
                            case "a/p":
                                ret += (dT.Hour < 12) ? "a" : "p";
                                break;
                        }
                        // Remembers whether this token was an hour, so a following "mm" or "m" is
                        // read as minutes; any other token clears it.
                        if (i.Value == "h" || i.Value == "hh" || i.Value == "[h]" || i.Value == "[hh]")
                        {
                            minuteFormt = true;
                        }
                        else
                        {
                            minuteFormt = false;
                        }
                        currIndex = i.Index + i.Value.Length;
                    }

                    // Appends any literal text after the last token.
                    if (currIndex < format.Length)
                        ret += format.Substring(currIndex);
                }
            }

            // Returns a text value in every case, and unparseable input comes back as given.
            return new CalculationValue(ret);
        }

        /// <summary>
        /// Reports for each argument whether its text is a number, allowing an optional leading
        /// '-', then one '$' or '%' right after it or a single trailing '%'. "-$12.5" and "50%"
        /// give true, but only one of the three removals applies, so "$5%" keeps its '%' and gives
        /// false. No arguments give a single false.
        /// </summary>
        public static async Task<ICalculationValue> IsNumber(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var op = await functionArguments.GetAllArguments();

            if (op == null || op.Length == 0)
            {
                return new CalculationValue(false);
            }
            var retList = new RangeList();

            foreach (var item in op)
            {
                if (item == null || item.Value == null)
                {
                    retList.Add(new CalculationValue(false));
                }
                else
                {
                    string s = item.ToString();
                    // Rejects empty text and a lone "-" before indexing, since startIdx 1 on "-"
                    // would read past the end.
                    if (string.IsNullOrEmpty(s) || s == "-")
                    {
                        retList.Add(new CalculationValue(false));
                        continue;
                    }
                    var startIdx = (s[0] == '-') ? 1 : 0;
                    if (s[startIdx] == '$')
                    {
                        s = s.Remove(startIdx, 1);
                    }
                    else if (s[startIdx] == '%')
                    {
                        s = s.Remove(startIdx, 1);
                    }
                    else if (s[s.Length - 1] == '%')
                    {
                        s = s.Remove(s.Length - 1, 1);
                    }

                    double tempVal;
                    var value = double.TryParse(s, out tempVal);

                    retList.Add(new CalculationValue(value));
                }
            }

            return retList.Count == 1 ? retList[0] : (ICalculationValue)retList;
        }

        /// <summary>
        /// Turns the first argument, read as a whole number from 1 to 255, into that character, so
        /// 65 gives 'A'. Text such as "65.5" or values outside the range return null, and later
        /// arguments are ignored.
        /// </summary>
        public static async Task<ICalculationValue> Char(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var op = await functionArguments.GetAllArguments();

            if (op == null || op.Length == 0)
            {
                return null;
            }

            //attempt to convert the string to an int.
            int v;
            if (!int.TryParse(op[0].ToString(), out v) || v < 1 || v > 255)
            {
                return null;
            }

            return new CalculationValue { Value = (char)v };
        }
    }
}
