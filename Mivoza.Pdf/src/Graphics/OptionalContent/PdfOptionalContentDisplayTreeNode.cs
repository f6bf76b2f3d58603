using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Represents in optional content groups tree display tree node.
    /// </summary>
    public class PdfOptionalContentDisplayTreeNode
    {
        /// <summary>
        ///     Initializes a new instance of the PdfOptionalContentDisplayTreeNode class that represetns optional content
        ///     group tree node.
        /// </summary>
        /// <param name="group">A PdfOptionalContentGroup instance that represents optional content group.</param>
        public PdfOptionalContentDisplayTreeNode(PdfOptionalContentGroup @group)
        {
            // Goes through the Group setter, so a null group throws ArgumentNullException here,
            // and the label is cleared.
            this.Group = group;
            // Redundant with the setter but keeps the rule explicit: a group node never carries a
            // label.
            this.label = null;
            // Children start empty so CreateCosArray can always read Count without a null check.
            this.nodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        /// <summary>
        ///     Initializes a new instance of the PdfOptionalContentDisplayTreeNode class that represetns optional content group
        ///     tree node that represents non-selectable text label.
        /// </summary>
        /// <param name="label">A string that represents text label.</param>
        public PdfOptionalContentDisplayTreeNode(string label)
        {
            // Goes through the Label setter, so a null label throws; an empty string is accepted.
            this.Label = label;
            // A label node has no group; CreateCosArray branches on group being null.
            this.group = null;
            this.nodes = new PdfOptionalContentDisplayTreeNodeCollection();
        }

        /// <summary>
        ///     Gets or sets text label of the node.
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
        public string Label
        {
            // Null whenever the node holds a group.
            get => this.label;
            set
            {
                // Null is rejected because a label node with a null label would leave neither a
                // group nor text to write.
                if (value == null)
                    throw new System.ArgumentNullException("Label");

                // Setting a label turns a group node into a label node while keeping its children.
                this.label = value;

                // Clear group field, because it will be concurrent with label

                this.group = null;
            }
        }

        /// <summary>
        ///     Gets or sets optional content group that represents node. If group is set, node label will be cleared.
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
        public PdfOptionalContentGroup Group
        {
            // Null whenever the node holds a label.
            get => this.group;
            set
            {
                // Null is rejected so a node always holds exactly one of group or label.
                if (value == null)
                    throw new System.ArgumentNullException("Group");

                // Setting a group turns a label node into a group node while keeping its children.
                this.group = value;

                // Clear text label, because it will be concurrent with group

                this.label = null;
            }
        }

        /// <summary>
        ///     Gets the collection of the child nodes.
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
        public PdfOptionalContentDisplayTreeNodeCollection Nodes
        {
            // Never null from the public constructors; the internal setter replaces the whole
            // collection when reading a stored tree.
            get => this.nodes;

            // Internal so only the parsing code can swap the collection; callers edit through Add
            // and Remove.
            internal set => this.nodes = value;
        }

        /// <summary>
        ///     Creates and returns <see cref="PdfCosArray">PdfCosArray</see> instance that represents the node or subtree.
        /// </summary>
        /// <returns>
        ///     <see cref="PdfCosArray">PdfCosArray</see> instance that represents the node or subtree.
        /// </returns>
        internal PdfCosArray CreateCosArray()
        {
            // Returns a wrapper array whose items the parent collection splices in, so one node
            // can yield one or two entries.
            var ret = new PdfCosArray();

            if (this.group != null)
            {
                // The group's dictionary object itself is written, so the Order array refers to
                // the same object listed in OCGs.
                ret.Add(this.group.SearchPartition);

                // Children follow the group as a sibling array: G1 with children G2, G3 gives
                // entries G1, [G2 G3].
                if (this.nodes.Count > 0)
                    ret.Add(this.nodes.CreateCosArray());
            }
            else
            {
                // A label with children is written as one nested array headed by the label: label
                // "3" with G3, G4 gives ["3" G3 G4].
                if (this.nodes.Count > 0)
                {
                    // The label must be the first element of this array; the reading code treats a
                    // leading string as the parent of the rest.
                    var tree = new PdfCosArray();
                    tree.Add(new PdfCosString(this.label));

                    // The children are flattened into the same array after the label, not nested a
                    // second level.
                    var temp = this.nodes.CreateCosArray();
                    for (var i = 0; i < temp.Length; i++)
                        tree.Add(temp[i]);

                    ret.Add(tree);
                }
                else
                    ret.Add(new PdfCosString(this.label));
            }

            // Always one entry for a label node; one or two entries for a group node.
            return ret;
        }

        /// <summary>
        /// Exactly one of label and group is non-null after any public constructor or setter.
        /// </summary>
        private string label;

        private PdfOptionalContentGroup group;

        private PdfOptionalContentDisplayTreeNodeCollection nodes;
    }
}
