/*
 * Converts the second argument to the type named by the first, compared without regard to case:
 * string, bool, number or json. Fewer than two arguments give null, and an unknown type name keeps
 * the value as text.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class ConvertFunctions
    {
        public static async Task<ICalculationValue> Convert(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();

            if (args.Length < 2)
            {
                return null;
            }

            var type = args[0].ToString();
            var value = args[1].ToString();

            if (type.ToLower() == "string")
            {
                return new CalculationValue(value);
            }
            else if (type.ToLower() == "bool")
            {
                // bool.TryParse accepts only true or false in any case, so text such as "1" or
                // "yes" becomes false rather than null.
                if (bool.TryParse(value, out bool retValBool))
                {
                    return new CalculationValue(retValBool);
                }
                else
                {
                    return new CalculationValue(false);
                }
            }
            else if (type.ToLower() == "number")
            {
                if (decimal.TryParse(value, out decimal retValDecimal))
                {
                    return new CalculationValue(retValDecimal);
                }
                else
                {
                    return null;
                }
            }
            else if (type.ToLower() == "json")
            {
                try
                {
                    // With default settings a JSON integer comes back as a long and a fraction as
                    // a double, so "5" gets DataType Long. Objects and arrays come back as JSON
                    // tokens, whose DataType is String.
                    var deserialisedValue = JsonConvert.DeserializeObject(
                        value, new JsonSerializerSettings());
                    return new CalculationValue { Value = deserialisedValue };
                }
                catch
                {
                    return null;
                }
            }

            return new CalculationValue(value);
        }
    }
}
