using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Represents PDF optional content properties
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
    public class PdfOptionalContentProperties
    {
        /// <summary>
        ///     Initializes a new instance of the PdfOptionalContentProperties class.
        /// </summary>
        public PdfOptionalContentProperties()
        {
            // The wrapper dictionary lets the properties be written as an indirect object.
            this.cosdict = new PdfCosDictionaryContainer();

            this.ocgs = new PdfOptionalContentGroupList();

            // The group list's array is stored itself, so adding groups updates the written OCGs
            // entry.
            this.cosdict[PdfNames.OCGs] = this.ocgs.CosOCGArray;

            var config = new PdfCosDictionary();
            // Gives the default configuration a fixed name.
            config[PdfNames.Name] = new PdfCosString("MIVOZA.PDF:OptionalContent");

            this.ocgon = new PdfOptionalContentGroupList();
            // Each list's array sits directly in the config, so changes to the list appear in the
            // output.
            config[PdfNames.ON] = this.ocgon.CosOCGArray;

            this.ocgoff = new PdfOptionalContentGroupList();
            config[PdfNames.OFF] = this.ocgoff.CosOCGArray;

            this.lockedOCG = new PdfOptionalContentGroupList();
            config[PdfNames.Locked] = this.lockedOCG.CosOCGArray;

            // The D entry holds the default configuration a reader applies on open.
            this.cosdict[PdfNames.D] = config;

            // A new document starts with an empty display tree.
            this.displayTree = new PdfOptionalContentDisplayTree();
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentProperties class.
        /// </summary>
        /// <param name="cosdict">PdfCosDictionary object that represents PDF optional content properties embedded in document</param>
        internal PdfOptionalContentProperties(PdfCosDictionary cosdict)
        {
            this.cosdict = cosdict;

            // Reading the groups may add an empty OCGs array to the dictionary.
            this.ocgs = new PdfOptionalContentGroupList(cosdict);

            // A missing or non-dictionary D entry is replaced by an empty one.
            var config = cosdict[PdfNames.D] as PdfCosDictionary;
            if (config == null)
            {
                config = new PdfCosDictionary();
                cosdict[PdfNames.D] = config;
            }

            // OCG should be treated as ON if neither the ON nor OFF array in the OCProperties.D dictionary includes this OCG

            var allocateON = false;

            // A missing ON array sets allocateON, so every group not in the OFF array is marked On below.
            var ontemp = config[PdfNames.ON] as PdfCosArray;
            if (ontemp == null)
            {
                ontemp = new PdfCosArray();
                config[PdfNames.ON] = ontemp;

                allocateON = true;
            }

            // These lists are built empty then given the stored array, so the loop below must not
            // add groups the array already holds.
            this.ocgon = new PdfOptionalContentGroupList();
            // Must be assigned before the loop, because Add checks this array for an existing
            // entry.
            this.ocgon.CosOCGArray = ontemp;

            var offtemp = config[PdfNames.OFF] as PdfCosArray;
            if (offtemp == null)
            {
                offtemp = new PdfCosArray();
                config[PdfNames.OFF] = offtemp;
            }

            this.ocgoff = new PdfOptionalContentGroupList();
            this.ocgoff.CosOCGArray = offtemp;

            // A missing Locked array is created empty.
            var locked = config[PdfNames.Locked] as PdfCosArray;
            if (locked == null)
            {
                locked = new PdfCosArray();
                config[PdfNames.Locked] = locked;
            }

            this.lockedOCG = new PdfOptionalContentGroupList();
            this.lockedOCG.CosOCGArray = locked;

            // For each OCG in OCGs check if it has corresponding OC state

            for (var i = 0; i < this.ocgs.Count; i++)
            {
                // A group listed in neither array keeps DefaultState None unless ON was missing.
                if ((ontemp.IndexOf(this.ocgs[i].SearchPartition) != -1) || (allocateON && offtemp.IndexOf(this.ocgs[i].SearchPartition) == -1))
                {
                    // OCG should be shown by default

                    this.ocgs[i].DefaultState = PdfOptionalContentGroupDefaultState.On;
                    // Add skips the array insert when the dictionary is already there, so the
                    // stored array is not given a duplicate.
                    this.ocgon.Add(this.ocgs[i]);
                }

                // A group in both arrays ends up Off, because this check runs after the ON check.
                if (offtemp.IndexOf(this.ocgs[i].SearchPartition) != -1)
                {
                    // OCG should be hidden by default

                    this.ocgs[i].DefaultState = PdfOptionalContentGroupDefaultState.Off;
                    // Added to the list only; the dictionary is already in the OFF array.
                    this.ocgoff.Add(this.ocgs[i]);
                }

                if (locked.IndexOf(this.ocgs[i].SearchPartition) != -1)
                {
                    // Mark OCG as locked

                    this.ocgs[i].Locked = true;
                    // Added to the list only; the dictionary is already in the Locked array.
                    this.lockedOCG.Add(this.ocgs[i]);
                }
            }

            // Get Order entry from properties.D dictionary

            var order = config[PdfNames.Order] as PdfCosArray;
            // A missing Order array is created empty, giving an empty display tree.
            if (order == null)
            {
                order = new PdfCosArray();
                config[PdfNames.Order] = order;
            }

            // Tree nodes are matched against the document groups by object identity.
            this.displayTree = new PdfOptionalContentDisplayTree(order, this.ocgs);
        }

        /// <summary>
        ///     Gets or sets underlying <see cref="PdfCosDictionary">PdfCosDictionary</see> instance that represents PDF optional
        ///     content properties.
        /// </summary>
        internal PdfCosDictionary CopyStream
        {
            // Replacing it does not rebuild the lists or the display tree.
            get => this.cosdict;
            set => this.cosdict = value;
        }

        /// <summary>
        ///     Represents optional content groups in document catalog optional content properties dictionary.
        /// </summary>
        internal PdfOptionalContentGroupList CopyAction => this.ocgs;

        /// <summary>
        /// The list of groups that are On by default, sharing the config's ON array.
        /// </summary>
        internal PdfOptionalContentGroupList SplitControl => this.ocgon;

        /// <summary>
        /// The list of groups that are Off by default, sharing the config's OFF array.
        /// </summary>
        internal PdfOptionalContentGroupList QuoteResource => this.ocgoff;

        /// <summary>
        /// The list of locked groups, sharing the config's Locked array.
        /// </summary>
        internal PdfOptionalContentGroupList SplitQueue => this.lockedOCG;

        /// <summary>
        ///     Gets PDF optional content display tree.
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
        public PdfOptionalContentDisplayTree DisplayTree => this.displayTree;

        private PdfCosDictionary cosdict;

        private PdfOptionalContentGroupList ocgs;

        private PdfOptionalContentGroupList ocgon;

        private PdfOptionalContentGroupList ocgoff;

        private PdfOptionalContentGroupList lockedOCG;

        private PdfOptionalContentDisplayTree displayTree;
    }
}
