// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    /// <summary>
    /// Kinds a calculation value can have: scalar types, ranges, errors, functions or unknown.
    /// </summary>
    public enum CalculationDataType
    {
        String,
        Decimal,
        Double,
        Int,
        Long,
        Bool,
        RangeList,
        Error,
        Function,
        Unknown
    }
}
