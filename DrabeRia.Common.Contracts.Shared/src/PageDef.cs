/*
 * Describes one page by number, size and file ids, and lists the FieldPositionDef entries placed
 * on it; each position names its field by FieldId and its page by PageId. MinimumValues alone
 * carries a DataMember attribute, with wire name mv, though the class has no DataContract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class PageDef : IFormula, DefModel
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int Number { get; set; }
        public virtual Guid FileId { get; set; }
        public virtual Guid OriginalPdfFileId { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }

       [DataMember(Name="mv", EmitDefaultValue = false)]
        public virtual int? MinimumValues { get; set; }

        public virtual List<FieldPositionDef> FieldPositions { get; set; }

        public virtual FormulaBag Formulas { get; set; }

        public virtual bool? Visible { get; set; }
    }
}
