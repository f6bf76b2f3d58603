/*
 * Wraps one scalar value as an ICalculationValue, deriving its DataType from the runtime type of
 * Value and offering bool, decimal and string readings of it.
 */
using System;

namespace DrabeRia.Calculator
{
    public class CalculationValue : ICalculationValue
    {
        public object Value { get; set; }

        public DateTimeOffset? DateValue { get; set; }

        public CalculationValue()
        {

        }

        public CalculationValue(decimal decimalValue)
        {
            Value = decimalValue;
        }

        public CalculationValue(decimal? decimalValue)
        {
            Value = decimalValue;
        }

        public CalculationValue(double doubleValue)
        {
            Value = doubleValue;
        }

        public CalculationValue(int intValue)
        {
            Value = intValue;
        }

        public CalculationValue(long longValue)
        {
            Value = longValue;
        }

        public CalculationValue(bool boolValue)
        {
            Value = boolValue;
        }

        public CalculationValue(string stringValue)
        {
            Value = stringValue;
        }

        public override string ToString()
        {


            // Lowercases booleans so true prints as "true" rather than "True", matching
            // RangeList.ToString.
            if (Value != null && Value is bool)
            {
                return Value.ToString().ToLower();
            }
            else
            {
                return Value?.ToString();

            }
        }

        public CalculationDataType DataType => GetDataType();

        /// <summary>
        /// Null and any unlisted type, such as a deserialized JSON object, count as String;
        /// DateValue plays no part in the result.
        /// </summary>
        CalculationDataType GetDataType()
        {
            if (Value == null)
            {
                return CalculationDataType.String;
            }
            else if (Value is bool)
            {
                return CalculationDataType.Bool;
            }

            else if (Value is decimal)
            {
                return CalculationDataType.Decimal;
            }
            else if (Value is double)
            {
                return CalculationDataType.Double;
            }
            else if (Value is int)
            {
                return CalculationDataType.Int;
            }
            else if (Value is long)
            {
                return CalculationDataType.Long;
            }
            else
            {
                return CalculationDataType.String;
            }
        }

        public string GetStringValue()
        {
            return Value?.ToString();
        }

        /// <summary>
        /// A bool is returned as is; any other non-null value is judged by
        /// FunctionDialect.EvalTruthiness, and only a null Value gives null.
        /// </summary>
        public bool? GetBoolValue()
        {
            if (Value != null && Value is bool)
            {
                return (bool) Value;
            }
            else if (Value != null)
            {
                return FunctionDialect.EvalTruthiness(Value);
            }

            return null;
        }

        /// <summary>
        /// Non-decimal values are parsed from their text with the current culture, which
        /// SetCalculatorCulture can change. An int 7 gives 7, while a bool true reads as "True",
        /// fails to parse and gives null.
        /// </summary>
        public decimal? GetDecimalValue()
        {
            if (Value != null && Value is decimal)
            {
                return (decimal) Value;
            }
            else if (Value != null && decimal.TryParse(Value.ToString(), out decimal val))
            {
                return val;
            }
            else
            {
                return null;
            }
        }
    }
}
