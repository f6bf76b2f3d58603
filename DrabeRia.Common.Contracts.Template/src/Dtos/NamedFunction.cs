/*
 * Describes a named function by name, description and definition text, plus an ordered list of
 * arguments that each have a name and description.
 */
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
    public class NamedFunction
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<NamedFunctionArgument> Arguments { get; set; }
        public string Definition { get; set; }
    }

    public class NamedFunctionArgument
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
