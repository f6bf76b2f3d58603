/*
 * Runs a NamedFunction as a formula call. Each call parses Definition into a token tree with
 * Executor.GetTokenTreeForFormula and wraps it, together with the argument names, in a
 * LambdaReference. It fetches one argument per declared name and executes the lambda in the
 * caller's context. The lambda result's Value goes into a new CalculationValue, or null when the
 * lambda returns null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class NamedFunctionExecutor
    {
        private readonly NamedFunction namedFunction;
        public NamedFunctionExecutor(NamedFunction namedFunction)
        {
            this.namedFunction = namedFunction;
        }

        public async Task<ICalculationValue> ExecuteNamedFunction(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var         lambdaReference = new LambdaReference
                                          {
                                              ArgumentNames = this.namedFunction.ArgumentNames.ToList(),
                                              FormulaNode   = Executor.GetTokenTreeForFormula(this.namedFunction.Definition)
                                          };
            
            List<ICalculationValue> arguments = new List<ICalculationValue>();
            // Arguments are fetched in order, only as many as the function declares names for, so
            // extra call arguments are never fetched.
            for (int i = 0; i < namedFunction.ArgumentNames.Length; i++)
                arguments.Add(await functionArguments.GetArgument(i, false));
            
            ICalculationValue funcResult     = await lambdaReference.Execute(context, arguments.ToArray());
            return new CalculationValue() { Value = funcResult != null ? funcResult.Value : null };
        }
    }
}
