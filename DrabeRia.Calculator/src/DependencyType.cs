// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    /// <summary>
    /// What a dependency refers to.
    /// </summary>
    public enum DependencyType
    {
        EnvironmentVariable,
        Field
    }
}
