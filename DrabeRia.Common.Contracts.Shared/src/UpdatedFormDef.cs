/*
 * Form change set that lists updated and added values alongside the form's id, name, template id
 * and transfer history.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class UpdatedFormDef
    {
        public virtual Guid Id { get; set; }

        public virtual string Name { get; set; }

        public virtual Guid TemplateId { get; set; }

        public virtual string TransferHistory { get; set; }

        public virtual List<ValueDef> Updated
        {
            get { return _updated; }
            set { _updated = value; }
        }

        public virtual List<ValueDef> Added
        {
            get { return _added; }
            set { _added = value; }
        }

        /// <summary>
        /// Both lists start empty, so callers can add to them at once, but the setters still accept
        /// null.
        /// </summary>
        private List<ValueDef> _updated = new List<ValueDef>();
        private List<ValueDef> _added = new List<ValueDef>();
    }
}
