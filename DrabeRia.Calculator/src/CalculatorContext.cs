/*
 * Holds the state formulas read and write during a run: environment variables, computed values
 * keyed by id and tables keyed by name, plus the dialect, date formatter and culture.
 * CalculationEngine calls LoadCurrentField before each formula and SetData after it, so a value
 * stored by one formula is visible to the next. The culture is static and shared by every
 * instance, and each constructor call resets it to the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrabeRia.Calculator
{
    public class CalculatorContext
    {
        public const string EditedFieldKey = "EDITED_FIELD";
        public const string EditedFieldIdKey = "EDITED_FIELDID";
        public const string EditedFieldOldValueKey = "EDITED_OLDVALUE";
        public const string EditedFieldNewValueKey = "EDITED_NEWVALUE";

        public const string ShortTimeFormatKey = "SHORTTIMEFORMAT";
        public const string ShortDateFormatKey = "SHORTDATEFORMAT";
        public const string LongDateFormatKey = "LONGDATEFORMAT";
        public const string CurrentDateFormatKey = "CURRENTDATEFORMAT";

        public const string CurrentTableName = "CURRENT_TABLE_NAME";

        public const string CurrentFormId = "FORM_ID";
        public const string CurrentFieldIdKey = "CUSTOMFIELD_ID";
        public const string CurrentFieldNameKey = "CUSTOMFIELD_NAME";
        public const string CurrentFieldTypeKey = "FIELD_TYPE";

        public const string TargetParentTableName = "TARGET_PARENT_TABLE_NAME";

        private Dictionary<string, object> enviroVars = new Dictionary<string, object>();
        private Dictionary<string, CalculationValue> data = new Dictionary<string, CalculationValue>();
        private Dictionary<string, Table> tables = new Dictionary<string, Table>();

        public Dictionary<string, string> Indexes { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Names that IsEnvironmentRange accepts even before any value is set; keys added through
        /// AddEnvironmentVariable are accepted as well.
        /// </summary>
        public readonly List<string> EnvironmentVariables = new List<string>
        {
            "EDITED_FIELDID",
            "EDITED_FIELD",
            "EDITED_NEWVALUE",
            "EDITED_OLDVALUE",
            "CURRENT_TABLE_NAME",
            "FORM_ID",
            "CUSTOMFIELD_ID",
            "CUSTOMFIELD_NAME",
            "TARGET_PARENT_TABLE_NAME"
        };


        /// <summary>
        /// A null dialect falls back to a new FunctionDialect.
        /// </summary>
        public CalculatorContext(IDialect dialect = null)
        {
            Dialect = dialect ?? new FunctionDialect();
            CalcCulture = CultureInfo.CurrentCulture;
        }

        public static CultureInfo CalcCulture { get; private set; }

        public Field CurrentField { get; set; }

        public DateTimeFormatInfo DateFormatter { get; set; }

        public DateTimeOffset Now { get; set; }
        internal int StackIndex { get; set; }

        public bool IsEnvironmentRange(string rangeName)
        {
            return EnvironmentVariables.Contains(rangeName) || enviroVars.ContainsKey(rangeName);
        }

        public void AddEnvironmentVariable(string key, object value)
        {
            enviroVars[key] = value;
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value.
        /// </summary>
        public object GetEnvironmentVariable(string key)
        {
            if (!enviroVars.ContainsKey(key))
            {
                return null;
            }
            return enviroVars[key];
        }

        public RangeList GetDataForRanges(List<Dependency> ranges)
        {
            var rangeList = new RangeList();
            foreach (var d in ranges)
            {
                // Field dependencies read stored data, while EnvironmentVariable dependencies read
                // environment values as text. Anything missing adds null, so the output stays
                // index-aligned with ranges: three ranges always give three items.
                if (d.Type == DependencyType.Field && data.ContainsKey(d.Name))
                {
                    rangeList.Add(data[d.Name]);
                }
                else if (d.Type == DependencyType.EnvironmentVariable && IsEnvironmentRange(d.Name) && GetEnvironmentVariable(d.Name) != null)
                {
                    rangeList.Add(new CalculationValue(GetEnvironmentVariable(d.Name).ToString()));
                }
                else
                {
                    rangeList.Add(null);
                }
            }
            return rangeList;
        }

        public CalculationValue GetDataForRange(string rangeName)
        {
            CalculationValue value = null;
            if (data.ContainsKey(rangeName))
            {
                value = data[rangeName];
            }
            return value;
        }

        /// <summary>
        /// Stores the text as a CalculationValue, whose DataType is therefore String.
        /// </summary>
        public void SetPlainData(string key, string value)
        {
            data[key] = new CalculationValue { Value = value };
        }

        public void SetData(string key, CalculationValue value)
        {
            data[key] = value;
        }

        /// <summary>
        /// Returns the stored value's text, or null when the key is missing or holds null.
        /// </summary>
        public string GetData(string key)
        {
            if (!data.ContainsKey(key))
            {
                return null;
            }
            return data[key]?.ToString();
        }

        /// <summary>
        /// Keyed by table Name, so adding a table with an existing name replaces the earlier one.
        /// </summary>
        public void AddTable(Table table)
        {
            tables[table.Name] = table;
        }

        public Table GetTable(string tableName)
        {
            if (tables.TryGetValue(tableName, out var table))
            {
                return table;
            }
            else
            {
                return null;
            }
        }

        public IDialect Dialect { get; set; }

        /// <summary>
        /// Overwrites the current field id and name variables on each call. It replaces the table
        /// name only when the field has a ParentTableName, so a field without one keeps the
        /// previous field's table name.
        /// </summary>
        public virtual void LoadCurrentField(Field field)
        {
            AddEnvironmentVariable(CurrentFieldIdKey, field.Id);
            AddEnvironmentVariable(CurrentFieldNameKey, field.Name);
            CurrentField = field;

            if (!string.IsNullOrWhiteSpace(field.ParentTableName))
            {
                LoadCurrentTableName(field.ParentTableName);
            }
        }

        public void LoadCurrentTableName(string currentTableName)
        {
            AddEnvironmentVariable(CurrentTableName, currentTableName);
        }

        /// <summary>
        /// A null formatter stores null for all three pattern keys. The long date key gets the full
        /// date-time pattern, and CurrentDateFormatKey is not set here.
        /// </summary>
        public void LoadDateFormatterIntoContext(DateTimeFormatInfo dateTimeFormatInfo)
        {
            AddEnvironmentVariable(ShortDateFormatKey, dateTimeFormatInfo?.ShortDatePattern);
            AddEnvironmentVariable(ShortTimeFormatKey, dateTimeFormatInfo?.ShortTimePattern);
            AddEnvironmentVariable(LongDateFormatKey, dateTimeFormatInfo?.FullDateTimePattern);
            DateFormatter = dateTimeFormatInfo;
        }

        /// <summary>
        /// Starts from a clone of the current culture and takes only the NumberFormat from the
        /// locale. With de-DE, numbers use a comma decimal separator while date rules stay those of
        /// the current culture. A blank or unknown locale changes nothing. The new culture also
        /// becomes CultureInfo.CurrentCulture, which the parsing elsewhere in this code relies on.
        /// </summary>
        public void SetCalculatorCulture(string locale)
        {
            var culture = CultureInfo.CurrentCulture.Clone() as CultureInfo;

            if (!string.IsNullOrWhiteSpace(locale))
            {
                try
                {
                    var localeCulture = CultureInfo.CreateSpecificCulture(locale);
                    culture.NumberFormat = localeCulture.NumberFormat;

                    CalcCulture = culture;

                    CultureInfo.CurrentCulture = culture;
                }
                catch (CultureNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// Replaces both the static culture and CultureInfo.CurrentCulture with the given culture
        /// as is.
        /// </summary>
        public void SetCalculatorCulture(CultureInfo culture)
        {
            CalcCulture = culture;
            CultureInfo.CurrentCulture = culture;
        }

        public CultureInfo GetCalculatorContext()
        {
            return CalcCulture;
        }
    }
}
