/*
 * Converts a field view model's date, time or date-time string to and from DateTimeOffset, and
 * builds the DateTimeFormatInfo used in both directions. Reading parses vm.Value with the field's
 * formatter. Writing drops seconds, formats the value with the standard specifier that matches the
 * field type, and passes a CalculationFieldValue to SendToCalc. Formatters start from a clone of
 * the current culture: a field with its own DateTimeFormat replaces only the pattern its type
 * uses, and otherwise the patterns come from the JargonManager localization strings. FixFormat
 * turns those custom tokens into .NET pattern syntax before any pattern is assigned.
 */
using System;
using System.Globalization;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels.Helpers
{
    public static class DateTimeValueExtension
    {
        /// <summary>
        /// Returns null both for a blank value and for one that does not parse, so callers cannot
        /// tell the two apart. With DateTimeStyles.None, a string without an offset is given the
        /// local offset.
        /// </summary>
        public static DateTimeOffset? GetDateValue(this FieldValueViewModel vm)
        {
            if (string.IsNullOrWhiteSpace(vm.Value))
            {
                return null;
            }

            if (DateTimeOffset.TryParse(vm.Value, vm.Field.GetDateFormatter(), System.Globalization.DateTimeStyles.None, out var result))
            {
                return result;
            }

            return null;
        }

        public static async System.Threading.Tasks.Task SetDateValue(this FieldValueViewModel vm, DateTimeOffset dto)
        {
            // Seconds and fractional seconds are zeroed and the offset is kept, e.g. 14:37:52.123
            // +02:00 becomes 14:37:00 +02:00.
            var newDto = new DateTimeOffset(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, 0, 0, dto.Offset);
            // GetDateString throws for any type other than Date, Time or DateTime, so for those
            // types this call fails before anything is sent.
            var cfv = new CalculationFieldValue { Value = GetDateString(vm, newDto) };

            // A Time field gets only the formatted string; DateTimeValue is left unset for it.
            if (vm.Field.Type == FieldType.Date)
            {
                // Set the time to midnight. We can get a little wonky when mixing shortdate and time
                cfv.DateTimeValue = newDto.Date;
            }
            else if (vm.Field.Type == FieldType.DateTime)
            {
                cfv.DateTimeValue = newDto;
            }

            await vm.SendToCalc(cfv);
        }

        public static async System.Threading.Tasks.Task ClearDateValue(this FieldValueViewModel vm)
        {
            // The cleared state is an empty string value, and no DateTimeValue is set here.
            var fv = new CalculationFieldValue(""); ;
            await vm.SendToCalc(fv);
        }

        /// <summary>
        /// Returns the stored string unchanged; the field formatter is not applied.
        /// </summary>
        internal static string GetDateDisplayText(this FieldValueViewModel vm)
        {
            return vm.Value;
        }

        public static string GetDateString(FieldValueViewModel vm, DateTimeOffset dto)
        {
            // Each specifier reads the pattern that GetDateFormatter(FieldDef) overrides for the
            // same type: "F" uses FullDateTimePattern, "d" uses ShortDatePattern and "t" uses
            // ShortTimePattern.
            switch (vm.Field.Type)
            {
                case FieldType.DateTime:
                    return dto.ToString("F", vm.Field.GetDateFormatter());
                case FieldType.Date:
                    return dto.ToString("d", vm.Field.GetDateFormatter());
                case FieldType.Time:
                    return dto.ToString("t", vm.Field.GetDateFormatter());
                default:
                    throw new Exception("Invalid field type for SetDateValue " + vm.Field.Type.ToString());
            }
        }
        public static System.Globalization.DateTimeFormatInfo GetDateFormatter(this DrabeRia.Common.Contracts.Shared.Types.FieldDef f)
        {
            // If the format is broken set it back to the default for the current locale
            if (!string.IsNullOrWhiteSpace(f.DateTimeFormat))
            {
                // Clone gives a writable copy, because the current culture's DateTimeFormat may be
                // read-only and is shared by everything else on the thread.
                var dtfi = (DateTimeFormatInfo)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Clone();

                // Only the pattern that matches the field type is replaced; for any other type the
                // clone keeps the culture's patterns.
                switch (f.Type)
                {
                    case FieldType.Date:
                        dtfi.ShortDatePattern = FixFormat(f.DateTimeFormat);
                        break;
                    case FieldType.Time:
                        dtfi.ShortTimePattern = FixFormat(f.DateTimeFormat);
                        break; ;
                    case FieldType.DateTime:
                        dtfi.FullDateTimePattern = FixFormat(f.DateTimeFormat);
                        break; ;
                }
                return dtfi;
            }

            // A null, empty or whitespace DateTimeFormat falls back to the JargonManager-based
            // formatter.
            return DateTimeValueExtension.GetDateFormatter();
        }

        public static DateTimeFormatInfo GetDateFormatter()
        {
            return DateTimeValueExtension.GetDateFormatter(CultureInfo.CurrentCulture.DateTimeFormat, JargonManager.DATE_LOCALIZATION_DATETIME, JargonManager.DATE_LOCALIZATION_SHORTDATE, JargonManager.DATE_LOCALIZATION_SHORTTIME);
        }

        /// <summary>
        /// FixFormat returns null only for null input, so a null argument keeps the base pattern. A
        /// missing full pattern is built from the short ones, e.g. "dd'/'MM'/'yyyy" and "H:mm" give
        /// "dd'/'MM'/'yyyy H:mm".
        /// </summary>
        public static DateTimeFormatInfo GetDateFormatter(DateTimeFormatInfo baseDateTimeFormatInfo, string dateTimeFormat, string dateFormat, string timeFormat)
        {
            var dtfi = (DateTimeFormatInfo)baseDateTimeFormatInfo.Clone();
            var fdtp = default(string);
            var sdp = default(string);
            var stp = default(string);

            try
            {
                fdtp = FixFormat(dateTimeFormat);
                sdp = FixFormat(dateFormat);
                stp = FixFormat(timeFormat);

                if (sdp != null)
                {
                    dtfi.ShortDatePattern = sdp;
                }
                if (stp != null)
                {
                    dtfi.ShortTimePattern = stp;
                }
                if (fdtp != null)
                {
                    dtfi.FullDateTimePattern = fdtp;
                }
                else
                {
                    // Uses the short patterns just set above, so the combined pattern follows any
                    // overrides.
                    dtfi.FullDateTimePattern = dtfi.ShortDatePattern + " " + dtfi.ShortTimePattern;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{ex.Message} fdtp:{fdtp} sdp:{sdp} stp:{stp}", ex);
                // A fresh clone discards any patterns assigned before the failure, so the result
                // is either fully customized or the plain base.
                dtfi = (DateTimeFormatInfo)baseDateTimeFormatInfo.Clone();
            }

            return dtfi;
        }

        public static bool Is24Hrs(this DateTimeFormatInfo dtfi)
        {
            // Uppercase "H" is the .NET 24-hour token, while an "h ... tt" pattern gives false. An
            // "H" in either pattern counts.
            return (dtfi.ShortTimePattern.Contains("H") || dtfi.FullDateTimePattern.Contains("H"));
        }

        public static string FixFormat(this string format)
        {
            // Maps custom tokens in this order: "S" is removed, "Y" becomes "yyyy", "i" becomes
            // "mm", "F" becomes "MMMM" and "A" becomes "tt". "/" is quoted so it prints literally
            // instead of as the culture's date separator. Example: "dd/MM/Y" becomes
            // "dd'/'MM'/'yyyy", and "H:i" becomes "H:mm".
            if (format != null)
            {
                // Day(dd) and Month(MM) and minute(mm) are already .net formats use them as is.
                return format.Replace("S", "").Replace("Y", "yyyy").Replace("i", "mm").Replace("F", "MMMM").Replace("A", "tt").Replace("/", "'/'");
            }

            return format;
        }
    }
}
