/*
 * A named section of a data layout holding a list of DataLayoutPositionDef entries, plus a formula
 * bag and an optional visibility flag; it carries no serialization attributes.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class DataLayoutSectionDef : IFormula, DefModel
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual int SortNumber { get; set; }

        public virtual List<DataLayoutPositionDef> Positions { get; set; }

        public virtual FormulaBag Formulas { get; set; }

        public virtual bool? Visible { get; set; }
    }
}
