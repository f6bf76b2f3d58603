using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// The RenditionAction class represents the action used to control the playing of multimedia content.
/// </summary>
internal class RenditionAction : Mivoza.Pdf.Actions.PdfAction
{
    internal RenditionAction()
        : this(new PdfCosDictionaryContainer())
    {
        // A new action is a /Rendition action with operation 0 and no /Next entry.
        CosAction[PdfNames.Type] = PdfNames.Action;

        CosAction[PdfNames.S] = PdfNames.Rendition;

        Rendition = new AspectFactory();

        Operation = 0;

        CosAction[PdfNames.Next] = null;
    }

    internal RenditionAction(PdfCosDictionary actionDictionary) : base(actionDictionary)
    {
        // /R is wrapped only if it is a dictionary; otherwise Rendition stays null.
        Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer cDic = actionDictionary[PdfNames.R] as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
        if (cDic != null)
        {
            rendition = new AspectFactory(cDic);
        }
    }

    /// <summary>
    /// Gets or sets the rendition to play.
    /// </summary>
    internal AspectFactory Rendition
    {
        get
        {
            return rendition;
        }
        set
        {
            // The field and the /R entry are updated together; null removes /R from the
            // dictionary.
            rendition = value;
            if (rendition != null)
            {
                CosAction[PdfNames.R] = rendition.ViewLine;
            }
            else
            {
                CosAction[PdfNames.R] = null;
            }
        }
    }

    /// <summary>
    /// Sets the screen annotation.
    /// </summary>
    internal PdfScreenAnnotation ScreenAnnotation
    {
        set
        {
            // The value must not be null, since its stub is read with no check.
            CosAction[PdfNames.AN] = value.DisposeToolbar;
        }
    }

    /// <summary>
    /// Gets or sets the operation to be performed when playing multimedia content.
    /// </summary>
    internal int Operation
    {
        get
        {
            // Returns 0 when /OP is absent.
            int result = CosAction.Allocate("/OP", 0);

            return result;
        }
        set
        {
            CosAction[PdfNames.OP] = new PdfCosNumber(value);
        }
    }

    protected AspectFactory rendition;
}
