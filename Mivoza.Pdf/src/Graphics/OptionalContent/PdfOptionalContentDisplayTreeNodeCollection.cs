using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Represents collection of optional content group tree nodes.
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
    public class PdfOptionalContentDisplayTreeNodeCollection : Collection<PdfOptionalContentDisplayTreeNode>
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentDisplayTreeNodeCollection
        ///     class.
        /// </summary>
        public PdfOptionalContentDisplayTreeNodeCollection()
        {
            // Just default constructor.
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentDisplayTreeNodeCollection
        ///     class.
        /// </summary>
        /// <param name="nodeArray">The collection of optional content group tree nodes.</param>
        /// <param name="optionalContentGroups">The collection of optional content groups.</param>
        internal PdfOptionalContentDisplayTreeNodeCollection(PdfCosArray nodeArray,
            PdfOptionalContentGroupList optionalContentGroups)
        {
            // Target for new nodes; switched to a label node's children when the array starts with
            // a string.
            var nodecoll = this;
            // Last node built, so a following array becomes its children.
            PdfOptionalContentDisplayTreeNode tree = null;

            // Recurses once per nested array, so depth follows the stored nesting.
            for (var i = 0; i < nodeArray.Length; ++i)
            {
                // First try to read node as dictionary

                var ocgdict = nodeArray[i] as PdfCosDictionaryContainer;
                if (ocgdict != null)
                {
                    // Groups not found in the document's group list are skipped.
                    var ocg = optionalContentGroups.GetOptionalContentGroupForCosObject(ocgdict);
                    if (ocg != null)
                    {
                        tree = new PdfOptionalContentDisplayTreeNode(ocg);
                        // Added to the current target, which may be the leading label's children
                        // rather than this collection.
                        nodecoll.Add(tree);
                    }
                }

                // Then try to read it as string

                var label = nodeArray[i] as PdfCosString;
                if (label != null)
                {
                    // A string elsewhere than position 0 is added as a sibling and does not
                    // redirect later entries.
                    tree = new PdfOptionalContentDisplayTreeNode(label.Value);
                    nodecoll.Add(tree);

                    // Move cursor to new node if it is first element in nodearray, it follows PDF specification requirements.

                    if (i == 0)
                        nodecoll = tree.Nodes;
                }

                // Set children for previously created node

                var nodearray = nodeArray[i] as PdfCosArray;
                // A nested array replaces the children of the last node built, even if that node
                // was added under a leading label.
                if (nodearray != null)
                {
                    // An array with no earlier node in this array is dropped.
                    if (tree != null)
                        tree.Nodes = new PdfOptionalContentDisplayTreeNodeCollection(nodearray, optionalContentGroups);
                }
            }
        }

        /// <summary>
        ///     Insert the node into the collection at the specified index.
        /// </summary>
        /// <param name="index">The index to insert node into.</param>
        /// <param name="newItem">A node to be inserting into collection.</param>
        protected override void InsertItem(int index, PdfOptionalContentDisplayTreeNode newItem)
        {
            // Duplicate references are ignored silently, so adding the same node twice keeps one
            // copy and Count does not change.
            if (this.IndexOf(newItem) == -1)
                base.InsertItem(index, newItem);
        }

        /// <summary>
        ///     Sets the value of the node at the specified index.
        /// </summary>
        /// <param name="index">The index of the node to set at.</param>
        /// <param name="newItem">The node to set.</param>
        protected override void SetItem(int index, PdfOptionalContentDisplayTreeNode newItem) => base.SetItem(index, newItem);

        /// <summary>
        ///     Removes the node at the specified index.
        /// </summary>
        /// <param name="index">The index of the node to remove.</param>
        protected override void RemoveItem(int index) => base.RemoveItem(index);

        /// <summary>
        ///     Removes all grouops from the collection.
        /// </summary>
        protected override void ClearItems() => base.ClearItems();

        /// <summary>
        ///     Creates and returns an instance of PdfCosArray that represents collection of nodes placed in the collection.
        /// </summary>
        /// <returns>
        ///     An instance of PdfCosArray that represents collection of nodes placed in the collection.
        /// </returns>
        internal PdfCosArray CreateCosArray()
        {
            // Each node may contribute one or two entries, so they are copied flat into one array.
            var ret = new PdfCosArray();

            for (var i = 0; i < this.Count; i++)
            {
                var temp = this[i].CreateCosArray();
                for (var j = 0; j < temp.Length; j++)
                    ret.Add(temp[j]);
            }

            // An empty collection yields an empty array.
            return ret;
        }
    }
}
