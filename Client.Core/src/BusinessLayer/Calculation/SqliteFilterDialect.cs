/*
 * Turns filter expressions evaluated by the calculator into SQLite condition text instead of
 * values. GetFunc looks up =, <>, like, and and or case-insensitively, and defers every other name
 * to MobileFunctionDialect. The comparison functions map their first argument to a column through
 * the Indexes table of the MobileCalculatorContext and quote the second argument as a literal. The
 * and/or functions join the text their arguments already evaluated to.
 */
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Core.BusinessLayer.Calculation
{
    public class SqliteFilterDialect : MobileFunctionDialect
    {
        public SqliteFilterDialect(TemplateDef template) : base(template) { }

        /// <summary>
        /// The table is built per instance. Its keys are lower case to match the ToLower lookup in
        /// GetFunc, so "LIKE" and "like" resolve to the same function.
        /// </summary>
        private Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>> AllFuncs { get; } = new Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>>()
        {
            //sqlite filter dialect supports
            {"=", eq },
            {"<>", ne },
            {"like", like },
            {"and", and },
            {"or", or }
        };

        public override Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> GetFunc(string name)
        {
            if(!AllFuncs.ContainsKey(name.ToLower()))return base.GetFunc(name);

            return AllFuncs[name.ToLower()];
        }


        public static async Task<ICalculationValue> eq(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            var mobileCalcContext = context as MobileCalculatorContext;

            // Both sides require exactly two arguments. With Indexes mapping "Name" to c1 and a
            // value of O'Brien, this returns " UPPER(c1) = UPPER('O''Brien')". Applying UPPER to
            // both sides makes the match case-insensitive.
            var left = arguments != null && arguments.Length == 2 && mobileCalcContext.Indexes.ContainsKey(arguments[0].ToString()) ? mobileCalcContext.Indexes[arguments[0].ToString()] : null;
            var right = arguments != null && arguments.Length == 2 && arguments[1] != null ? EscapeCharacters(arguments[1].ToString()) : null;

            return new CalculationValue($@" UPPER({left}) = UPPER('{right}')");
        }

        public static async Task<ICalculationValue> ne(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            var mobileCalcContext = context as MobileCalculatorContext;

            // Resolves its operands exactly as eq does, then renders them with != instead of =.
            var left = arguments != null && arguments.Length == 2 && mobileCalcContext.Indexes.ContainsKey(arguments[0].ToString()) ? mobileCalcContext.Indexes[arguments[0].ToString()] : null;
            var right = arguments != null && arguments.Length == 2 && arguments[1] != null ? EscapeCharacters(arguments[1].ToString()) : null;

            return new CalculationValue($@" UPPER({left}) != UPPER('{right}')");
        }
        public static async Task<ICalculationValue> like(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            var mobileCalcContext = context as MobileCalculatorContext;

            var left = arguments != null && arguments.Length == 2 && mobileCalcContext.Indexes.ContainsKey(arguments[0].ToString()) ? mobileCalcContext.Indexes[arguments[0].ToString()] : null;
            var right = arguments != null && arguments.Length == 2 && arguments[1] != null ? EscapeCharacters(arguments[1].ToString()) : null;

            // The '%' is appended after escaping, which makes this a case-insensitive prefix
            // match; for example, a value of Sm gives LIKE UPPER('Sm%').
            return new CalculationValue($@" UPPER({left}) LIKE UPPER('{right}%')");
        }

        public static async Task<ICalculationValue> and(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            // Expects each argument to hold text built by eq, ne, like or a nested and/or. The
            // outer parentheses keep the grouping when these are nested, for example "( UPPER(c1)
            // = UPPER('a') AND  UPPER(c2) LIKE UPPER('b%'))".
            return new CalculationValue($@"({string.Join(" AND ", arguments.Select(x=>x.Value))})");
        }

        public static async Task<ICalculationValue> or(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();
            return new CalculationValue($@"({string.Join(" OR ", arguments.Select(x => x.Value))})");
        }

        private static string EscapeCharacters(string text)
        {
            if (text == null) return text;

            // Each operator wraps the value in single quotes, so doubling any quote inside it
            // keeps the value within its SQL string literal.
            return text.Replace("'", "''");
        }
    }
}
