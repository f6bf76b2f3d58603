/*
 * Keeps a list of PdfAction objects and a PdfCosArray of their dictionaries in step, so that every
 * insert, replace, remove and clear on the collection is repeated on the array. The internal
 * constructor adopts an existing array and builds one action for each dictionary entry in it.
 * UpdateRegistry hands out that same array. Entries that are not dictionaries are skipped, so a
 * collection index need not match the array index, and the overrides therefore find array entries
 * by object rather than by position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfActionCollection : Collection<PdfAction>
    {
        private PdfCosArray cosActions;

        public PdfActionCollection()
        {
            this.cosActions = new PdfCosArray();
        }

        internal PdfActionCollection(PdfCosArray cosActions)
        {
            this.cosActions = cosActions;

            for (int i = 0; i < cosActions.Length; i++)
            {
                PdfCosDictionary actionDictionary = cosActions[i] as PdfCosDictionary;
                if (actionDictionary != null)
                {
                    PdfAction action = PdfAction.CreateAction(actionDictionary);
                    // Calls the base insert directly so that loading does not push dictionaries
                    // back into the array they came from.
                    base.InsertItem(this.Count, action);
                }
            }
        }

        internal PdfCosArray UpdateRegistry
        {
            get { return cosActions; }
        }

        protected override void InsertItem(int index, PdfAction newAction)
        {
            base.InsertItem(index, newAction);

            // An action whose dictionary is already in the array is not added to it a second time.
            if (cosActions.IndexOf(newAction.CosAction) == -1)
            {
                cosActions.Insert(index, newAction.CosAction);
            }
        }

        protected override void SetItem(int index, PdfAction action)
        {
            // The old action's entry in the underlying array is replaced by the new action.
            PdfAction oldAction = base[index];
            base.SetItem(index, action);
            int cosIndex = cosActions.IndexOf(oldAction.CosAction);
            if (cosIndex != -1)
            {
                cosActions.Remove(oldAction.CosAction);
                cosActions.Insert(cosIndex, action.CosAction);
            }
        }

        protected override void RemoveItem(int index)
        {
            PdfAction action = base[index];
            base.RemoveItem(index);
            cosActions.Remove(action.CosAction);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            cosActions.Clear();
        }
    }
}
