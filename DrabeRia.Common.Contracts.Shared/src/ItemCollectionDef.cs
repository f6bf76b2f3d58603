/*
 * Plain named collection: an id, a name and a list of ItemDef entries, with no attributes or
 * behavior.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class ItemCollectionDef    
    {
		public virtual Guid Id
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }

        public virtual List<ItemDef> Items
        {
            get;
            set;
        }
    }
}
