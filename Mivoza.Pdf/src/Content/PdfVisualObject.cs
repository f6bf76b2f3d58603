/*
 * Base for objects taken from a content stream, holding the owning container, a type tag that
 * subclass constructors may set, the transformation matrix, graphics state, marked-content
 * identifier and optional content group. Subclasses override VisualBounds; the base returns a
 * default rectangle. StructureElement is resolved on first read by walking up to the page, looking
 * up the owner's entry in the document's structure parent tree, and mapping the resulting
 * dictionary to an existing structure element, which is then cached.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Content;

public abstract class PdfVisualObject
{
    protected PdfContentStreamContainer? owner;
    protected PdfVisualObjectType type;
    private PdfMatrix ctm;
    private PdfVisualObjectGraphicsState? graphicsState;
    private int markedContentIdentifier;
    private PdfStructureElement? structureElement;
    private PdfOptionalContentGroup? optionalContentGroup;

    internal PdfVisualObject(PdfContentStreamContainer container)
    {
        owner = container;
        // -1 means no marked-content identifier, so StructureElement cannot pick an entry from an
        // array result.
        markedContentIdentifier = -1;
    }

    public PdfVisualObjectType Type => type;

    public PdfMatrix CTM
    {
        get => ctm;
        internal set => ctm = value;
    }

    public virtual PdfVisualRectangle VisualBounds => new();

    public PdfVisualObjectGraphicsState? GraphicsState
    {
        get => graphicsState;
        internal set => graphicsState = value;
    }

    public int MarkedContentIdentifier
    {
        get => markedContentIdentifier;
        internal set => markedContentIdentifier = value;
    }

    public PdfStructureElement? StructureElement
    {
        get
        {
            // Only a non-null result is cached, so a lookup that finds nothing is repeated on
            // every read.
            if (structureElement == null)
            {
                PdfContentStreamContainer? pdfContentStreamContainer = owner;
                // Follows ToggleSelection up to the outermost container, which must be a PdfPage
                // with a Document for the next lines to succeed.
                while (pdfContentStreamContainer!.ToggleSelection != null)
                {
                    pdfContentStreamContainer = pdfContentStreamContainer.ToggleSelection;
                }

                PdfPage? pdfPage = pdfContentStreamContainer as PdfPage;
                PdfStructureTree? structureTree = pdfPage!.Document!.StructureTree;
                if (structureTree != null)
                {
                    // The key is read from the direct owner, not the outermost container, so each
                    // nested container uses its own entry; -1 skips the lookup entirely.
                    int extractDeployment = owner!.ExtractDeployment;
                    PdfTreeResourceRegistry? splitQueue = structureTree.ParentTree;
                    if (splitQueue != null && extractDeployment != -1)
                    {
                        PdfCosObject cosObject = splitQueue.GetTreeResource(extractDeployment);
                        PdfCosDictionary? pdfCosDictionary = cosObject as PdfCosDictionary;
                        PdfCosArray? pdfCosArray = cosObject as PdfCosArray;

                        // An array result is indexed by the marked-content identifier, so
                        // identifier 2 picks the third element; an out-of-range identifier leaves
                        // the dictionary null.
                        if (pdfCosArray != null && markedContentIdentifier >= 0 && markedContentIdentifier < pdfCosArray.Length)
                        {
                            pdfCosDictionary = pdfCosArray[markedContentIdentifier] as PdfCosDictionary;
                        }

                        if (pdfCosDictionary != null)
                        {
                            // SortPath maps structure dictionaries to elements already built; a
                            // missing key leaves the field null.
                            pdfPage.Document.SortPath.TryGetValue(pdfCosDictionary, out structureElement);
                        }
                    }
                }
            }

            return structureElement;
        }
    }

    public PdfOptionalContentGroup? OptionalContentGroup
    {
        get => optionalContentGroup;
        internal set => optionalContentGroup = value;
    }
}
