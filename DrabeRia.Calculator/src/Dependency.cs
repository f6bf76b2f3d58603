/*
 * Names something a formula reads, matched against formula ids during topological sorting, with a
 * priority the sort compares and a kind; defaults are High and Field.
 */
using System;

namespace DrabeRia.Calculator
{
    public class Dependency
    {
        public Dependency(string name, DependencyPriority priority = DependencyPriority.High, DependencyType type = DependencyType.Field)
        {
            Name = name;
            Priority = priority;
            Type = type;

        }
        public string Name { get; set; }
        public DependencyPriority Priority { get; set; }
        public DependencyType Type { get; set; }
    }
}
