using System;
using DrabeRia.Calculator;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
namespace Client.Core.BusinessLayer.Calculation
{
    /// <summary>
    /// Carries a field's text value together with its parsed date for the formula engine.
    /// </summary>
    public class CalculationFieldValue
    {
        public string Value { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }

        public CalculationFieldValue()
        {
        }

        public CalculationFieldValue(string value)
        {
            Value = value;
        }

        public CalculationFieldValue(FieldValueViewModel fieldValue)
        {
            Value = fieldValue.Value;
            // An empty or unparsable date string leaves DateTimeValue null, and only Date and
            // DateTimeFormatted fields get a date at all.
            if (!string.IsNullOrEmpty(fieldValue.DateTimeValue))
            {
                if (fieldValue.Field.Type == FieldType.Date)
                {
                    //We store these values as DateTimeOffset but format as dates in the designer.
                    //By this we mean, if we have iso 8601 string: 2008-09-08T12:07:22-04:00, for the date field, we strip the "T12:07:22-04:00"
                    if (DateTimeOffset.TryParse(fieldValue.DateTimeValue.Split('T')[0], out DateTimeOffset dateTimeValue))
                    {
                        DateTimeValue = dateTimeValue;
                    }
                }
                else if (fieldValue.Field.Type == FieldType.DateTime && DateTimeOffset.TryParse(fieldValue.DateTimeValue, out var dateTimeFormatedValue))
                {
                    DateTimeValue = dateTimeFormatedValue;
                }
            }
        }

        public CalculationValue ToCalculationValue()
        {
            // DateValue may be null, in which case the engine only sees the text value.
            return new CalculationValue(Value) { DateValue = DateTimeValue };
        }
    }
} // CalculationFieldValue
