/*
 * Declares the void callback delegates and a few internal enums. Every delegate except
 * PopClipHandler takes a PdfRenderingGraphicsState. The four path handlers also take a GraphicPath
 * and an isTextPath flag, and the fill, fill-and-stroke and clip variants add a PdfFillMode. The
 * image, shading, pattern and form XObject handlers pass the graphic object, COS dictionary or COS
 * stream together with the state.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;

// ReSharper disable SuggestVarOrType_BuiltInTypes

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void PopClipHandler();

    internal delegate void ImageHandler(GraphicImage img, PdfRenderingGraphicsState gs);

    internal enum CMapRangeKind { Single, Range, Table, MultipleValues }

    internal delegate void SaveStateHandler(PdfRenderingGraphicsState gs);

    internal delegate void FillStrokePathHandler(GraphicPath path, PdfRenderingGraphicsState gs, PdfFillMode fillMode, bool isTextPath);

    internal delegate void StrokePathHandler(GraphicPath path, PdfRenderingGraphicsState gs, bool isTextPath);

    /// <summary>
    /// There are 24 members with implicit values, running from Integer as 0 to String as 23, so
    /// inserting or reordering members changes the numbers that any stored value refers to.
    /// </summary>
    internal enum PdfTokenKind { Integer, Real, Reference, True, False, Trailer, Obj, EndObj, Null, Stream, EndStream, StartXref, Xref, Keyword, EndOfFile, Error, DictionaryStart, DictionaryEnd, ArrayStart, ArrayEnd, ProcedureStart, ProcedureEnd, Name, String }

    internal enum DomainEditor { lastVariable, valuesPosition, variableCache }

    internal enum FontProgramKind { TrueType, Type1, Cff, variableLength, Type3 }

    internal delegate void BlendModeHandler(PdfRenderingGraphicsState gs);

    internal delegate void RestoreStateHandler(PdfRenderingGraphicsState gs);

    internal delegate void ClipPathHandler(GraphicPath path, PdfRenderingGraphicsState gs, PdfFillMode fillMode, bool isTextPath);

    internal delegate void ShowTextHandler(PdfRenderingGraphicsState gs);

    internal delegate void PatternHandler(PdfCosDictionary cosPattern, PdfRenderingGraphicsState gs, bool isStroke);

    internal delegate void ShadingHandler(GraphicShading sh, PdfRenderingGraphicsState gs);

    internal delegate void FormXObjectHandler(PdfCosStream formXObject, PdfRenderingGraphicsState gs, bool isType3Glyph);

    internal delegate void FillPathHandler(GraphicPath path, PdfRenderingGraphicsState gs, PdfFillMode fillMode, bool isTextPath);

    internal delegate void SoftMaskHandler(PdfRenderingGraphicsState gs);
}
