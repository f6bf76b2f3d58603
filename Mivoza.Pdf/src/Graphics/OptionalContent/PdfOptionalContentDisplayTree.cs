using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Represents PDF optional content display tree
    /// </summary>
    public class PdfOptionalContentDisplayTree
    {
        /// <summary>
        ///     Initializes a new instance of the PdfOptionalContentDisplayTree class.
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
        public PdfOptionalContentDisplayTree()
        {
            // The tree starts empty; the internal constructor fills it from a stored Order array
            // after this runs.
            this.nodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="T:Mivoza.Pdf.Graphics.OptionalContent.PdfOptionalContentDisplayTree">PdfOptionalContentDisplayTree</see> class.
        /// </summary>
        /// <param name="nodeArray">The collection of optional content groups tree nodes.</param>
        /// <param name="optionalContentGroups">The collection of optional content groups.</param>
        internal PdfOptionalContentDisplayTree(PdfCosArray nodeArray, PdfOptionalContentGroupList optionalContentGroups)
            : this()
        {
            // Holds the last node built from a group or a string, so a following array becomes its
            // children; it is never reset, so an array after two arrays still attaches to that
            // same node.
            PdfOptionalContentDisplayTreeNode tree = null;

            // Entries that are neither a known group dictionary, a string nor an array are skipped
            // without a node.
            for (var i = 0; i < nodeArray.Length; ++i)
            {
                // First try to read node as dictionary

                var ocgdict = nodeArray[i] as PdfCosDictionaryContainer;
                if (ocgdict != null)
                {
                    // Lookup is by object identity in the group list's array, so a dictionary not
                    // listed among the groups gives null and the entry is dropped.
                    var ocg = optionalContentGroups.GetOptionalContentGroupForCosObject(ocgdict);
                    if (ocg != null)
                    {
                        // A group entry becomes a top-level node of its own.
                        tree = new PdfOptionalContentDisplayTreeNode(ocg);
                        this.nodes.Add(tree);
                    }
                }

                // Then try to read it as string

                var label = nodeArray[i] as PdfCosString;
                if (label != null)
                {
                    // A string at the root becomes a label node; its children come only from an
                    // array that follows it.
                    tree = new PdfOptionalContentDisplayTreeNode(label.Value);
                    this.nodes.Add(tree);
                }

                var nodearray = nodeArray[i] as PdfCosArray;
                if (nodearray != null)
                {
                    // An array directly after a group or label replaces that node's children, so
                    // [G1 [G2 G3]] makes G2 and G3 children of G1.
                    if (tree != null)
                        // Build tree node collection if previous element was optional content group or string
                        tree.Nodes = new PdfOptionalContentDisplayTreeNodeCollection(nodearray, optionalContentGroups);
                    else
                    {
                        // Build root tree node collection if previous element was root tree node collection
                        var root = new PdfOptionalContentDisplayTreeNodeCollection(nodearray, optionalContentGroups);
                        // An array with no preceding node contributes every node it parsed.
                        for (var j = 0; j < root.Count; ++j)
                            this.nodes.Add(root[j]);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the collection of nodes in the display tree.
        /// </summary>
        public PdfOptionalContentDisplayTreeNodeCollection Nodes => this.nodes;

        /// <summary>
        ///     Updates the data in the repository.
        /// </summary>
        /// <returns>
        ///     Returns <see cref="T:Mivoza.Pdf.Core.Cos.PdfCosArray">PdfCosArray</see> instance that represents the processed
        ///     data.
        /// </returns>
        internal PdfCosArray UpdateRegistry() => this.nodes.CreateCosArray();

        /// <summary>
        /// Assigned once in the constructor; the public Nodes getter hands out this same collection
        /// for direct editing.
        /// </summary>
        private PdfOptionalContentDisplayTreeNodeCollection nodes;
    }
}
