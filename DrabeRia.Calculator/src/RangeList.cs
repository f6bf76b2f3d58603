/*
 * A list of calculation values that is itself a value: Value returns the list and the typed
 * getters return null. ToString joins each item's Value with commas, lowercasing bools and leaving
 * null items empty, so items true, 3 and null give "true,3,".
 */
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Calculator
{
    public class RangeList : List<ICalculationValue>, ICalculationValue
    {
        public object Value => this;

        public CalculationDataType DataType => CalculationDataType.RangeList;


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
            return null;
        }

        public override string ToString()
        {
            return string.Join(",", this.Select(x =>
            {
                if(x?.Value is bool)
                    {
                    return x.Value.ToString().ToLower();
                }
                
                return x?.Value;
            }));
        }
    }
}
