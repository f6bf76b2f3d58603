/*
 * Implements the boolean and branching formula functions plus Map, judging truth through
 * FunctionDialect.EvalTruthiness. And and Not evaluate all their arguments up front. Or and If
 * fetch arguments one at a time, so Or stops at the first truthy argument and If evaluates only
 * the branch it returns.
 */
using System;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class LogicFunctions
    {
        public static async Task<ICalculationValue> And(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            if (args.Length == 0)
            {
                return new CalculationValue(false);
            }
            // Arguments whose text is null or blank are skipped; if every argument is blank the
            // result is false rather than true, e.g. And of two blank arguments gives false.
            bool hasValues = false;
            foreach (var arg in args)
            {
                if (string.IsNullOrWhiteSpace(arg?.ToString())) { continue; }
                hasValues = true;
                if (!FunctionDialect.EvalTruthiness(arg?.Value))
                {
                    return new CalculationValue(false);
                }
            }
            return new CalculationValue(hasValues);
        }

        public static async Task<ICalculationValue> Or(IFunctionArguments functionArguments, CalculatorContext context)
        {
            for (int i = 0; i < functionArguments.ArgumentCount; i++)
            {
                var arg = await functionArguments.GetArgument(i, false);
                // Blank arguments are skipped as in And, and arguments after the first truthy one
                // are never fetched.
                if (string.IsNullOrWhiteSpace(arg?.ToString())) { continue; }
                if (FunctionDialect.EvalTruthiness(arg?.Value))
                {
                    return new CalculationValue(true);
                }
            }
            return new CalculationValue(false);
        }

        public static async Task<ICalculationValue> If(IFunctionArguments functionArguments, CalculatorContext context)
        {
            bool expressionResult = FunctionDialect.EvalTruthiness((await functionArguments.GetArgument(0, false))?.Value);
            return expressionResult ? await functionArguments.GetArgument(1, false) : await functionArguments.GetArgument(2, false);
        }

        public static async Task<ICalculationValue> Not(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            // With no argument, Not returns false, not true.
            return new CalculationValue(args.Length == 0 ? false : !FunctionDialect.EvalTruthiness(args[0]?.Value));
        }

        public static Task<ICalculationValue> True(IFunctionArguments functionArguments, CalculatorContext context)
        {
            return Task.FromResult<ICalculationValue>(new CalculationValue(true));
        }

        public static Task<ICalculationValue> False(IFunctionArguments functionArguments, CalculatorContext context)
        {
            return Task.FromResult<ICalculationValue>(new CalculationValue(false));
        }

        public static async Task<ICalculationValue> Map(IFunctionArguments functionArguments, CalculatorContext context)
        {
            // Both casts give null when the argument has another type, and then the function
            // returns null.
            var left = await functionArguments.GetArgument(0, false) as RangeList;
            var right = await functionArguments.GetArgument(1, false) as LambdaReference;
            if (left != null && right != null)
            {
                RangeList returnValue = new RangeList();
                foreach (var item in left)
                {
                    // Each item is passed as the lambda's only argument, and the caller's context
                    // supplies the stack depth; results keep the order of the input list.
                    returnValue.Add(await right.Execute(context, new ICalculationValue[] { item }));
                }
                return returnValue;
            }
            return null;
        }
    }
}
