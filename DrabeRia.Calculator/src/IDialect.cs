/*
 * A dialect is a registry of calculator functions keyed by name; each takes its arguments and the
 * calculator context and yields a value asynchronously.
 */
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    public interface IDialect
    {
        Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> GetFunc(string name);
        void AddFunc(string name, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> func);
        void AddNamedFunc(NamedFunction namedFunction);
        bool ContainsFunc(string name);
    }
}
