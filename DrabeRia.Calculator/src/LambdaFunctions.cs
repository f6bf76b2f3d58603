/*
 * Turns a formula call into a deferred function value and runs it later. Lambda captures parameter
 * names and the unevaluated body node into a LambdaReference. Execute binds supplied values to
 * those names in a fresh context and evaluates the body through Executor.InnerExec.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public static class LambdaFunction
    {
        public static Task<ICalculationValue> Lambda(IFunctionArguments functionArguments, CalculatorContext context)
        {
            LambdaReference reference = new LambdaReference();
            // Every argument but the last is a parameter name, read from its token text rather
            // than evaluated.
            for (int i = 0; i < functionArguments.ArgumentCount - 1; i++)
            {
                var argument = functionArguments.GetNodeForArgument(i);
                reference.ArgumentNames.Add(argument.Token.Formula);
            }
            // The last argument is the body, kept as a node so it is evaluated only when Execute
            // runs.
            reference.FormulaNode = functionArguments.GetNodeForArgument(functionArguments.ArgumentCount - 1);
            return Task.FromResult<ICalculationValue>(reference);
        }
    }

    public class LambdaReference : ICalculationValue
    {
        public List<string> ArgumentNames { get; set; } = new List<string>();
        public TokenNode FormulaNode { get; set; }

        public CalculationDataType DataType => CalculationDataType.Function;

        public object Value => null;

        public async Task<ICalculationValue> Execute(CalculatorContext context, ICalculationValue[] arguments)
        {
            // Each nested call raises StackIndex by one, so recursion deeper than 100 yields null
            // instead of running on.
            if (context.StackIndex > 100) { return null; }
            CalculatorContext calculationContext = new CalculatorContext(context.Dialect);
            calculationContext.Now = context.Now;
            calculationContext.DateFormatter = context.DateFormatter;
            calculationContext.StackIndex = context.StackIndex + 1;
            for (int i = 0; i < ArgumentNames.Count; i++)
            {
                var argumentName = ArgumentNames[i];
                // A name with no supplied value is bound to a value holding null.
                var argument = arguments.Length > i ? arguments[i] : null;
                calculationContext.SetData(argumentName, new CalculationValue() { Value = argument });
            }
            return await Executor.InnerExec(calculationContext, FormulaNode);
        }

        public override string ToString()
        {
            return null;
        }
    }
}
