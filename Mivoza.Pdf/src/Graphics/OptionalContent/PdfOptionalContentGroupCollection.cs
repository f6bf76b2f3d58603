using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Representst collection of optional content groups.
    /// </summary>
    /// <example>
    /// <para>The following code example shows how to create optional content group controlling four text lines.</para>
    /// <code>
    /// var document = new PdfFixedDocument();
    ///
    /// document.Pages.Add();
    ///
    /// PdfOptionalContentGroup ocg1 = new PdfOptionalContentGroup();
    /// ocg1.Name = "First";
    ///
    /// PdfOptionalContentGroup ocg2 = new PdfOptionalContentGroup();
    /// ocg2.Name = "Second";
    ///
    /// PdfOptionalContentGroup ocg3 = new PdfOptionalContentGroup();
    /// ocg3.Name = "Third";
    ///
    /// PdfOptionalContentGroup ocg4 = new PdfOptionalContentGroup();
    /// ocg4.Name = "Fourth";
    ///
    /// document.OptionalContentProperties.OptionalContentGroups.Add(ocg1);
    /// document.OptionalContentProperties.OptionalContentGroups.Add(ocg2);
    /// document.OptionalContentProperties.OptionalContentGroups.Add(ocg3);
    /// document.OptionalContentProperties.OptionalContentGroups.Add(ocg4);
    ///
    /// PdfOptionalContentDisplayTreeNode node1 = new PdfOptionalContentDisplayTreeNode(ocg1);
    /// PdfOptionalContentDisplayTreeNode node2 = new PdfOptionalContentDisplayTreeNode("2");
    /// node2.Nodes.Add(new PdfOptionalContentDisplayTreeNode(ocg2));
    /// PdfOptionalContentDisplayTreeNode node3 = new PdfOptionalContentDisplayTreeNode("3");
    /// node3.Nodes.Add(new PdfOptionalContentDisplayTreeNode(ocg3));
    /// node3.Nodes.Add(new PdfOptionalContentDisplayTreeNode(ocg4));
    ///
    /// document.OptionalContentProperties.DisplayTree.Nodes.Add(node1);
    /// document.OptionalContentProperties.DisplayTree.Nodes.Add(node2);
    /// document.OptionalContentProperties.DisplayTree.Nodes.Add(node3);
    ///
    /// PdfContentStreamWriter page0ContentStreamWriter = document.Pages[0].CreateContentStreamWriter();
    /// page0ContentStreamWriter.BeginOptionalContentSection(ocg1);
    /// page0ContentStreamWriter.TextLine("First", PdfStandardFont.Helvetica, 18, 50, 100);
    /// page0ContentStreamWriter.EndOptionalContentSection();
    /// page0ContentStreamWriter.BeginOptionalContentSection(ocg2);
    /// page0ContentStreamWriter.TextLine("Second", PdfStandardFont.Helvetica, 18, 50, 150);
    /// page0ContentStreamWriter.EndOptionalContentSection();
    /// page0ContentStreamWriter.BeginOptionalContentSection(ocg3);
    /// page0ContentStreamWriter.TextLine("Third", PdfStandardFont.Helvetica, 18, 50, 200);
    /// page0ContentStreamWriter.EndOptionalContentSection();
    /// page0ContentStreamWriter.BeginOptionalContentSection(ocg4);
    /// page0ContentStreamWriter.TextLine("Fourth", PdfStandardFont.Helvetica, 18, 50, 250);
    /// page0ContentStreamWriter.EndOptionalContentSection();
    /// page0ContentStreamWriter.Close();
    ///
    /// document.Save("SimpleOCDTOCG1.pdf");
    /// </code>
    /// </example>
    public class PdfOptionalContentGroupCollection : Collection<PdfOptionalContentGroup>
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentGroupCollection class.
        /// </summary>
        internal PdfOptionalContentGroupCollection()
        {
            // Starts read-only; any insert or set throws until BuildBuilder is turned on.
            this.modificationsAllowed = false;
            // Maps resource labels to groups alongside the ordered list.
            this.optionalContentGroups = new Dictionary<string, PdfOptionalContentGroup>();
        }

        /// <summary>
        ///     Enables collection of optional content groups to be modified.
        /// </summary>
        internal bool BuildBuilder
        {
            // Callers turn this on around their own edits and off again; removal is never allowed
            // either way.
            get => this.modificationsAllowed;
            set => this.modificationsAllowed = value;
        }

        /// <summary>
        ///     Gets optional content that wrapps given PDF object from collection of optional content groups by the label listed
        ///     in document catalog optional content group dctionary.
        /// </summary>
        /// <param name="label">The label of optional content group coresponding to optional content group in collection.</param>
        /// <returns>Optional content group in collection for given label.</returns>
        [IndexerName("SearchPlugin")]
        internal PdfOptionalContentGroup this[string label]
        {
            get
            {
                PdfOptionalContentGroup ret = null;
                // A missing label returns null instead of throwing; the TryGetValue result is
                // unused.
                var res = this.optionalContentGroups.TryGetValue(label, out ret);
                return ret;
            }
        }

        /// <summary>
        ///     Sets given optional content group in collection by given label listed in document catalog optional content group
        ///     dctionary.
        /// </summary>
        /// <param name="label">The label of optional content group coresponding to optional content group in collection.</param>
        /// <param name="ocgroup">Optional content group to set into collection.</param>
        internal void SearchPartition(string label, PdfOptionalContentGroup ocgroup)
        {
            // Adds to the list first, so it throws while modifications are off and the label map
            // is then left unchanged.
            this.Add(ocgroup);
            // A repeated label overwrites the map entry, while the list gains a second item.
            this.optionalContentGroups[label] = ocgroup;
        }

        /// <summary>
        ///     Inserts the group into the collection at the specified index.
        /// </summary>
        /// <param name="index">The index to insert group into.</param>
        /// <param name="item">A group to be inserting into collection.</param>
        protected override void InsertItem(int index, PdfOptionalContentGroup item)
        {
            // Throw if user tries to insert group in collection when modifications are not allowed.

            if (!this.modificationsAllowed)
                throw new InvalidOperationException("Optional content groups cannot be inserted in the collection.");

            // Duplicates are not checked here, unlike the internal group list.
            base.InsertItem(index, item);
        }

        /// <summary>
        ///     Sets the value of the group at the specified index.
        /// </summary>
        /// <param name="index">The index of the group to set at.</param>
        /// <param name="item">The group to set.</param>
        protected override void SetItem(int index, PdfOptionalContentGroup item)
        {
            // Throw if user tries to set group in collection when modifications are not allowed.

            if (!this.modificationsAllowed)
                throw new InvalidOperationException("Optional content groups cannot be inserted in the collection.");

            // Replacing does not update the label map.
            base.SetItem(index, item);
        }

        /// <summary>
        ///     Removes all grouops from the collection.
        /// </summary>
        protected override void ClearItems() => throw new InvalidOperationException("Optional content groups cannot be removed.");

        /// <summary>
        ///     Removes the group at the specified index.
        /// </summary>
        /// <param name="index">The index of the group to remove.</param>
        protected override void RemoveItem(int index) => throw new InvalidOperationException("Optional content groups cannot be removed.");

        /// <summary>
        ///     Optional content groups modification state.
        /// </summary>
        private bool modificationsAllowed;

        /// <summary>
        ///     Collection of optional content groups and labels.
        /// </summary>
        private Dictionary<string, PdfOptionalContentGroup> optionalContentGroups;
    }
}
