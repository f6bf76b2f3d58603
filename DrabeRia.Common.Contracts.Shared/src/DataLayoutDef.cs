/*
 * Definition identified through DefModel that holds a list of tab definitions, which is null until
 * assigned.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class DataLayoutDef : DefModel
    {
        public virtual Guid Id { get; set; }

        public virtual List<DataLayoutTabDef> DataLayoutTabs { get; set; }
    }
}
