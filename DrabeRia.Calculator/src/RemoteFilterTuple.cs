/*
 * Filter node: leaves set lhs, rhs and op; and/or nodes set op and operands.
 */
using Newtonsoft.Json;

namespace DrabeRia.Calculator
{
    public class RemoteFilterTuple
    {
        public string lhs;
        public string rhs;
        public string op;
        public RemoteFilterTuple[] operands;

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
