// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    /// <summary>
    /// Higher numbers mean higher priority.
    /// </summary>
    public enum DependencyPriority
    {
        High = 3,
        Medium = 2,
        Low = 1
    }
}
