using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DrabeRia.Calculator
{
    public class JsonFunctions
    {
        /// <summary>
        /// Reads a value from JSON text (argument 0) by a dotted path (argument 1); returns null on
        /// too few arguments, unparsable JSON or any missing step.
        /// </summary>
        public static async Task<ICalculationValue> JsonValue(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            if (args == null || args.Length < 2) { return null; }
            dynamic contents;
            try { contents = JsonConvert.DeserializeObject<dynamic>(args[0].ToString()); }
            catch (Exception) { return null; }
            var splitPropertyPath = args[1].ToString().Split('.').ToList();
            // A leading "$" segment marks the root and is dropped, so "$.a.b" and "a.b" read the
            // same value.
            if (splitPropertyPath[0] == "$") { splitPropertyPath.RemoveAt(0); }
            foreach (var property in splitPropertyPath)
            {
                if (property.Contains("["))
                {
                    string remaining = property;
                    // Recurse through the individual parts, so that accessing hard fields such as array element #1 in a property index,
                    // such as this:   DogParts[ 0 ].DetachableParts[ 1 ].Components is possible.
                    while (remaining.Length > 0)
                    {
                        // Each bracketed segment is consumed piece by piece: a name before "["
                        // first, then each "[n]" index in turn, e.g. "Parts[0][1]" reads Parts,
                        // then item 0, then item 1.
                        int indexPropNamePos = remaining.IndexOf('[');
                        string propName = indexPropNamePos > 0 ? remaining.Substring(0, indexPropNamePos) : remaining;
                        if (propName.Contains("["))
                        {
                            int bracketIndex = propName.IndexOf(']');
                            int item = int.Parse(propName.Substring(1, bracketIndex - 1));
                            try { contents = contents[item]; } catch (ArgumentOutOfRangeException) { return null; }
                            // Stops once the closing bracket is the last character, since nothing
                            // is left to read in this segment.
                            if (bracketIndex >= remaining.Length - 1) { break; }
                            remaining = remaining.Substring(bracketIndex + 1);
                        }
                        else
                        {
                            contents = contents[propName];
                            // Leaves the "[" at the start of remaining so the next pass takes the
                            // index branch.
                            remaining = remaining.Substring(indexPropNamePos);
                        }
                        if (contents == null) { return null; }
                    }
                }
                else
                {
                    contents = contents[property];
                    if (contents == null) { return null; }
                }
            }
            string jsonReturnValue = JsonConvert.SerializeObject(contents);
            // Arrays of plain values come back as one comma-separated string, e.g. [1,2,3] gives
            // "1, 2, 3".
            if (jsonReturnValue.StartsWith("["))
            {
                var deserializedObject = JsonConvert.DeserializeObject<List<object>>(jsonReturnValue);
                if (deserializedObject.Select(x => JsonConvert.SerializeObject(x)).Any(x => x.StartsWith("[") || x.StartsWith("{")))
                {
                    // if there is another level of brackets, leave it up to the client to figure out whether it wants to handle it
                    return new CalculationValue(jsonReturnValue);
                }
                else
                {
                    return new CalculationValue(string.Join(", ", deserializedObject));
                }
            }
            else if (jsonReturnValue.StartsWith("{"))
            {
                // if there is a dictionary, leave it up to the client to figure out whether it wants to handle it
                return new CalculationValue(jsonReturnValue);
            }
            else if (contents == null) { return null; }
            else
            {
                // Scalars are returned as their text form rather than as JSON, so strings lose
                // their quotes.
                return new CalculationValue(contents.ToString());
            }
        }
    }
}
