/*
 * Resolves operator symbols and function names to async evaluators for the calculator. A built-in
 * table maps lowercase keys to delegates, most of them in other function classes, and a second
 * table holds user-defined NamedFunctions. GetFunc lowercases the requested name, checks the
 * built-ins first and wraps a named function in a NamedFunctionExecutor. The operator methods here
 * pull all arguments through GetAllArguments and convert them with TextFunctions.Value. Arithmetic
 * treats an unconvertible operand as 0, while the comparisons fall back to text or return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DateTime = System.DateTime;

namespace DrabeRia.Calculator
{
    public class FunctionDialect : IDialect
    {
        /// <summary>
        /// Built-in evaluators keyed by lowercase name; the property has no setter, but the
        /// dictionary itself grows through AddFunc.
        /// </summary>
        private Dictionary<string, Func<IFunctionArguments, CalculatorContext,Task<ICalculationValue>>> AllFuncs { get; }
        /// <summary>
        /// User-defined functions keyed by lowercased Name; GetFunc checks them only after
        /// AllFuncs, so one sharing a built-in's name is never returned.
        /// </summary>
        private Dictionary<string, NamedFunction> NamedFunctions { get; set; } = new Dictionary<string, NamedFunction>();

        public FunctionDialect()
        {
            // Operator symbols share this table with function names, so GetFunc resolves both the
            // same way. Keys must be lowercase because lookups lowercase the request, and a
            // duplicate key here would make the constructor throw. sumif and sumif2 map to one
            // delegate.
            AllFuncs = new Dictionary<string, Func<IFunctionArguments, CalculatorContext,Task<ICalculationValue>>>
            {
                //Operators first
                { "+", add },
                { "-", subtract },
                { "*", multiply },
                { "/", divide },
                { "%", percent },
                { "&", concat },
                { "^", pow },
                { "=", eq },
                { ">", gt },
                { "<", lt },
                { ">=", gte },
                { "<=", lte },
                { "<>", ne },

                // Statistical
                {"average", StatisticalFunctions.Average},
                {"median", StatisticalFunctions.Median},
                {"count", StatisticalFunctions.Count},
                // Math
                {"log", MathFunctions.Log},
                {"mod", MathFunctions.Mod},
                {"pi", MathFunctions.Pi},
                {"floor", MathFunctions.Floor},
                {"ceiling", MathFunctions.Ceiling},
                {"round", MathFunctions.Round},
                {"max", StatisticalFunctions.Max},
                {"min", StatisticalFunctions.Min},
                {"choose", LookupAndReferenceFunctions.Choose},
                {"chooserows", LookupAndReferenceFunctions.ChooseRows},
                {"sum",  MathFunctions.Sum},
                {"product", MathFunctions.Product},
                {"sqrt", MathFunctions.Sqrt},
                {"abs", MathFunctions.Abs},
                {"stdev.p", MathFunctions.StDevP},
                {"stdev.s", MathFunctions.StDevS},
                {"countif", StatisticalFunctions.CountIf},
                {"fact", MathFunctions.Fact},

                // String
                {"concatenate", StringFunctions.Concatenate},
                {"textjoin", StringFunctions.TextJoin},
                {"dollar", StringFunctions.Dollar},
                {"exact", StringFunctions.Exact},
                {"find", StringFunctions.Find},
                {"fixed", StringFunctions.Fixed},
                {"left", StringFunctions.Left},
                {"len", StringFunctions.Len},
                {"lower", StringFunctions.Lower},
                {"mid", StringFunctions.Mid},
                {"replace", StringFunctions.Replace},
                {"substitute", StringFunctions.Substitute},
                {"right", StringFunctions.Right},
                {"trim", StringFunctions.Trim},
                {"upper", StringFunctions.Upper},
                {"proper", StringFunctions.Proper},

                // Logic
                {"and", LogicFunctions.And},
                {"if", LogicFunctions.If},
                {"false", LogicFunctions.False},
                {"not", LogicFunctions.Not},
                {"or", LogicFunctions.Or},
                {"true", LogicFunctions.True},
                {"isnumber", TextFunctions.IsNumber},
                {"text", TextFunctions.Text},
                {"value", TextFunctions.Value},
                {"char", TextFunctions.Char},

                //Lookup
                {"sumif", MathFunctions.SumIf},
                {"sumif2", MathFunctions.SumIf},
                {"vlookup", LookupAndReferenceFunctions.VLookUp},
                {"xlookup", XLookupFunction.XLookup},

                // Trig
                { "sin", MathFunctions.Sin },
                { "cos", MathFunctions.Cos },
                { "tan", MathFunctions.Tan },
                { "asin", MathFunctions.Asin },
                { "acos", MathFunctions.Acos },
                { "atan", MathFunctions.Atan },

                // Date
                {"date", DateFunctions.Date},
                {"datevalue", DateFunctions.DateValue},
                {"year", DateFunctions.Year},
                {"month", DateFunctions.Month},
                {"day", DateFunctions.Day},
                {"now", DateFunctions.Now},
                
                //JSON
                { "jsonvalue", JsonFunctions.JsonValue },
                
                { "convert", ConvertFunctions.Convert },
                
                { "lambda", LambdaFunction.Lambda },
                { "map", LogicFunctions.Map },
            };
        }

        /// <summary>
        /// Reads only the first two flattened values, so fewer than two throws an index error and
        /// extra values are ignored. An operand that TextFunctions.Value returns null for counts as
        /// 0.
        /// </summary>
        protected static async Task<ICalculationValue> add(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            return new CalculationValue(((TextFunctions.Value(allArgs[0]) ?? 0) + (TextFunctions.Value(allArgs[1]) ?? 0))
                .Normalize());
        }

        protected static async Task<ICalculationValue> subtract(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // A single argument means unary minus: 5 becomes -5. An unconvertible operand gives 0,
            // because null times -1 stays null until the ?? applies.
            if (allArgs.Length == 1) return new CalculationValue((TextFunctions.Value(allArgs[0]) * -1)??0);
            return new CalculationValue(((TextFunctions.Value(allArgs[0]) ?? 0) -
                                        (TextFunctions.Value(allArgs[1]) ?? 0)).Normalize());
        }

        protected static async Task<ICalculationValue> multiply(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            return new CalculationValue(((TextFunctions.Value(allArgs[0]) ?? 0) *
                                        (TextFunctions.Value(allArgs[1]) ?? 0)).Normalize());
        }

        protected static async Task<ICalculationValue> divide(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // A divisor that converts to null becomes 0 like any other operand; if the division
            // throws DivideByZeroException, a CalculationErrorValue is returned instead of the
            // exception.
            try
            {
                return new CalculationValue(((TextFunctions.Value(allArgs[0]) ?? 0) /
                                            (TextFunctions.Value(allArgs[1]) ?? 0)).Normalize());
            }
            catch (DivideByZeroException)
            {
                return new CalculationErrorValue();
            }
        }

        protected static async Task<ICalculationValue> percent(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // Reads one argument and divides it by 100, so 50 gives 0.5.
            return new CalculationValue(((TextFunctions.Value(allArgs[0]) ?? 0) / 100).Normalize());
        }

        protected static async Task<ICalculationValue> pow(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // Both operands go through double for Math.Pow, and unlike the other arithmetic here
            // the result skips Normalize; 2 and 10 give 1024.
            return new CalculationValue(Math.Pow((double)(TextFunctions.Value(allArgs[0]) ?? 0), (double)(TextFunctions.Value(allArgs[1]) ?? 0)));
        }

        protected static async Task<ICalculationValue> concat(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // Joins the text forms; a null left side adds nothing because string concatenation
            // treats null as empty, so null & "x" gives "x".
            return new CalculationValue(allArgs[0]?.ToString() + (allArgs[1]?.ToString() ?? "").ToString());
        }

        protected static async Task<ICalculationValue> eq(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var allArgs = await functionArguments.GetAllArguments();
            // Any argument that is not a CalculationValue, or whose Value is null, is compared as
            // empty text.
            var leftCalcVal = allArgs[0] is CalculationValue leftValue && leftValue.Value != null ? leftValue : new CalculationValue("");
            var rightCalcVal = allArgs[1] is CalculationValue rightValue && rightValue.Value != null ? rightValue : new CalculationValue("");

            // Two blanks are equal, so blank = "" is true.
            if (string.IsNullOrEmpty(leftCalcVal.ToString()) && string.IsNullOrEmpty(rightCalcVal.ToString()))
            {
                return new CalculationValue(true);
            }

            var leftDecimalValue = leftCalcVal.GetDecimalValue();
            var rightDecimalValue = rightCalcVal.GetDecimalValue();

            // When GetDecimalValue yields a decimal for both sides, only those decimals are
            // compared.
            if (leftDecimalValue != null && rightDecimalValue != null)
            {
                return new CalculationValue(leftDecimalValue == rightDecimalValue);
            }

            // These flags mark text reading "true" or "false" in any case, so the text "TRUE" can
            // match a Bool true in the next two branches.
            var isTrueLeft = leftCalcVal.ToString().ToLower() == "true" || leftCalcVal.ToString().ToLower() == "false";
            var isTrueRight = rightCalcVal.ToString().ToLower() == "true" || rightCalcVal.ToString().ToLower() == "false";
            var leftBool = leftCalcVal.DataType == CalculationDataType.Bool;
            var rightBool = rightCalcVal.DataType == CalculationDataType.Bool;

            if (isTrueLeft && rightBool)
            {
                var leftBoolValue = leftCalcVal.ToString().ToLower() == "true";
                var rightBoolValue = rightCalcVal.GetBoolValue();
                 return new CalculationValue(leftBoolValue == rightBoolValue);
            }
            if (leftBool && isTrueRight)
            {
                var rightBoolValue = rightCalcVal.ToString().ToLower() == "true";
                var leftBoolValue = leftCalcVal.GetBoolValue();
                return new CalculationValue(rightBoolValue == leftBoolValue);
            }
            // All remaining cases use an ordinal, case-sensitive text comparison, so "abc" = "ABC"
            // is false.
            return new CalculationValue(string.Equals(leftCalcVal.ToString(), rightCalcVal.ToString(), StringComparison.Ordinal));
        }

        protected static async Task<ICalculationValue> gt(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var range = await functionArguments.GetAllArguments();
            var left = TextFunctions.Value(range[0]);
            // A non-numeric left side switches to an ordinal comparison of the raw values, with
            // null read as empty text, so "b" > "a" is true. With a numeric left side, a
            // non-numeric right side makes the result false.
            if (left == null) return new CalculationValue(string.Compare((range[0]?.Value??"").ToString(), (range[1]?.Value??"").ToString(), StringComparison.Ordinal) > 0);
            var argLeft = TextFunctions.Value(range[0]);
            var argRight = TextFunctions.Value(range[1]);
            return new CalculationValue(argLeft > argRight && argLeft != null && argRight != null);
        }

        protected static async Task<ICalculationValue> lt(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var range = await functionArguments.GetAllArguments();
            var left = TextFunctions.Value(range[0]);
            // Same text fallback as gt with the order reversed, so "a" < "b" is true.
            if (left == null) return new CalculationValue(string.Compare((range[0]?.Value??"").ToString(), (range[1]?.Value??"").ToString(), StringComparison.Ordinal) < 0);
            var argLeft = TextFunctions.Value(range[0]);
            var argRight = TextFunctions.Value(range[1]);
            return new CalculationValue(argLeft < argRight && argLeft != null && argRight != null);
        }

        protected static async Task<ICalculationValue> gte(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var range = await functionArguments.GetAllArguments();
            var argLeft = TextFunctions.Value(range[0]);
            var argRight = TextFunctions.Value(range[1]);
            // Unlike gt and lt there is no text fallback: unless both sides convert to numbers the
            // result is false, so "b" >= "a" is false.
            return new CalculationValue(argLeft >= argRight && argLeft != null && argRight != null);
        }

        protected static async Task<ICalculationValue> lte(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var range = await functionArguments.GetAllArguments();
            var argLeft = TextFunctions.Value(range[0]);
            var argRight = TextFunctions.Value(range[1]);
            // As in gte, a side that doesn't convert to a number makes the result false.
            return new CalculationValue(argLeft <= argRight && argLeft != null && argRight != null);
        }

        protected static async Task<ICalculationValue> ne(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var eqResult = await eq(functionArguments, context);
            // Every return path of eq builds its result from a bool, which this cast relies on.
            return new CalculationValue(!(bool) eqResult.Value);
        }

        public static bool EvalTruthiness(object obj)
        {
            if (obj == null)return false;
            // Only null and the texts null, 0, 0.0 and false (in any case) are falsy; anything
            // else, including empty text and 0.00, is true.
            return !(new string[] {"null", "0", "0.0", "false"}.Contains(obj.ToString().ToLower()));
        }

        public virtual Func<IFunctionArguments, CalculatorContext,Task<ICalculationValue>> GetFunc(string name)
        {
            // Built-ins win over a named function with the same lowercased name.
            if (AllFuncs.ContainsKey(name.ToLower()))
                return AllFuncs[name.ToLower()];
            if (NamedFunctions.ContainsKey(name.ToLower()))
                return new NamedFunctionExecutor(NamedFunctions[name.ToLower()]).ExecuteNamedFunction;
            // An unknown name yields a delegate that returns null rather than the lookup failing.
            return (x, y) => {return null; };
        }

        public void AddFunc(string name, Func<IFunctionArguments, CalculatorContext,Task<ICalculationValue>> func)
        {
            // Stores the name exactly as given while GetFunc and ContainsFunc lowercase theirs, so
            // a name containing capitals is never found. Dictionary.Add throws on a name already
            // present, built-ins included.
            AllFuncs.Add(name, func);
        }

        public bool ContainsFunc(string name)
        {
            // Covers both tables, matching what GetFunc can resolve.
            return AllFuncs.ContainsKey(name.ToLower()) || NamedFunctions.ContainsKey(name.ToLower());
        }

        public void AddNamedFunc(NamedFunction namedFunction)
        {
            // Keyed by the lowercased name, so a second function whose name differs only in case
            // throws, because Dictionary.Add rejects the duplicate key.
            NamedFunctions.Add(namedFunction.Name.ToLower(), namedFunction);
        }
    }
}
