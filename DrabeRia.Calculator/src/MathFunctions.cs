/*
 * Numeric functions written as static handlers that share one signature; all but Pi await
 * IFunctionArguments.GetAllArguments, turn arguments into numbers through TextFunctions.Value,
 * compute in double, decimal or long, and return an ICalculationValue. Depending on the function,
 * missing or non-numeric arguments fall back to a default, a CalculationErrorValue, or null. Sum,
 * Product and the two standard deviations flatten RangeList arguments item by item. SumIf pairs a
 * criteria range with an optional sum range by index and tests each cell with SumIfCriterionMatch,
 * which tries wildcard, two-character operator, one-character operator and numeric rules in that
 * order before plain text equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class MathFunctions
    {
        /// <summary>
        /// Truncates number to a multiple of signif (default 1) by subtracting the remainder n %
        /// signif, then undoes the decimal scaling.
        /// </summary>
        public static async Task<ICalculationValue> Floor(IFunctionArguments functionArguments,
                                                          CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            double              number    = arguments.Length == 0 ? 0d : (double) (TextFunctions.Value(arguments[0]) ?? 0m);
            double              signif    = arguments.Length > 1 ? (double) (TextFunctions.Value(arguments[1]) ?? 1m) : 1;
            // A fractional signif is scaled toward a whole number so % works on larger values:
            // decput is 10 raised to the index of the decimal point in signif's text, e.g. signif
            // 0.5 gives "0.5", index 1, decput 10.
            double              decput    = signif.ToString().IndexOf(".", StringComparison.Ordinal) != -1
                                                ? Math.Pow(10, signif.ToString().IndexOf(".", StringComparison.Ordinal))
                                                : 1;
            // Example: Floor(2.7, 0.5) gives n = 27 and signif = 5; 27 % 5 = 2, so the result is
            // (27 − 2) / 10 = 2.5.
            double n = number * decput;
            signif *= decput;
            // Double % by zero yields NaN, so a zero significance is treated as 1.
            if (signif == 0) signif = 1;
            return new CalculationValue((n - n % signif) / decput);
        }

        /// <summary>
        /// Rounds up using the same decimal-point scaling as Floor: it truncates with %, then adds
        /// one signif step whenever the truncation changed the value. Example: Ceiling(2.3)
        /// truncates to 2, which differs from 2.3, so the result is 3; Ceiling(4) stays 4.
        /// </summary>
        public static async Task<ICalculationValue> Ceiling(IFunctionArguments functionArguments,
                                                            CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            double              number    = arguments.Length == 0 ? 0d : (double) (TextFunctions.Value(arguments[0]) ?? 0m);
            double              signif    = arguments.Length > 1 ? (double) (TextFunctions.Value(arguments[1]) ?? 1m) : 1;
            double              decput    = signif.ToString().IndexOf(".", StringComparison.Ordinal) != -1
                                                ? Math.Pow(10, signif.ToString().IndexOf(".", StringComparison.Ordinal))
                                                : 1;
            number *= decput;
            signif *= decput;
            if (signif == 0) signif = 1;
            double n = number - number % signif;
            n = n == number ? n : n + signif;
            n /= decput;
            return new CalculationValue(n);
        }

        /// <summary>
        /// Logarithm of number in base ll, with the base defaulting to 10; with no arguments number
        /// is 0 and Math.Log returns negative infinity.
        /// </summary>
        public static async Task<ICalculationValue> Log(IFunctionArguments functionArguments,
                                                        CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            double              number    = arguments.Length == 0 ? 0d : (double) (TextFunctions.Value(arguments[0]) ?? 0m);
            double              ll        = arguments.Length > 1 ? (double) (TextFunctions.Value(arguments[1]) ?? 10m) : 10;
            return new CalculationValue(Math.Log(number, ll));
        }

        /// <summary>
        /// Both operands are cast to int, dropping any fraction; a decimal outside the int range
        /// makes the cast throw OverflowException.
        /// </summary>
        public static async Task<ICalculationValue> Mod(IFunctionArguments functionArguments,
                                                        CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            int                 number    = arguments.Length == 0 ? 0 : (int) (TextFunctions.Value(arguments[0]) ?? 0);
            int                 divisor   = arguments.Length > 1 ? (int) (TextFunctions.Value(arguments[1]) ?? 0) : 0;
            // A zero or missing divisor returns 0 rather than letting int % throw
            // DivideByZeroException.
            if (divisor == 0)
            {
                return new CalculationValue(0);
            }
            // Adding the divisor and taking % again gives a result with the divisor's sign: -7 mod
            // 3 is (-1 + 3) % 3 = 2, and 7 mod -3 is (1 − 3) % -3 = -2.
            return new CalculationValue(((number % divisor) + divisor) % divisor);
        }

        /// <summary>
        /// Factorial of the integer part of the argument; negative input yields 0, and 0 or 1
        /// yields 1.
        /// </summary>
        public static async Task<ICalculationValue> Fact(IFunctionArguments functionArguments,
                                                         CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            int                 number    = arguments.Length == 0 ? 0 : (int) (TextFunctions.Value(arguments[0]) ?? 0);
            long                ff        = 1;
            if (number < 0)
            {
                ff = 0;
                return new CalculationValue(ff);
            }
            if (number <= 1)
            {
                return new CalculationValue(ff);
            }
            // The product is built in long under checked so overflow throws instead of wrapping;
            // 20! still fits in long, 21! throws.
            try
            {
                for (long i = 2; i <= number; i++)
                {
                    ff = checked(ff * i);
                }
            }
            catch (OverflowException)
            {
                // On overflow the factorial is recomputed from the start in double, which keeps
                // only about 15 to 17 significant digits and reaches infinity beyond 170!.
                double fd = 1;
                for (int i = 2; i <= number; i++) fd *= i;
                return new CalculationValue(fd);
            }
            return new CalculationValue(ff);
        }

        /// <summary>
        /// Ignores its arguments and returns an already completed task, so unlike the other
        /// handlers it is not async.
        /// </summary>
        public static Task<ICalculationValue> Pi(IFunctionArguments functionArguments, CalculatorContext context)
        {
            return Task.FromResult((ICalculationValue) new CalculationValue(3.14159265358979));
        }

        /// <summary>
        /// Rounds to signif decimal places (default 0); halves go away from zero because the work
        /// is done on the absolute value and the sign is put back at the end.
        /// </summary>
        public static async Task<ICalculationValue> Round(IFunctionArguments functionArguments,
                                                          CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            double              number    = arguments.Length == 0 ? 0d : (double) (TextFunctions.Value(arguments[0]) ?? 0m);
            double              signif    = arguments.Length > 1 ? (double) (TextFunctions.Value(arguments[1]) ?? 0m) : 0;
            bool                positive  = number >= 0;
            bool                round     = false;
            number = Math.Abs(number);
            // The first digit of the scaled fraction decides: 5 or more rounds up. Example:
            // Round(1.25, 1) scales to 12.5, fraction 0.5, times 10 is 5, so round becomes true.
            if ((number * Math.Pow(10, signif)) % 1 * 10 >= 5)
            {
                round = true;
            }
            // Drops the fraction and adds 1 when rounding up: 12.5 + 1 − 0.5 = 13, divided by 10
            // gives 1.3, and -1.25 gives -1.3. A negative signif rounds left of the point, so 1234
            // with -2 becomes 12.34, then 12, then 1200.
            number = number * Math.Pow(10, signif) + (round ? 1 : 0) - (number * Math.Pow(10, signif)) % 1;
            number /= Math.Pow(10, signif);
            return new CalculationValue(positive ? number : number * -1);
        }

        /// <summary>
        /// Adds the sum-range cells whose criteria-range cell at the same index matches the
        /// criterion; without a third argument the criteria range itself is summed.
        /// </summary>
        public static async Task<ICalculationValue> SumIf(IFunctionArguments functionArguments,
                                                          CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();

            // Returns null, not an error value, when there are fewer than two arguments, the first
            // or the optional third is not a RangeList, or the criterion has no Value.
            if (arguments == null || arguments.Length < 2) return null;
            if (!(arguments[0] is RangeList)) return null;
            if (arguments[1]?.Value == null) return null;
            if (arguments.Length > 2 && !(arguments[2] is RangeList)) return null;

            decimal       sum       = 0;
            var           rangeValues = arguments[0] as RangeList;
            // The criterion is compared as text, and both it and each cell are lowercased before
            // testing, so "A" and "a" match.
            var           criterion   = arguments[1].ToString();
            RangeList     sumRange;
            if (arguments.Length > 2)
            {
                var sumArgument = arguments[2] as RangeList;
                sumRange = sumArgument;
            }
            else
            {
                sumRange = rangeValues;
            }
            for (var i = 0; i < rangeValues.Count; i++)
            {
                // Null cells are skipped and never reach the criterion test.
                if (rangeValues[i] == null) continue;
                if (SumIfCriterionMatch(rangeValues[i].ToString()?.ToLower(), criterion?.ToLower()))
                {
                    // Cells pair by index, so a match past the end of a shorter sum range adds
                    // nothing, and sum cells that do not convert to numbers are ignored. Example:
                    // criteria {a, b, a}, criterion "a" and sums {1, 2, 3} give 4.
                    if (i < sumRange.Count)
                    {
                        var v = TextFunctions.Value(sumRange[i]);
                        if (v != null) sum += v.Value;
                    }
                }
            }
            return new CalculationValue(sum.Normalize());
        }

        /// <summary>
        /// Order matters: wildcard criteria go first, so "=a*" is matched as a pattern rather than
        /// as literal text. Two-character operators come before one-character ones, so "&gt;=5" is
        /// not read as "&gt;" followed by the non-number "=5". If no rule claims the criterion, the
        /// two texts must be equal by ordinal comparison.
        /// </summary>
        internal static bool SumIfCriterionMatch(string value, string criterion)
        {
            // A null value is treated as empty text.
            var       strValue = value ?? string.Empty;
            bool match;
            if (TrySumIfWildardCriterionMatch(strValue, criterion, out match))
            {
                return match;
            }

            bool gtEqLtEqLtGtMatch;
            if (TrySumIfGtEqOrLtEqOrGtLtMatch(strValue, criterion, out gtEqLtEqLtGtMatch))
            {
                return gtEqLtEqLtGtMatch;
            }

            bool gtLtEqMatch;
            if (TrySumIfGtOrLtOrEqMatch(strValue, criterion, out gtLtEqMatch))
            {
                return gtLtEqMatch;
            }

            bool numericMatch;
            if (TrySumIfNumericMatch(strValue, criterion, out numericMatch))
            {
                return numericMatch;
            }

            return strValue == criterion;
        }

        /// <summary>
        /// Handles "&gt;=", "&lt;=" and "&lt;&gt;" prefixes. When the value and the text after the
        /// prefix both parse as decimal, the comparison is numeric, so "10" &gt;= "9" holds;
        /// otherwise "&gt;=" and "&lt;=" require the texts to be equal, and "&lt;&gt;" requires
        /// them to differ.
        /// </summary>
        private static bool TrySumIfGtEqOrLtEqOrGtLtMatch(string value, string criterion, out bool result)
        {
            result = false;
            var  isNumeric = decimal.TryParse(value, out var numValue);
            decimal numCriterion = default(decimal);
            // A criterion made of only the two operator characters has no number, so "<>" alone
            // matches any non-empty value text. decimal.TryParse here follows the current
            // culture's number format.
            var  isQualifiedNumeric = criterion != null && criterion.Length > 2 && decimal.TryParse(criterion.Substring(2), out numCriterion);
            if (criterion.StartsWith(">="))
            {
                result = isNumeric && isQualifiedNumeric ? numValue >= numCriterion : value == criterion.Substring(2);
                return true;
            }
            if (criterion.StartsWith("<="))
            {
                result = isNumeric && isQualifiedNumeric ? numValue <= numCriterion : value == criterion.Substring(2);
                return true;
            }
            if (criterion.StartsWith("<>"))
            {
                result = isNumeric && isQualifiedNumeric ? numValue != numCriterion : value != criterion.Substring(2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles "=", "&lt;" and "&gt;" prefixes. "=" compares numerically when both sides parse
        /// and otherwise as text, so a bare "=" matches only an empty value; "&lt;" and "&gt;"
        /// never match when either side is not a number. Example: value "3" with criterion "&lt;5"
        /// matches.
        /// </summary>
        private static bool TrySumIfGtOrLtOrEqMatch(string value, string criterion, out bool result)
        {
            result = false;
            var  isNumeric = decimal.TryParse(value, out var numValue);
            decimal numCriterion = default(decimal);
            var isQualifiedNumeric = criterion != null && criterion.Length >  1 && decimal.TryParse(criterion.Substring(1), out numCriterion);
            if (criterion.StartsWith("="))
            {
                result = isNumeric && isQualifiedNumeric ? numValue == numCriterion : value == criterion.Substring(1);
                return true;
            }
            if (criterion.StartsWith("<"))
            {
                result = isNumeric && isQualifiedNumeric ? numValue <  numCriterion : false;
                return true;
            }
            if (criterion.StartsWith(">"))
            {
                result = isNumeric && isQualifiedNumeric ? numValue >  numCriterion : false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two texts that both parse as decimals are compared by value, so "5.0" matches "5";
        /// otherwise the rule declines and the caller falls back to exact text equality.
        /// </summary>
        private static bool TrySumIfNumericMatch(string value, string criterion, out bool result)
        {
            result = false;
            decimal numCriterion = default(decimal);
            var  isNumericCriterion = criterion != null && decimal.TryParse(criterion, out numCriterion);
            if (decimal.TryParse(value, out var numValue) && isNumericCriterion)
            {
                result = numValue == numCriterion;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only criteria containing ? or * are claimed; any other criterion returns false so the
        /// later rules run. The pattern test itself is done by Extensions.IsExcelBasedMatch.
        /// </summary>
        private static bool TrySumIfWildardCriterionMatch(string value, string criterion, out bool result)
        {
            result = false;
            if (!criterion.Contains("?") && !criterion.Contains("*"))
            {   
                return false;
            }

            if (string.IsNullOrEmpty(value) && criterion == "=")
            {
                result = true;
                return true;
            }
            // An "=" prefix is stripped before a non-empty value is matched against the pattern.
            if (!string.IsNullOrEmpty(value) && criterion.StartsWith("="))
            {
                result = Extensions.IsExcelBasedMatch(criterion.Substring(1), value);
                return true;
            }
            if (!string.IsNullOrEmpty(value) && criterion == "<>")
            {
                result = true;
                return true;
            }
            // With a "<>" pattern, an empty value counts as a match, and a non-empty value matches
            // when the pattern after "<>" does not.
            if (string.IsNullOrEmpty(value) && criterion.StartsWith("<>"))
            {
                result = true;
                return true;
            }
            if (!string.IsNullOrEmpty(value) && criterion.StartsWith("<>"))
            {
                result = !Extensions.IsExcelBasedMatch(criterion.Substring(2), value);
                return true;
            }
            // An empty value never matches a pattern that has no prefix.
            if (string.IsNullOrEmpty(value))
            {
                result = false;
                return true;
            }
            result = Extensions.IsExcelBasedMatch(criterion, value);
            return true;
        }

        /// <summary>
        /// Totals the numeric values of all arguments, flattening RangeList arguments item by item.
        /// Anything TextFunctions.Value returns null for is skipped, and no arguments gives 0. The
        /// total is decimal, so 0.1 + 0.2 is exactly 0.3.
        /// </summary>
        public static async Task<ICalculationValue> Sum(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var     arguments = await functionArguments.GetAllArguments();
            decimal sum       = 0;
            foreach (var val in arguments)
            {
                if (val is RangeList)
                {
                    sum += (val as RangeList).Select(t => TextFunctions.Value(t)).Where(v => v != null && v != null).Sum(v => v.Value);
                }
                else
                {
                    var v = TextFunctions.Value(val);
                    if (v != null)
                    {
                        if (v != null) sum += v.Value;
                    }
                }
            }

            return new CalculationValue(sum.Normalize());
        }

        /// <summary>
        /// Multiplies numeric values in the same way Sum adds them. A RangeList folds its numeric
        /// items starting from 1, so an empty range contributes 1 but still counts as found.
        /// </summary>
        public static async Task<ICalculationValue> Product(IFunctionArguments functionArguments,
                                                            CalculatorContext   context)
        {
            ICalculationValue[] arguments = await functionArguments.GetAllArguments();
            decimal             product   = decimal.One;
            bool                found     = false;
            foreach (var val in arguments)
            {
                if (val is RangeList)
                {
                    product *= (val as RangeList).Select(t => TextFunctions.Value(t)).Where(v => v != null && v != null).Aggregate((decimal?) decimal.One, (a, b) => a * b) ?? decimal.One;
                    found = true;
                }
                else
                {
                    var v = TextFunctions.Value(val);
                    if (v != null && v != null)
                    {
                        product *= v.Value;
                        found = true;
                    }
                }
            }
            // When no range was given and every scalar argument converted to null, including the
            // case of no arguments at all, the result is an error value rather than 1.
            if (!found)
            {
                return new CalculationErrorValue("");
            }
            return new CalculationValue(product.Normalize());
        }

        /// <summary>
        /// Uses the first argument that converts to a number, skipping earlier ones that do not,
        /// and returns an error value holding 0 when none does. The decimal goes through double for
        /// Math.Sqrt, so a negative input gives NaN.
        /// </summary>
        public static async Task<ICalculationValue> Sqrt(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var argumentValues = await functionArguments.GetAllArguments();
            var number         = argumentValues.Select(TextFunctions.Value).FirstOrDefault(v => v != null);
            if (number == null)
            {
                return new CalculationErrorValue() { Value = 0 };
            }
            return new CalculationValue(Math.Sqrt((double) number.Value));
        }

        /// <summary>
        /// Picks its argument the same way as Sqrt, but the absolute value stays in decimal.
        /// </summary>
        public static async Task<ICalculationValue> Abs(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            var number    = arguments.Select(TextFunctions.Value).FirstOrDefault(v => v != null);
            if (number == null)
            {
                return new CalculationErrorValue() { Value = 0 };
            }
            return new CalculationValue(Math.Abs(number.Value));
        }

        /// <summary>
        /// Returns null when there is no argument or the first one does not convert to a number.
        /// The angle is read in degrees unless the second argument's text parses as true with
        /// bool.TryParse, which ignores case; text that does not parse leaves it in degrees.
        /// Example: Sin(30) becomes π/6 and gives about 0.5.
        /// </summary>
        public static async Task<ICalculationValue> Sin(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }

            var number = (double) TextFunctions.Value(argumentValue1);

            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }

            if (!radians)
            {
                number = (number * Math.PI) / 180.0;
            }
            return new CalculationValue(Math.Sin(number));
        }

        /// <summary>
        /// Uses the same argument checks and degree-to-radian conversion as Sin.
        /// </summary>
        public static async Task<ICalculationValue> Cos(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }
            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }
            var number = (double) TextFunctions.Value(argumentValue1);
            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }
            if (!radians)
            {
                number = (number * Math.PI) / 180.0;
            }
            return new CalculationValue(Math.Cos(number));
        }

        /// <summary>
        /// Uses the same argument checks and conversion as Sin; Tan(45) gives about 1.
        /// </summary>
        public static async Task<ICalculationValue> Tan(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }
            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }

            var number = (double) TextFunctions.Value(argumentValue1);

            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }

            if (!radians)
            {
                number = (number * Math.PI) / 180.0;
            }
            return new CalculationValue(Math.Tan(number));
        }

        /// <summary>
        /// Math.Asin returns radians, which are converted to degrees unless the second argument
        /// reads true. Example: Asin(1) gives 90; inputs outside -1 to 1 give NaN.
        /// </summary>
        public static async Task<ICalculationValue> Asin(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }

            var number = (double) TextFunctions.Value(argumentValue1);

            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }

            var result = Math.Asin(number);
            return new CalculationValue(radians ? result : (result * 180.0) / Math.PI);
        }

        /// <summary>
        /// Same handling as Asin; Acos(0) gives about 90.
        /// </summary>
        public static async Task<ICalculationValue> Acos(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }

            var number = (double) TextFunctions.Value(argumentValue1);

            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }

            var result = Math.Acos(number);
            return new CalculationValue(radians ? result : (result * 180.0) / Math.PI);
        }

        /// <summary>
        /// Same handling as Asin; Atan(1) gives about 45.
        /// </summary>
        public static async Task<ICalculationValue> Atan(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

            var argumentValue1 = arguments[0];
            if (!(TextFunctions.Value(argumentValue1).HasValue))
            {
                return null;
            }

            var number = (double) TextFunctions.Value(argumentValue1);

            var radians = false;
            if (arguments.Length > 1)
            {
                bool.TryParse(arguments[1].ToString(), out radians);
            }

            var result = Math.Atan(number);
            return new CalculationValue(radians ? result : (result * 180.0) / Math.PI);
        }

        /// <summary>
        /// Population standard deviation over every numeric value, with ranges flattened as in Sum;
        /// returns null when there are no arguments or none of them is numeric.
        /// </summary>
        public static async Task<ICalculationValue> StDevP(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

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

            if (values.Count == 0)
            {
                return null;
            }

            // The mean and each squared deviation divided by the count stay in decimal; only the
            // square root goes through double. Example: 2, 4, 4, 4, 5, 5, 7, 9 has mean 5 and
            // squared deviations totalling 32, so 32 / 8 = 4 and the result is 2.
            var avg = values.Sum() / values.Count;
            return new CalculationValue((decimal) Math.Sqrt((double) values.Sum(x => (x - avg) * (x - avg) / values.Count)));
        }

        /// <summary>
        /// Sample standard deviation: collects values like StDevP but divides by count − 1.
        /// </summary>
        public static async Task<ICalculationValue> StDevS(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            if (arguments == null || arguments.Length < 1)
            {
                return null;
            }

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

            if (values.Count == 0)
            {
                return null;
            }

            // With one value, count − 1 is zero and decimal division would throw, so an error
            // value is returned instead.
            if (values.Count == 1)
            {
                return new CalculationErrorValue("");
            }

            var avg = values.Sum() / values.Count;
            // Example: the same eight values give 32 / 7 ≈ 4.571, so the result is about 2.138.
            return new CalculationValue((decimal) Math.Sqrt((double) values.Sum(x => (x - avg) * (x - avg) / (values.Count - 1))));
        }
    }
}
