/*
 * Keeps an ordered list of flow contents with standard Collection behavior. The overridden insert,
 * set, remove and clear methods pass straight to the base, so null items and duplicates are
 * accepted.
 */
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent a collection of PDF flow content.
    /// </summary>
    public class PdfFlowContentCollection : Collection<PdfFlowContent>
    {
        #region constructs

        /// <summary>
        /// Internal, so only code in this assembly can create a collection.
        /// </summary>
        internal PdfFlowContentCollection()
            : base()
        {

        }
        #endregion

        #region overrided methods

        protected override void InsertItem(int index, PdfFlowContent newItem)
        {

            base.InsertItem(index, newItem);
        }

        protected override void SetItem(int index, PdfFlowContent newItem)
        {
            base.SetItem(index, newItem);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
        }
        #endregion
    }
}
