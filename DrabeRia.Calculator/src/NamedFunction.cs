/*
 * Name, argument names and formula text that NamedFunctionExecutor parses and runs.
 */
namespace DrabeRia.Calculator
{
    public class NamedFunction
    {
        public string   Name           { get; set; }
        public string[] ArgumentNames { get; set; }
        public string   Definition     { get; set; }
    }
}
