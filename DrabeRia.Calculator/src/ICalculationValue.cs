// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    /// <summary>
    /// A typed result of evaluating an expression.
    /// </summary>
    public interface ICalculationValue
    {
        CalculationDataType DataType { get; }
        object Value { get; }
    }
}
