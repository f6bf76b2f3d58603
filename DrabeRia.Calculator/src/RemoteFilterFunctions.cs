/*
 * Builds a tree of filter descriptions instead of computing values: eq, ne and like each yield a
 * leaf RemoteFilterTuple holding a mapped column key, a literal and an operator name, while and
 * and or gather already-built tuples as operands. Every result moves through the calculator
 * wrapped in RemoteFilterCalculationValue, so a nested call such as and(eq(...), like(...))
 * reaches and as those wrappers, which it unwraps back into tuples. Column names are resolved
 * through context.Indexes, which the leaf functions read but never change.
 */
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class RemoteFilterFunctions
    {
        public static async Task<ICalculationValue> eq(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            // The first argument's text is looked up as a key in context.Indexes, and lhs stays
            // null unless there are exactly two arguments and the key exists. For example, if
            // Indexes maps "Name" to "col_1", eq(Name, "abc") yields lhs "col_1", rhs "abc" and op
            // "eq".
            var lhs = ops != null && ops.Length == 2 ? context.Indexes.ContainsKey(ops[0].ToString()) ? context.Indexes[ops[0].ToString()] : null : null;
            // rhs is the second argument's text, or null when that argument is null or the count
            // is not two.
            var rhs = ops != null && ops.Length == 2 ? ops[1] != null ? ops[1].ToString() : null : null;
            return new RemoteFilterCalculationValue(new RemoteFilterTuple
            {
                lhs = lhs,
                rhs = rhs,
                op = "eq",
            });
        }
        public static async Task<ICalculationValue> ne(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            var lhs = ops != null && ops.Length == 2 ? context.Indexes.ContainsKey(ops[0].ToString()) ? context.Indexes[ops[0].ToString()] : null : null;
            var rhs = ops != null && ops.Length == 2 ? ops[1] != null ? ops[1].ToString() : null : null;
            return new RemoteFilterCalculationValue(new RemoteFilterTuple
            {
                lhs = lhs,
                rhs = rhs,
                op = "ne",
            });
        }
        public static async Task<ICalculationValue> like(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            var lhs = ops != null && ops.Length == 2 ? context.Indexes.ContainsKey(ops[0].ToString()) ? context.Indexes[ops[0].ToString()] : null : null;
            var rhs = ops != null && ops.Length == 2 ? ops[1] != null ? ops[1].ToString() : null : null;
            return new RemoteFilterCalculationValue(new RemoteFilterTuple
            {
                lhs = lhs,
                rhs = rhs,
                op = "like",
            });
        }

        public static async Task<ICalculationValue> and(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            // Arguments that are not filter values, such as plain numbers or strings, are dropped
            // without notice, so and(eq(a, 1), 5) ends up with a single operand.
            return new RemoteFilterCalculationValue(new RemoteFilterTuple
            {
                op = "and",
                operands = ops.Where(x => x is RemoteFilterCalculationValue).Select(x => (RemoteFilterTuple)x.Value).ToArray(),
            });
        }

        public static async Task<ICalculationValue> or(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            return new RemoteFilterCalculationValue(new RemoteFilterTuple
            {
                op = "or",
                operands = ops.Where(x => x is RemoteFilterCalculationValue).Select(x => (RemoteFilterTuple)x.Value).ToArray(),
            });
        }
    }

    /// <summary>
    /// Lets a filter tuple pass through the calculator as an ordinary result; its DataType is
    /// Unknown and its text is the tuple's JSON.
    /// </summary>
    public class RemoteFilterCalculationValue : ICalculationValue
    {
        private RemoteFilterTuple remoteFilterTuple;

        public RemoteFilterCalculationValue(RemoteFilterTuple remoteFilterTuple)
        {
            this.remoteFilterTuple = remoteFilterTuple;
        }

        public CalculationDataType DataType => CalculationDataType.Unknown;

        public object Value => remoteFilterTuple;

        public override string ToString() => Value?.ToString();
    }
}
