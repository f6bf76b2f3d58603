using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    /// <summary>
    /// Spreadsheet statistics. Like MathFunctions.Sum, ranges are flattened and only values that
    /// TextFunctions.Value reads as numbers take part.
    /// </summary>
    public class StatisticalFunctions
    {
        /// <summary>
        /// With no numeric values the average divides by zero and gives an error value, like the
        /// "/" operator.
        /// </summary>
        public static async Task<ICalculationValue> Average(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var values = GetValues(await functionArguments.GetAllArguments());
            if (values.Count == 0)
            {
                return new CalculationErrorValue();
            }
            return new CalculationValue((values.Sum() / values.Count).Normalize());
        }

        /// <summary>
        /// The middle value, or the mean of the two middle values for an even count; null with no
        /// numeric values.
        /// </summary>
        public static async Task<ICalculationValue> Median(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var values = GetValues(await functionArguments.GetAllArguments());
            if (values.Count == 0)
            {
                return null;
            }
            values.Sort();
            var middle = values.Count / 2;
            var median = values.Count % 2 == 1 ? values[middle] : (values[middle - 1] + values[middle]) / 2;
            return new CalculationValue(median.Normalize());
        }

        /// <summary>
        /// Counts the numeric values; text and blanks are not counted.
        /// </summary>
        public static async Task<ICalculationValue> Count(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var values = GetValues(await functionArguments.GetAllArguments());
            return new CalculationValue(values.Count);
        }

        /// <summary>
        /// 0 when there are no numeric values.
        /// </summary>
        public static async Task<ICalculationValue> Max(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var values = GetValues(await functionArguments.GetAllArguments());
            return new CalculationValue((values.Count == 0 ? 0 : values.Max()).Normalize());
        }

        public static async Task<ICalculationValue> Min(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var values = GetValues(await functionArguments.GetAllArguments());
            return new CalculationValue((values.Count == 0 ? 0 : values.Min()).Normalize());
        }

        /// <summary>
        /// Counts the cells of the range that match the criterion, with the same criteria as SumIf
        /// ("&gt;5", "&lt;&gt;x", "a*", ...). Bad argument shapes give null.
        /// </summary>
        public static async Task<ICalculationValue> CountIf(IFunctionArguments functionArguments, CalculatorContext context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();

            if (arguments == null || arguments.Length < 2) return null;
            if (!(arguments[0] is RangeList)) return null;
            if (arguments[1]?.Value == null) return null;

            var rangeValues = arguments[0] as RangeList;
            var criterion   = arguments[1].ToString();
            var count       = 0;
            for (var i = 0; i < rangeValues.Count; i++)
            {
                if (rangeValues[i] == null) continue;
                if (MathFunctions.SumIfCriterionMatch(rangeValues[i].ToString()?.ToLower(), criterion?.ToLower()))
                {
                    count++;
                }
            }
            return new CalculationValue(count);
        }

        private static List<decimal> GetValues(ICalculationValue[] arguments)
        {
            var values = new List<decimal>();
            foreach (var val in arguments)
            {
                if (val is RangeList)
                {
                    values.AddRange((val as RangeList).Select(t => TextFunctions.Value(t)).Where(v => v != null).Select(x => x.Value));
                }
                else
                {
                    var v = TextFunctions.Value(val);
                    if (v != null)
                    {
                        values.Add(v.Value);
                    }
                }
            }
            return values;
        }
    }
}
