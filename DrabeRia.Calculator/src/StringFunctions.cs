/*
 * Spreadsheet-style text functions that each await their arguments from IFunctionArguments, coerce
 * them to strings or numbers and wrap the outcome in a CalculationValue. Several of them return
 * null instead of a value when the first argument is missing. Numeric options such as counts and
 * positions are read by running Int32.TryParse over the argument's text and falling back to a
 * default when that fails. Replace and the occurrence form of Substitute share ReplaceInner:
 * Substitute first finds where the chosen match starts, then hands that position and the match
 * length to ReplaceInner to splice in the new text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class StringFunctions
    {
        /// <summary>
        /// Argument 0 is the delimiter, argument 1 the ignore-empty flag, and every argument from
        /// index 2 on is joined, with range arguments flattened item by item. For example,
        /// TextJoin(",", true, "a", "", "b") collects "a", "" and "b", drops the empty item and
        /// returns "a,b".
        /// </summary>
        public static async Task<ICalculationValue> TextJoin(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var delimiter = await functionArguments.GetArgument(0);
            var ignoreEmpty = await functionArguments.GetArgument(1, false);
            List<string> stringItems = new List<string>();

            for (int i = 2; i < functionArguments.ArgumentCount; i++)
            {
                ICalculationValue arg = await functionArguments.GetArgument(i, true);
                if (arg is RangeList)
                {
                    foreach (ICalculationValue range in (RangeList)arg)
                    {
                        stringItems.Add(range.ToString());
                    }
                }
                else
                {
                    stringItems.Add(arg.ToString());
                }
            }

            if (FunctionDialect.EvalTruthiness(ignoreEmpty))
            {
                stringItems = stringItems.Where(x => !String.IsNullOrEmpty(x)).ToList();
            }

            // A null delimiter is replaced by an empty string, so the items are joined with
            // nothing between them.
            return new CalculationValue(String.Join((delimiter?.ToString() ?? "").ToString(), stringItems));
        }

        /// <summary>
        /// Appends each argument's Value in order and skips null arguments and null values, so
        /// Concatenate("a", null, "b") gives "ab".
        /// </summary>
        public static async Task<ICalculationValue> Concatenate(IFunctionArguments functionArguments, CalculatorContext context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            StringBuilder sb = new StringBuilder();
            foreach (ICalculationValue val in arguments)
            {
                if (val != null && val.Value != null)
                {
                    sb.Append(val.Value);
                }
            }

            return new CalculationValue(sb.ToString());
        }

        public static async Task<ICalculationValue> Dollar(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            // Two decimal places are used when the second argument is missing, null or an empty
            // string.
            var decimalPlacesStr = 2.0;
            if (args.Length > 1 && args[1] != null && args[1]?.Value as string != "")
            {
                decimalPlacesStr = (double)(TextFunctions.Value(args[1]) ?? 2);
            }
            var decimalPlaces = decimalPlacesStr;
            // A negative place count is raised to 0, so the amount is shown without decimals.
            decimalPlaces = decimalPlaces < 0 ? 0 : decimalPlaces;
            var numberDecimal = TextFunctions.Value(args[0]);
            var number = numberDecimal ?? 0;
            // The currency format string is built from the place count, so one place gives "C1";
            // the currency symbol and separators come from the current culture.
            return new CalculationValue((number.ToString("C" + decimalPlaces.ToString())));
        }

        public static async Task<ICalculationValue> Exact(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            // True only with exactly two arguments whose Values are equal under object.Equals, so
            // the comparison is case-sensitive and the text "1" does not equal the number 1.
            return new CalculationValue((args.Length == 2 && object.Equals(args[0]?.Value, args[1]?.Value)));
        }

        public static async Task<ICalculationValue> Find(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            var result = -1;
            // Returns -1, the same result as no match, when fewer than two arguments are given or
            // either value is null.
            if (ops.Length < 2 || ops[0] == null || ops[1] == null || ops[0].Value == null || ops[1].Value == null)
            {
                return new CalculationValue(result);
            }

            // The search is zero-based: a match at the start gives 0, and Find("b", "abcb", 2)
            // searches from index 2 and returns 3.
            var findString = ops[0].ToString();
            var whereString = ops[1].ToString();
            var offset = 0;
            if (ops.Length == 3 && ops[2] != null)
            {
                Int32.TryParse(ops[2].ToString(), out offset);
            }

            // The start offset is clamped to the range 0 to length - 1; for empty text this gives
            // -1 and then 0, so IndexOf still gets a valid start.
            offset = Math.Min(offset, whereString.Length - 1);
            offset = Math.Max(0, offset);

            result = whereString.IndexOf(findString, offset);

            return new CalculationValue(result);
        }

        public static async Task<ICalculationValue> Fixed(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();

            if (args == null || args.Length == 0 || args[0] == null)
            {
                return null;
            }

            var val = args[0];
            var decimalPlaces = args.Length > 1 ? args[1] : null;

            var value = TextFunctions.Value(val) ?? 0;
            var places = TextFunctions.Value(decimalPlaces) ?? 2;

            // Formats with the place count and parses the text back, so the result is a rounded
            // number and not text; for 3.14159 with no second argument the format "F2" gives
            // "3.14" and then 3.14.
            return new CalculationValue(Double.Parse(value.ToString("F" + places.ToString())));
        }

        public static async Task<ICalculationValue> Left(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            if (ops == null || ops.Length == 0 || ops[0]?.Value == null)
            {
                return null;
            }

            if (ops[0]?.Value as string == string.Empty)
            {
                return new CalculationValue(string.Empty);
            }

            // The count defaults to 1 when it is missing, null or not an integer, and a count
            // longer than the text returns the whole text, so Left("hello", 3) gives "hel" and
            // Left("hi", 9) gives "hi".
            var cStr = ops.Length > 1 && ops[1]?.Value != null ? ops[1].ToString() : "";
            int c;
            if (!Int32.TryParse(cStr, out c))
            {
                c = 1;
            }

            var a = ops[0].ToString();
            return new CalculationValue(a.Substring(0, Math.Min(c, a.Length)));
        }

        public static async Task<ICalculationValue> Len(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            // A null value counts as empty text, so its length is 0.
            return new CalculationValue((ops[0]?.Value != null ? ops[0].ToString() : "").Length);
        }

        public static async Task<ICalculationValue> Lower(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            return new CalculationValue((ops[0]?.Value != null ? ops[0].ToString() : "").ToLower());
        }

        public static async Task<ICalculationValue> Mid(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            if (ops == null || ops.Length == 0 || ops[0] == null)
            {
                return null;
            }

            if (ops[0]?.Value as string == string.Empty)
            {
                return new CalculationValue(string.Empty);
            }

            // The start position is used as a zero-based index, so Mid("hello", 1, 3) gives "ell".
            // A missing or unparsable start becomes 1 and a missing count becomes 0, which returns
            // empty text.
            var str = ops[0].ToString();
            var bStr = ops.Length > 1 && ops[1] != null ? ops[1].ToString() : "";
            int b;
            if (!Int32.TryParse(bStr, out b))
            {
                b = 1;
            }

            var cStr = ops.Length > 2 && ops[2] != null ? ops[2].ToString() : "";
            int c;
            if (!Int32.TryParse(cStr, out c))
            {
                c = 0;
            }

            // The start is clamped to the range 0 to the text length, and the count to whatever
            // text remains after the start, so Mid("abc", 2, 10) gives "c".
            b = Math.Max(0, Math.Min(b, str.Length));
            c = Math.Max(0, Math.Min(c, str.Length - b));
            return new CalculationValue(str.Substring(b, c));
        }

        public static async Task<ICalculationValue> Replace(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            return ReplaceInner(ops, context);
        }

        /// <summary>
        /// Keeps the text before a zero-based start b, inserts d, then keeps the text after
        /// skipping c characters. For example, ("abcdef", 2, 3, "X") gives "ab" + "X" + "f" =
        /// "abXf". A missing start or count becomes 0 and a null first value counts as empty text,
        /// so in that case only d is returned.
        /// </summary>
        private static ICalculationValue ReplaceInner(ICalculationValue[] ops, CalculatorContext context)
        {
            if (ops == null || ops.Length == 0)
            {
                return null;
            }

            var str = (ops[0]?.Value ?? "").ToString();

            var bStr = ops.Length > 1 && ops[1] != null ? ops[1].ToString() : "";
            int b;
            if (!Int32.TryParse(bStr, out b))
            {
                b = 0;
            }

            b = Math.Max(0, Math.Min(b, str.Length));

            var cStr = ops.Length > 2 && ops[2] != null ? ops[2].ToString() : "";
            int c;
            if (!Int32.TryParse(cStr, out c))
            {
                c = 0;
            }

            c = Math.Max(0, c);

            var d = ops.Length > 3 && ops[3] != null ? ops[3].ToString() : "";
            // b + c is capped at the text length, so a count that runs past the end just drops the
            // rest of the text.
            return new CalculationValue(($"{(str.Length > 0 ? str.Substring(0, Math.Max(0, b)) : "")}{d}{(str.Length > 0 ? str.Substring(Math.Max(0, Math.Min(str.Length, (b + c)))) : "")}"));
        }

        public static async Task<ICalculationValue> Substitute(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            if (ops == null || ops.Length == 0)
            {
                return null;
            }

            var str = (ops[0]?.Value ?? "").ToString();
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }

            var oldString = (ops[1]?.Value ?? "").ToString();
            var newString = (ops[2]?.Value ?? "").ToString();
            if (ops.Length > 3)
            {
                int occurrence; 
                // An unparsable occurrence stays 0.
                Int32.TryParse(ops[3].ToString(), out occurrence);

                // An occurrence below 1 or beyond the text length cannot match, so the text comes
                // back unchanged.
                if (occurrence < 1 || occurrence > str.Length)
                {
                    return new CalculationValue(str);
                }

                // Walks through matches without overlap: j moves past each match found, and
                // findPos ends at the start of the requested one. For example, Substitute("a-b-c",
                // "-", "+", 2) finds "-" at 1, then at 3, and replaces one character there to give
                // "a-b+c".
                int i = 0;
                int j = 0;
                int findPos = 0;
                while (i < occurrence)
                {
                    findPos = str.IndexOf(oldString, j);
                    if (findPos == -1)
                    {
                        break;
                    }
                    else
                    {
                        i++;
                        j = findPos + oldString.Length;
                    }
                }

                // Fewer matches than requested leaves the text unchanged.
                if (i < occurrence)
                {
                    return new CalculationValue(str);
                }
                else
                {
                    return ReplaceInner(new ICalculationValue[] { new CalculationValue(str), new CalculationValue(findPos), new CalculationValue(oldString.Length), new CalculationValue(newString) }, context);
                }
            }
            else
            {
                // Without an occurrence argument every match is replaced.
                return new CalculationValue(str.Replace(oldString, newString));
            }
        }

        public static async Task<ICalculationValue> Right(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            if (ops == null || ops.Length == 0 || ops[0] == null)
            {
                return null;
            }

            if (ops[0]?.Value as string == string.Empty)
            {
                return new CalculationValue(string.Empty);
            }

            // The count defaults to 1 when it is missing or not an integer, and a count longer
            // than the text returns the whole text, so Right("hello", 2) gives "lo".
            var bStr = ops.Length > 1 && ops[1] != null ? ops[1].ToString() : "";
            int b;
            if (!Int32.TryParse(bStr, out b))
            {
                b = 1;
            }

            var a = ops[0].ToString();
            return new CalculationValue(a.Substring(Math.Max(0, a.Length - b)));
        }

        public static async Task<ICalculationValue> Trim(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            if (ops == null || ops.Length == 0 || ops[0] == null)
            {
                return null;
            }
            
            // Removes whitespace from both ends only; inner spaces are kept.
            return new CalculationValue((ops[0] != null ? ops[0].ToString() : "").Trim());
        }

        public static async Task<ICalculationValue> Upper(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            return new CalculationValue((ops[0] != null ? ops[0].ToString() : "").ToUpper());
        }

        public static async Task<ICalculationValue> Proper(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            var str = ops[0] != null ? ops[0].ToString() : "";
            // The text is lowercased first. A word character is then capitalized when it follows
            // the start of the text or one of . ! ? _ or a digit (with optional whitespace
            // between), or when it sits at a word boundary. So "hello o'neil" becomes "Hello
            // O'Neil", and "2nd" becomes "2Nd" because the n follows a digit.
            string pattern = @"(?<=((^|[.!?_\d])\s*))\w|\b\w(?=[-\w]*)";
            return new CalculationValue(Regex.Replace(str.ToLower(), pattern, m => m.Value.ToUpper()));
        }
    }
}
