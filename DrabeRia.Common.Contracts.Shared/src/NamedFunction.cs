/*
 * Describes a named function by its name, description and definition text, plus an ordered list of
 * its arguments.
 */
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class NamedFunction
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public List<NamedFunctionArgument> Arguments { get; set; }

        public string Definition { get; set; }
    }

    /// <summary>
    /// Name and description of one argument in a NamedFunction's list.
    /// </summary>
    public class NamedFunctionArgument
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
