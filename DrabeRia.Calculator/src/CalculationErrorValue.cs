/*
 * Represents an error result. DataType is always Error and the typed getters give null or an empty
 * string, so an error never reads as a bool, number or text; only ToString exposes the message
 * held in Value.
 */
namespace DrabeRia.Calculator
{
    public class CalculationErrorValue : ICalculationValue
    {
        public CalculationErrorValue()
        {
            Value = "";
        }

        public CalculationErrorValue(string value)
        {
            Value = value;
        }

        public CalculationDataType DataType => CalculationDataType.Error;
        public object Value { get; set; }
        public bool? GetBoolValue()
        {
            return null;
        }


        public decimal? GetDecimalValue()
        {
            return null;
        }

        public string GetStringValue()
        {
            return "";

        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
