using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    ///     Represents optional content group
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
    public class PdfOptionalContentGroup
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentGroup class.
        /// </summary>
        public PdfOptionalContentGroup()
        {
            // Each new group gets a unique resource name from a GUID in 32-digit form, e.g. /OCG_
            // followed by 32 hex digits, so two groups never share a name in a resources
            // dictionary.
            this.id = $@"/OCG_{System.Guid.NewGuid():N}";
            // The wrapper dictionary is used so the group can be written as an indirect object and
            // referenced by identity.
            this.cosdict = new PdfCosDictionaryContainer();
            // Type /OCG is set at once so the dictionary is valid even if no other entry is set.
            this.cosdict[PdfNames.Type] = PdfNames.OCG;
            // New groups start shown and not locked.
            this.state = PdfOptionalContentGroupDefaultState.On;
            this.locked = false;
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     PdfOptionalContentGroup class.
        /// </summary>
        /// <param name="cosdict">
        ///     PdfCosDictionary object that represents PDF optional content group embedded in document
        /// </param>
        internal PdfOptionalContentGroup(PdfCosDictionary cosdict)
        {
            // Groups read from a file keep their dictionary but have no resource name until one is
            // assigned.
            this.cosdict = cosdict;
            // None until the properties constructor finds the group in the ON or OFF array.
            this.state = PdfOptionalContentGroupDefaultState.None;
        }

        /// <summary>
        ///     Gets or sets underlying <see cref="PdfCosDictionary">PdfCosDictionary</see> instance that represents PDF optional
        ///     content group.
        /// </summary>
        internal PdfCosDictionary SearchPartition
        {
            // This dictionary object is the identity used by every list and the Order array to
            // find the group.
            get => this.cosdict;
            // Replacing it detaches the group from lists that hold the old object.
            set => this.cosdict = value;
        }

        /// <summary>
        ///     Represents label of entry in the OCG dictionary associated with the OCG object used in BDC operator in content
        ///     stream.
        /// </summary>
        internal string UpdateAspect
        {
            // The name written before BDC in a content stream; null for groups read from a file
            // until set.
            get => this.id;
            set => this.id = value;
        }

        /// <summary>
        ///     Gets or sets the name of the optional content group.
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
        public string Name
        {
            // Returns null when the dictionary has no /Name entry.
            get => this.cosdict.SelectSolution("/Name", null);
            set
            {
                // Empty and null names both throw, since a layer panel entry needs text to show.
                if (string.IsNullOrEmpty(value))
                    throw new System.ArgumentNullException("Name");

                // Stored as a string object, not a name.
                this.cosdict[PdfNames.Name] = new PdfCosString(value);
            }
        }

        /// <summary>
        ///     Gets or sets the default state of the optional content group.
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
        public PdfOptionalContentGroupDefaultState DefaultState
        {
            // Kept only on this object; writing it into the ON and OFF arrays happens outside this
            // class.
            get => this.state;
            set => this.state = value;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether user can change optional content group visibility state via user interface.
        ///     Locked optional content group should not change visibility state and should not be exported to PDF via
        ///     PrintedAsVisible optional content group print state.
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
        public bool Locked
        {
            // Kept only on this object; the document's Locked array is filled outside this class.
            get => this.locked;
            set => this.locked = value;
        }

        /// <summary>
        ///     Gets or sets PDF optional content group visibility state.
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
        public PdfOptionalContentGroupVisibilityState VisibilityState
        {
            get
            {
                // Default visibility state is VisibleWhenOn.

                var state = PdfOptionalContentGroupVisibilityState.VisibleWhenOn;

                // A missing or non-dictionary /Usage means the default state.
                if (this.cosdict[PdfNames.Usage] is PdfCosDictionary usage)
                {
                    if (usage[PdfNames.View] is PdfCosDictionary view)
                    {
                        // Compared with the leading slash because the value is read as a name
                        // text.
                        var viewstate = view.SelectSolution("/ViewState", "");
                        // Any other value, or a missing entry, leaves the default VisibleWhenOn.
                        if (viewstate == "/ON")
                            state = PdfOptionalContentGroupVisibilityState.AlwaysVisible;
                        else if (viewstate == "/OFF")
                            state = PdfOptionalContentGroupVisibilityState.NeverVisible;
                    }
                }

                return state;
            }

            set
            {
                // Writing the current value changes nothing, so no empty /Usage dictionary is
                // created.
                if (value != this.VisibilityState)
                {
                    var usage = this.cosdict[PdfNames.Usage] as PdfCosDictionary;
                    // /Usage is created only for a value that needs a /View entry.
                    if (usage == null)
                    {
                        if ((value == PdfOptionalContentGroupVisibilityState.AlwaysVisible) || (value == PdfOptionalContentGroupVisibilityState.NeverVisible))
                        {
                            usage = new PdfCosDictionary();
                            this.cosdict[PdfNames.Usage] = usage;
                        }
                    }

                    // Reset to default removes /View but leaves /Usage even if it becomes empty.
                    if (value == PdfOptionalContentGroupVisibilityState.VisibleWhenOn)
                    {
                        // Usage is non-null here: the value differs from the current one, so the
                        // current one is not the default and /Usage must exist.
                        usage[PdfNames.View] = null;
                        return;
                    }

                    // An existing /View dictionary is reused so other entries in it survive.
                    var view = usage[PdfNames.View] as PdfCosDictionary;
                    if (view == null)
                    {
                        view = new PdfCosDictionary();
                        usage[PdfNames.View] = view;
                    }

                    // AlwaysVisible writes /ON; NeverVisible writes /OFF.
                    view[PdfNames.ViewState] = (value == PdfOptionalContentGroupVisibilityState.AlwaysVisible) ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }

        /// <summary>
        ///     Gets or sets PDF optional content group print state.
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
        public PdfOptionalContentGroupPrintState PrintState
        {
            get
            {
                // Default print state is PrintWhenVisible.

                var state = PdfOptionalContentGroupPrintState.PrintWhenVisible;

                // A missing or non-dictionary /Usage means the default state.
                if (this.cosdict[PdfNames.Usage] is PdfCosDictionary usage)
                {
                    if (usage[PdfNames.Print] is PdfCosDictionary print)
                    {
                        // Compared with the leading slash because the value is read as a name
                        // text.
                        var printstate = print.SelectSolution("/PrintState", "");
                        // Any other value, or a missing entry, leaves the default
                        // PrintWhenVisible.
                        if (printstate == "/ON")
                            state = PdfOptionalContentGroupPrintState.AlwaysPrint;
                        else if (printstate == "/OFF")
                            state = PdfOptionalContentGroupPrintState.NeverPrint;
                    }
                }

                return state;
            }

            set
            {
                // Writing the current value changes nothing, so no empty /Usage dictionary is
                // created.
                if (value != this.PrintState)
                {
                    var usage = this.cosdict[PdfNames.Usage] as PdfCosDictionary;
                    // /Usage is created only for a value that needs a /Print entry.
                    if (usage == null)
                    {
                        if ((value == PdfOptionalContentGroupPrintState.AlwaysPrint) || (value == PdfOptionalContentGroupPrintState.NeverPrint))
                        {
                            usage = new PdfCosDictionary();
                            this.cosdict[PdfNames.Usage] = usage;
                        }
                    }

                    // Reset to default removes /Print but leaves /Usage even if it becomes empty.
                    if (value == PdfOptionalContentGroupPrintState.PrintWhenVisible)
                    {
                        // Usage is non-null here: the value differs from the current one, so the
                        // current one is not the default and /Usage must exist.
                        usage[PdfNames.Print] = null;
                        return;
                    }

                    // An existing /Print dictionary is reused so other entries in it survive.
                    var print = usage[PdfNames.Print] as PdfCosDictionary;
                    if (print == null)
                    {
                        print = new PdfCosDictionary();
                        usage[PdfNames.Print] = print;
                    }

                    // AlwaysPrint writes /ON; NeverPrint writes /OFF.
                    print[PdfNames.PrintState] = (value == PdfOptionalContentGroupPrintState.AlwaysPrint) ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }

        /// <summary>
        ///     Gets or sets PDF optional content group export state.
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
        public PdfOptionalContentGroupExportState ExportState
        {
            get
            {
                // Default export state is ExportWhenVisible.

                var state = PdfOptionalContentGroupExportState.ExportWhenVisible;

                // A missing or non-dictionary /Usage means the default state.
                if (this.cosdict[PdfNames.Usage] is PdfCosDictionary usage)
                {
                    if (usage[PdfNames.Export] is PdfCosDictionary export)
                    {
                        // Compared with the leading slash because the value is read as a name
                        // text.
                        var exportstate = export.SelectSolution("/ExportState", "");
                        // Any other value, or a missing entry, leaves the default
                        // ExportWhenVisible.
                        if (exportstate == "/ON")
                            state = PdfOptionalContentGroupExportState.AlwaysExport;
                        else if (exportstate == "/OFF")
                            state = PdfOptionalContentGroupExportState.NeverExport;
                    }
                }

                return state;
            }

            set
            {
                // Writing the current value changes nothing, so no empty /Usage dictionary is
                // created.
                if (value != this.ExportState)
                {
                    var usage = this.cosdict[PdfNames.Usage] as PdfCosDictionary;
                    // /Usage is created only for a value that needs an /Export entry.
                    if (usage == null)
                    {
                        if ((value == PdfOptionalContentGroupExportState.AlwaysExport) || (value == PdfOptionalContentGroupExportState.NeverExport))
                        {
                            usage = new PdfCosDictionary();
                            this.cosdict[PdfNames.Usage] = usage;
                        }
                    }

                    // Reset to default removes /Export but leaves /Usage even if it becomes empty.
                    if (value == PdfOptionalContentGroupExportState.ExportWhenVisible)
                    {
                        // Usage is non-null here: the value differs from the current one, so the
                        // current one is not the default and /Usage must exist.
                        usage[PdfNames.Export] = null;
                        return;
                    }

                    // An existing /Export dictionary is reused so other entries in it survive.
                    var export = usage[PdfNames.Export] as PdfCosDictionary;
                    if (export == null)
                    {
                        export = new PdfCosDictionary();
                        usage[PdfNames.Export] = export;
                    }

                    // AlwaysExport writes /ON; NeverExport writes /OFF.
                    export[PdfNames.ExportState] = (value == PdfOptionalContentGroupExportState.AlwaysExport) ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }

        /// <summary>
        /// Holds every persisted property; Name, VisibilityState, PrintState and ExportState read
        /// and write it directly.
        /// </summary>
        private PdfCosDictionary cosdict;

        private string id;

        /// <summary>
        /// The default state and the locked flag are not stored in the dictionary.
        /// </summary>
        private PdfOptionalContentGroupDefaultState state;

        private bool locked;
    }
}
