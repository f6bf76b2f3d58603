/*
 * A calculable item exposes a read-only name, a settable parent table name and a string-keyed
 * property bag.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    public interface ICalculable
    {
        string Name { get; }
        string ParentTableName { get; set; }
        Dictionary<string, object> Properties { get; set; }
    }
}
