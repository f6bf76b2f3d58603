/*
 * Spreadsheet-style date functions that turn dates into fractional day serials counted from the
 * start of 1899-12-31 UTC, and turn serials back into dates. DATE and DATEVALUE both go through
 * DateValueInner, which resolves each value with GetDaysFromEpoch. That method tries an attached
 * DateValue first, then a raw DateTimeOffset, then an explicit format converted by
 * ConvertDateFormat, then the culture's patterns, then loose parsing. YEAR, MONTH and DAY go the
 * other way and rebuild dates from serials with DeDateValue. Results carry the parsed date in
 * DateValue beside the numeric Value, so later functions can read the date without parsing it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace DrabeRia.Calculator {
    public class DateFunctions {
        /// <summary>
        /// Day zero of the serial scale. It is a UTC DateTime, so subtracting it from a
        /// DateTimeOffset converts it with a zero offset and measures the difference in UTC.
        /// </summary>
        public static readonly DateTime ResetEpoch = new DateTime(1899, 12, 31, 0, 0, 0, DateTimeKind.Utc);
        public const long InvalidDate = -1;

        /// <summary>
        /// Alternatives are tried left to right at each position, so longer tokens must come before
        /// their prefixes: yyyy is taken whole rather than as yy twice, and mmmm is tried before
        /// mmm, mm and m. ConvertDateFormat walks these matches in order.
        /// </summary>
        private static readonly Regex DatePattern = new Regex("yyyy|yy|mmmmm|mmmm|mmm|\\[mm\\]|mm|\\[m\\]|m|dddd|ddd|dd|d|\\[h\\]|\\[hh\\]|hh|h|\\[ss\\]|ss|\\[s\\]|s|AM/PM|am/pm|A/P|a/p");

        /// <summary>
        /// Builds serials from year, month and day. Three scalar arguments are wrapped into one
        /// triple. When the first argument is already a RangeList, each argument is read as its own
        /// triple, so one call can yield several dates.
        /// </summary>
        public static async Task<ICalculationValue> Date(IFunctionArguments functionArguments, CalculatorContext context) {
            var req = await functionArguments.GetAllArguments();
            RangeList retval = new RangeList();
            if (!(req[0] is RangeList)) {
                req = new ICalculationValue[] { new RangeList { req[0], req[1], req[2] } };
            }
            foreach (var t in req) {
                RangeList rl = t as RangeList;
                // A part whose text isn't an integer leaves 0 in place.
                int.TryParse(rl[0].ToString(), out var year);
                int.TryParse(rl[1].ToString(), out var month);
                int.TryParse(rl[2].ToString(), out var day);

                // Two-digit years are read as 1900s, so 24 becomes 1924 and 0 becomes 1900; a
                // failed parse also gives 0.
                if (year < 100) {
                    year += 1900;
                }

                // A month or day out of range for the year makes this constructor throw
                // ArgumentOutOfRangeException.
                var dateTime = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero);
                // Setting DateValue makes GetDaysFromEpoch take its first branch, so the date is
                // used as built, with no string parsing.
                var v = await DateValueInner(new ICalculationValue[] { new CalculationValue { Value = dateTime, DateValue = dateTime } }, context);
                retval.Add(v);
            }
            return retval.Count != 1 ? (ICalculationValue)retval : retval[0];
        }

        /// <summary>
        /// Converts text or date arguments to serials. An optional second argument is a
        /// spreadsheet-style format that is rewritten before use.
        /// </summary>
        public static async Task<ICalculationValue> DateValue(IFunctionArguments functionArguments, CalculatorContext context) {
            var req = await functionArguments.GetAllArguments();
            return await DateValueInner(req, context);
        }

        public static async Task<ICalculationValue> DateValueInner(ICalculationValue[] ops, CalculatorContext context) {
            if (ops == null || ops.Length == 0 || ops[0]?.Value == null) {
                return null;
            }

            var rangeList = new RangeList();
            // A context's DateFormatter, when set, supplies the patterns tried for text without a
            // format; otherwise the current culture's patterns are used.
            var dtfi = context == null ? System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat : context.DateFormatter ?? System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            var value = ops[0];
            // ConvertDateFormat turns a pattern such as mm/dd/yyyy into .NET's MM/dd/yyyy.
            var format = ops.Length > 1 ? DateFunctions.ConvertDateFormat(ops[1].ToString()) : null;

            if (value == null || value.Value == null) {
              rangeList.Add(new CalculationValue(0d));
            } else if (value is RangeList altRangeList) {
              // Each element of a range is converted on its own, and elements that can't be parsed
              // are dropped, so the range can come back shorter than it went in.
              rangeList.AddRange(altRangeList.ToArray().Select(x => GetDaysFromEpoch(x, dtfi, format)).Where(x => x != null));
            } else if ((value?.Value is string) && string.IsNullOrWhiteSpace(value?.Value as string)) {
              rangeList.Add(new CalculationValue(0d));
            } else {
              var calcValue = GetDaysFromEpoch(value, dtfi, format);
              if (calcValue != null) {
                rangeList.Add(calcValue);
              }
            }

            // With a format argument, ops has two entries, so the result stays a RangeList even
            // for one value. A single range argument that yields exactly one serial is returned
            // bare.
            return ops.Count() != 1 || rangeList.Count != 1 ? (ICalculationValue)rangeList : rangeList[0];
        }

        /// <summary>
        /// Returns the day serial, with the fraction holding the time of day, or null when nothing
        /// parses. The branches run in order, and the first success fixes parsedDate.
        /// </summary>
        private static CalculationValue GetDaysFromEpoch(ICalculationValue t, System.Globalization.DateTimeFormatInfo dtfi, string format = null) {
            if (t == null || t.Value == null) {
                return null;
            }

            DateTimeOffset parsedDate;

            // check if value is already a date
            if (t is CalculationValue calcValue && calcValue.DateValue != null) {
                parsedDate = calcValue.DateValue.Value;

              // check if value contains a date and we have a data format 
            } else if (t?.Value is DateTimeOffset) {
                parsedDate = (DateTimeOffset)t.Value;
            } else if (!string.IsNullOrWhiteSpace(format) && TryParseExact(t.ToString(), format, null, System.Globalization.DateTimeStyles.None, out parsedDate)) {
                // A format with no y, M or d token parsed only a time, so parsing filled in the
                // current date. That date is moved to 1899-12-31 so the serial lies between 0 and
                // 1: 6:00 gives 0.25.
                if (!(format.Contains("y") || format.Contains("M") || format.Contains("d"))) {

                    // change the year to 1899
                    parsedDate = parsedDate.AddYears(1899 - parsedDate.Year);

                    // change the month to December
                    parsedDate = parsedDate.AddMonths(12 - parsedDate.Month);

                    // change the day to the 31st
                    parsedDate = parsedDate.AddDays(31 - parsedDate.Day);
                }
                // if there's a date and no data format  
            } else if (TryParseExact(t.ToString(), dtfi.FullDateTimePattern, dtfi, System.Globalization.DateTimeStyles.None, out parsedDate)) {
            } else if (TryParseExact(t.ToString(), dtfi.ShortDatePattern, dtfi, System.Globalization.DateTimeStyles.None, out parsedDate)) {
            } else if (TryParseExact(t.ToString(), dtfi.ShortTimePattern, dtfi, System.Globalization.DateTimeStyles.None, out parsedDate)) {
              // Same move as for a time-only format: the short-time pattern left the parse's
              // default date, which is shifted to the epoch day.
              parsedDate = parsedDate.AddYears(1899 - parsedDate.Year);
              parsedDate = parsedDate.AddMonths(12 - parsedDate.Month);
              parsedDate = parsedDate.AddDays(31 - parsedDate.Day);
            } else {
              // Prefixing the epoch date lets a bare time such as 14:30 land on day zero. If the
              // combined text doesn't parse, the original string is tried alone.
              if (DateTimeOffset.TryParse($"Dec 31 1899 {t?.ToString()}", out parsedDate)) {
              } else if (DateTimeOffset.TryParse(t.ToString(), out parsedDate)) { }
            }

            // MinValue marks failure, because a failed TryParse leaves parsedDate at default,
            // which equals MinValue.
            if (parsedDate != DateTimeOffset.MinValue) {
                // Elapsed time is taken in milliseconds as a decimal and scaled down step by step.
                // Adding the offset minutes turns the UTC difference into wall-clock time.
                // Example: midnight on 1900-01-01 at +02:00 is 22:00 UTC on the epoch day, which
                // is 1320 minutes; adding 120 gives 1440 minutes, or 1.0 day.
                var productDays = (decimal)parsedDate.Subtract(ResetEpoch).TotalMilliseconds;
                productDays = productDays / 1000.0m;
                productDays = productDays / 60.0m;
                productDays = productDays + (decimal)parsedDate.Offset.TotalMinutes;

                productDays = productDays / 60.0m;
                productDays = productDays / 24.0m;

                // Serials of 60 and above are pushed up by one, so no date maps to 60. For
                // example, 1900-02-28 is 59, and 1900-03-01 would be 60 but becomes 61.
                // DeDateValue reverses this shift.
                if (productDays >= 60) {
                    productDays = productDays + 1;
                }
                return new CalculationValue {
                    Value = Extensions.Normalize(productDays),
                    DateValue = parsedDate
                };
            } else {
                return null;
            }
        }

        /// <summary>
        /// Takes the year from each argument, which may be a dated value, a serial given as digits
        /// or as a double, a DateTimeOffset, or date text. An argument that resolves to nothing
        /// adds a null entry, so positions stay aligned with the inputs.
        /// </summary>
        public static async Task<ICalculationValue> Year(IFunctionArguments functionArguments, CalculatorContext context) {
            var args = await functionArguments.GetAllArguments();
            RangeList retValue = new RangeList();
            foreach (var arg in args) {
                DateTimeOffset date = DateTimeOffset.MinValue;
                // Matches plain non-negative decimals such as 45000.5. A negative serial fails
                // this test and is handled by the double branch further down.
                var regex = Regex.Match(arg.ToString(), @"^\d+(\.\d+)?$");

                // Checked before the numeric test, so a value from DATE or DATEVALUE, whose Value
                // is its serial, gives the year of its stored date, offset included.
                if (arg is CalculationValue calcValue && calcValue.DateValue != null) {  
                    date = calcValue.DateValue.Value;
                }  else if (regex.Success) {
                    date = DateFunctions.DeDateValue(Convert.ToDouble(arg.Value));
                } else if (arg?.Value is DateTimeOffset) {
                    date = (DateTimeOffset)arg.Value;
                } else if (arg?.Value is string) {
                    // Text that DateTimeOffset.Parse can't read throws FormatException here
                    // instead of yielding a null entry.
                    date = DateTimeOffset.Parse(arg.Value as string);
                } else if (arg?.Value is double) {
                    date = DateFunctions.DeDateValue((double)arg.Value);
                }

                if (date != DateTimeOffset.MinValue) {
                    retValue.Add(new CalculationValue(date.Year));
                } else {
                    retValue.Add(null);
                }
            }
            return retValue.Count != 1 ? (ICalculationValue)retValue : retValue[0];
        }

        /// <summary>
        /// Same resolution order as Year, but returns the month number, 1 to 12.
        /// </summary>
        public static async Task<ICalculationValue> Month(IFunctionArguments functionArguments, CalculatorContext context) {
            var args = await functionArguments.GetAllArguments();
            RangeList retValue = new RangeList();
            foreach (var arg in args) {
                DateTimeOffset date = DateTimeOffset.MinValue;
                var regex = Regex.Match(arg.ToString(), @"^\d+(\.\d+)?$");

                if (arg is CalculationValue calcValue && calcValue.DateValue != null) {  
                    date = calcValue.DateValue.Value;
                }  else if (regex.Success) {
                    date = DateFunctions.DeDateValue(Convert.ToDouble(arg.Value));
                } else if (arg?.Value is DateTimeOffset) {
                    date = (DateTimeOffset)arg.Value;
                } else if (arg?.Value is string) {
                    date = DateTimeOffset.Parse(arg.Value as string);
                } else if (arg?.Value is double) {
                    date = DateFunctions.DeDateValue((double)arg.Value);
                }

                if (date != DateTimeOffset.MinValue) {
                    retValue.Add(new CalculationValue(date.Month));
                } else {
                    retValue.Add(null);
                }
            }
            return retValue.Count != 1 ? (ICalculationValue)retValue : retValue[0];
        }

        /// <summary>
        /// Same resolution order as Year, but returns the day of the month.
        /// </summary>
        public static async Task<ICalculationValue> Day(IFunctionArguments functionArguments, CalculatorContext context) {
            var args = await functionArguments.GetAllArguments();
            RangeList retValue = new RangeList();
            foreach (var arg in args) {
                DateTimeOffset date = DateTimeOffset.MinValue;
                var regex = Regex.Match(arg.ToString(), @"^\d+(\.\d+)?$");

                if (arg is CalculationValue calcValue && calcValue.DateValue != null) {
                    date = calcValue.DateValue.Value;
                }
                else if (regex.Success) {
                    date = DateFunctions.DeDateValue(Convert.ToDouble(arg?.Value));
                } else if (arg?.Value is DateTimeOffset) {
                    date = (DateTimeOffset) arg.Value;
                } else if (arg?.Value is string) {
                    date = DateTimeOffset.Parse(arg.Value as string);
                } else if (arg?.Value is double) {
                    date = DateFunctions.DeDateValue((double) arg.Value);
                }

                if (date != DateTimeOffset.MinValue) {
                    retValue.Add(new CalculationValue(date.Day));
                } else {
                    retValue.Add(null);
                }
            }
            return retValue.Count != 1 ? (ICalculationValue)retValue : retValue[0];
        }

        public static Task<ICalculationValue> Now(IFunctionArguments functionArguments, CalculatorContext context) {
            // We return a string and a dateValue...a bit unusual
            return Task.FromResult((ICalculationValue) new CalculationValue {
                // Uses the context's clock, not the system clock, so the caller decides what now
                // means.
                Value = ToJSDateFormat(context.Now),
                DateValue = context.Now
            });
        }

        public static string ToJSDateFormat(DateTimeOffset date) {
            // Gives the weekday, two-digit day, month abbreviation, four-digit year and 24-hour
            // time, then GMT followed by the offset from K, such as +02:00. Names follow the
            // current culture.
            return date.ToString("ddd dd MMM yyyy HH':'mm':'ss 'GMT'K");
        }

        // filemaker has days epoch that starts from 1899 dec 31
        // excel from 1900 jan 0
        // google sheets with 1899 dec 30
        // I'm going to do dec 31, 1899
        public static DateTimeOffset DeDateValue(double dateNum) {
            // Reverses GetDaysFromEpoch by stepping serials of 60 and above down by one. So 61
            // becomes 60 days after the epoch, 1900-03-01, and 60 itself lands on 1900-02-28.
            if (dateNum >= 60) {
                dateNum = dateNum - 1;
            }

            // Days become whole milliseconds, with halves rounded away from zero; 0.25 gives
            // 21600000 ms, which is 06:00. The result carries a zero offset because ResetEpoch is
            // UTC.
            dateNum = (long)(dateNum * 24 * 60 * 60 * 1000 + (dateNum >= 0 ? 0.5 : -0.5));

            return ResetEpoch.Add(TimeSpan.FromMilliseconds(dateNum));
        }

        // avoid constant collisions between .NET's DateTime and DateTimeOffset, defaults to DateTimeOffset
        private static bool TryParseExact(string input, string format, IFormatProvider formatProvider, System.Globalization.DateTimeStyles styles, out DateTimeOffset result) {
            return DateTimeOffset.TryParseExact(input, format, formatProvider, styles, out result);
        }

        /// <summary>
        /// Rewrites spreadsheet month tokens and AM/PM markers into .NET custom format specifiers
        /// and leaves other text unchanged. A lone m or mm stays as minutes when the token just
        /// before it is an hour token or the token just after begins with s; otherwise it becomes
        /// month. For example, h:mm and mm:ss keep mm, while dd/mm/yyyy becomes dd/MM/yyyy.
        /// </summary>
        private static string ConvertDateFormat(string input) {
            string output = input;

            var hourFoundAlready = false;
            var matches = DatePattern.Matches(input);
            for (var i = 0; i < matches.Count; i++) {
                var match = matches[i];

                switch (match.Value) {
                    case "mmmm":
                        // Replace rewrites every occurrence in the whole string, whereas mm and m
                        // are swapped only at the match's position.
                        output = output.Replace("mmmm", "MMMM");
                        break;

                    case "mm":
                        if (hourFoundAlready || (i < matches.Count - 1 && matches[i + 1].Value.StartsWith("s", StringComparison.CurrentCultureIgnoreCase)))
                            break;

                        output = output.Substring(0, match.Index) + "MM" + output.Substring(match.Index + match.Length);
                        break;

                    case "mmm":
                        output = output.Replace("mmm", "MMM");
                        break;

                    case "A/P":
                    case "AM/PM":
                    case "a/p":
                    case "am/pm":
                        // All four spellings become tt, .NET's designator, which prints the
                        // culture's AM and PM strings.
                        output = output.Substring(0, match.Index) + "tt" + output.Substring(match.Index + match.Length);
                        break;

                    case "m":
                        if (hourFoundAlready || (i < matches.Count - 1 && matches[i + 1].Value.StartsWith("s", StringComparison.CurrentCultureIgnoreCase )))
                            break;
                        output = output.Substring(0, match.Index) + "M" + output.Substring(match.Index + match.Length);
                        break;
                };

                // The flag remembers only the token just before. Any other token clears it, so in
                // h dd mm the mm is no longer after an hour and becomes month.
                if (match.Value == "h" || match.Value == "hh" || match.Value == "[h]" || match.Value == "[hh]") {
                    hourFoundAlready = true;
                }
                else {
                    hourFoundAlready = false;
                }
            }


            return output;
        }

    }
}
