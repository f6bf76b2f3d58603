/*
 * A tab in a data layout that groups DataLayoutSectionDef entries and may point at a page through
 * the nullable PageId; like its sections it has no serialization attributes.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class DataLayoutTabDef : IFormula, DefModel
    {
        public virtual Guid Id { get; set; }

        public virtual Guid? PageId { get; set; }
        public virtual string Name { get; set; }
        public virtual int SortNumber { get; set; }

        public virtual List<DataLayoutSectionDef> Sections { get; set; }

        public virtual FormulaBag Formulas { get; set; }

        public virtual bool? Visible { get; set; }
    }
}
