/*
 * Builds and maintains a PDF rubber stamp annotation whose settings live as entries in the
 * DisposeToolbar dictionary. A new stamp is seeded as Draft with a unit Rect and red color. The
 * StampName, Opacity, HideServer and Color setters feed DeployNode, which regenerates the normal
 * appearance: the upper-cased name is drawn as a Helvetica Bold form XObject, then placed inside a
 * rounded border in a stream sized from the rectangle and rotation. Opacity and HideServer
 * changes, and StampName changes to a name PdfRubberStampAnnotationName.RebuildControl accepts,
 * trigger a rebuild. A Color change always rebuilds, whatever the name.
 */
namespace Mivoza.Pdf.Annotations
{
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Filters;
    using Mivoza.Pdf.Graphics;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    ///   Represents the rubber stamp annotation.
    /// </summary>
    public class PdfRubberStampAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="PdfRubberStampAnnotation" /> class.
        /// </summary>
        public PdfRubberStampAnnotation()
            : base()
        {
            // These defaults make a new stamp usable without further setup: the Draft name, a 1 by
            // 1 rectangle at the origin, and C = [1 0 0], which the Color getter reads back as RGB
            // 255,0,0.
            DisposeToolbar[PdfNames.Subtype]  = PdfNames.Stamp;
            DisposeToolbar[PdfNames.Name]     = PdfNames.Draft;
            DisposeToolbar[PdfNames.Rect]     = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            DisposeToolbar[PdfNames.C]        = new PdfCosArray(new double[] { 1, 0, 0 });

            annotationType = PdfAnnotationType.RubberStamp;
        }

        /// <summary>
        /// This wraps a dictionary read from a document and keeps its entries, including any
        /// existing AP, as found; this constructor does not call DeployNode.
        /// </summary>
        internal PdfRubberStampAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.RubberStamp;
        }

        /// <summary>
        ///   Gets or sets the name of the rubber stamp.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException">value cannot be null or empty.</exception>
        public string StampName
        {
            get
            {
                // Substring(1) drops the leading slash of the stored name token, so "/Draft" reads
                // back as "Draft"; the "/" argument becomes an empty string after that step.
                return PdfSyntaxHelper.UnescapeName(DisposeToolbar.SelectSolution("/Name", "/").Substring(1));
            }
            set
            {
                // An empty string is rejected as well as null, and both raise
                // ArgumentNullException.
                if (value == null || value == "")
                {
                    throw new System.ArgumentNullException ( "StampName cannot be null or empty." ) ;
                }

                // Setting the current name again does nothing, so no appearance is rebuilt.
                if (value != this.StampName)
                {
                    // RebuildControl matches its constants exactly and case-sensitively, so
                    // "draft" is handled as a custom name.
                    if (PdfRubberStampAnnotationName.RebuildControl ( value ) )
                    {
                        // Only the standard names get a generated appearance. A custom name is
                        // stored through EscapeName and its existing appearance is left as it
                        // is.
                        this.DisposeToolbar[PdfNames.Name] = PdfNames.GetMatchingName("/" + value);
                        this.DeployNode();
                    }
                    else
                    {
                        // Not a standard name.
                        this.DisposeToolbar[PdfNames.Name] = PdfNames.GetMatchingName("/" + PdfSyntaxHelper.EscapeName(value));
                    }
                }
            }
        } // property StampName

        /// <summary>Gets or sets the opacity of the annotation appearance stream.</summary>
        /// <value>Value is a floating point number in the range 0.0 to 1.0, where 0.0 represents a fully transparent appearance stream, and 1.0 a fully opaque one.</value>
        /// <exception cref="T:System.ArgumentOutOfRangeException">value must be in range 0 to 1.</exception>
        public override double Opacity
        {
            get
            {
                return base.Opacity;
            }

            set
            {
                // An equal value skips both the base setter and the rebuild.
                if (base.Opacity != value)
                {
                    base.Opacity = value;
                    // Only standard stamps are redrawn so that the new opacity reaches the
                    // ExtGState; a custom stamp's appearance is left untouched.
                    if (PdfRubberStampAnnotationName.RebuildControl ( this.StampName ) )
                    {
                        this.DeployNode ( ) ;
                    }
                }
            }
        }

        /// <summary>
        ///   Gets or sets the color of the rubber stamp.
        /// <para>
        ///   Stamp color can be null, a gray, RGB or CMYK color. Default color is red.
        /// </para>
        /// </summary>
        public PdfColor Color
        {
            get
            {
                PdfColor color = null ;
                // A missing or non-array C entry makes the getter return null.
                PdfCosArray colorArray = this.DisposeToolbar [ PdfNames.C ] as PdfCosArray ;

                if (colorArray != null)
                {
                    double[] colorValues = colorArray.ReplaceContext ( ) ;

                    // The component count picks the color type: 1 gives gray, 3 gives RGB and 4
                    // gives CMYK; any other length returns null.
                    switch (colorValues.Length)
                    {
                        case 1 :
                            color = new PdfGrayColor ( colorValues [ 0 ] ) ;
                            break ;

                        case 3 :
                            // RGB components are scaled to bytes with rounding: 0.5 becomes 255.0
                            // * 0.5 + 0.5 = 128.
                            color = new PdfRgbColor ( ( byte ) (255.0 * colorValues [ 0 ] + 0.5) , ( byte ) (255.0 * colorValues [ 1 ] + 0.5) , ( byte ) (255.0 * colorValues [ 2 ] + 0.5) ) ;
                            break ;

                        case 4 :
                            color = new PdfCmykColor ( colorValues [ 0 ] , colorValues [ 1 ] , colorValues [ 2 ] , colorValues [ 3 ] ) ;
                            break ;
                    }
                }

                return color ;
            }

            set
            {
                if (value != null)
                {
                    // Any other color space is rejected before anything is written.
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                    {
                        throw new System.ArgumentOutOfRangeException ( "Color", "Color must be Gray, RGB or CMYK." ) ;
                    }

                    // The color's ShowServer values become the C array, which the getter decodes
                    // again by its length.
                    double[] ctm = value.ShowServer ;
                    this.DisposeToolbar [ PdfNames.C ] = new PdfCosArray ( ctm ) ;
                }
                else
                {
                    // A null color clears C; DeployNode then writes no colors, border or text into
                    // the stream.
                    this.DisposeToolbar [ PdfNames.C ] = null ;
                }

                // The appearance is rebuilt here even for a custom stamp name.
                this.DeployNode ( ) ;
            }
        }

        internal override PdfStandardRectangle HideServer
        {
            get
            {
                return base.HideServer;
            }
            set
            {
                // The rectangle drives BBox, so standard stamps are redrawn after the base setter
                // stores it.
                base.HideServer = value;
                if (PdfRubberStampAnnotationName.RebuildControl(this.StampName))
                {
                    this.DeployNode();
                }
            }
        }

        internal override void DeployNode()
        {
            this.isStandardAppearance = true;

            string stampName = this.StampName ?? " ";

            // Stamps are drawn in capitals, so ForComment becomes FORCOMMENT.
            string stampText = stampName.ToUpper ( ) ;

            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);
            // The text form is sized from font.DeployClient(stampText) and the font size, and the
            // text is then centred on that form's midpoint.
            PdfFormXObject stampDrawing = new PdfFormXObject(font.DeployClient(stampText), font.Size);

            PdfStringAppearanceOptions appearanceOptions = new PdfStringAppearanceOptions();
            appearanceOptions.Font = font;
            appearanceOptions.Brush = new PdfBrush(this.Color);

            PdfStringLayoutOptions layoutOptions = new PdfStringLayoutOptions();
            layoutOptions.X = stampDrawing.Width / 2;
            layoutOptions.Y = stampDrawing.Height / 2;
            layoutOptions.HorizontalAlign = PdfStringHorizontalAlign.Center;
            layoutOptions.VerticalAlign = PdfStringVerticalAlign.Middle;

            stampDrawing.Graphics.DrawString(stampText, appearanceOptions, layoutOptions);
            // The text form is completed before its stream is referenced as the /StampText
            // resource.
            stampDrawing.Graphics.CompressAndClose();

            PdfCosStream appearanceStream = new PdfCosStream();
            appearanceStream [ PdfNames.Type ] = PdfNames.XObject ;
            appearanceStream [ PdfNames.Subtype ] = PdfNames.Form ;
            appearanceStream [ PdfNames.FormType ] = new PdfCosNumber ( 1 ) ;

            PdfCosDictionary xObjects = new PdfCosDictionary ( ) ;
            // This resource name must match the one DrawImage uses further down.
            xObjects [ "/StampText" ] = stampDrawing.ContentStreamContainer ;

            PdfCosArray procSet = new PdfCosArray ( ) ;
            procSet.Add ( PdfNames.PDF ) ;

            PdfCosDictionary resources = new PdfCosDictionary ( ) ;
            resources [ PdfNames.ProcSet ] = procSet ;
            resources [ PdfNames.XObject ] = xObjects ;

            PdfCosDictionaryContainer gState = null ;
            string drawingOperations = "";

            // An ExtGState named /Opacity is added only when 0 <= Opacity < 1; at 1.0 the stream
            // starts empty. CA and ca set the stroke and fill alpha, so border and text fade
            // alike.
            if (this.Opacity < 1.0 && this.Opacity >= 0.0)
            {
                gState = new PdfCosDictionaryContainer ( ) ;
                gState [ PdfNames.Type ] = PdfNames.ExtGState ;
                gState [ PdfNames.CA ] = new PdfCosNumber ( this.Opacity ) ;
                gState [ PdfNames.ca ] = new PdfCosNumber ( this.Opacity ) ;

                PdfCosDictionary exGStates = new PdfCosDictionary ( ) ;
                exGStates [ "/Opacity" ] = gState ;
                resources [ PdfNames.ExtGState ] = exGStates ;
                drawingOperations = "/Opacity gs\r\n" ;
            }

            appearanceStream [ PdfNames.Resources ] = resources ;
            appearanceStream.InternalStream = new PdfBlockStream ( ) ;
            // The optional gs operator is written first so that it applies to everything drawn
            // after it.
            PdfTokenWriter.ConnectPage ( appearanceStream.InternalStream, drawingOperations ) ;

            double[] rectangle = this.HideServer.GetValues ( ) ;
            // The box size comes from the Rect corners: Rect [100 200 250 240] gives BBox [0 0 150
            // 40], and the default unit Rect gives [0 0 1 1].
            double[] boundingBox = new double[] { 0, 0, System.Math.Abs ( rectangle [ 2 ] - rectangle [ 0 ] ), System.Math.Abs ( rectangle [ 3 ] - rectangle [ 1 ] ) } ;
            // At a quarter turn, width and height swap, so the 150 by 40 example becomes [0 0 40
            // 150].
            if (this.Rotation == 90 || this.Rotation == -90 || this.Rotation == 270 || this.Rotation == -270)
            {
                double swap = boundingBox [ 2 ] ;
                boundingBox [ 2 ] = boundingBox [ 3 ] ;
                boundingBox [ 3 ] = swap ;
            }

            appearanceStream [ PdfNames.BBox ] = new PdfCosArray ( boundingBox ) ;
            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix ( boundingBox, this.Rotation ) ;
            appearanceStream [ PdfNames.Matrix ] = new PdfCosArray ( matrix ) ;

            // Without a color, the stream holds only the optional gs operator: no border, no text
            // and no compression.
            if ( Color != null )
            {
                // AllocateAspect fills doubleBuffer with the color's components and returns their
                // count, which sizes both color operators.
                int componentCount = Color.AllocateAspect ( doubleBuffer, 0 ) ;
                PdfOperatorWriter.WriteStrokeColorSpace ( appearanceStream.InternalStream, Color.ColorSpace.SearchOutline ) ;
                PdfOperatorWriter.WriteStrokeColor ( appearanceStream.InternalStream, Color.ColorSpace, doubleBuffer, 0, componentCount ) ;
                PdfOperatorWriter.WriteFillColorSpace ( appearanceStream.InternalStream, Color.ColorSpace.SearchOutline ) ;
                PdfOperatorWriter.WriteFillColor ( appearanceStream.InternalStream, Color.ColorSpace, doubleBuffer, 0, componentCount ) ;
                PdfOperatorWriter.WriteLineWidth ( appearanceStream.InternalStream, 1 ) ;
                // The border is inset by one unit; for a 150 by 40 box it starts at (1,1) and
                // spans 148 by 38.
                PdfOperatorWriter.RoundedRectangle ( appearanceStream.InternalStream, 1, 1, boundingBox [ 2 ] - 2, boundingBox [ 3 ] - 2, 5, 5, 0 ) ;
                PdfOperatorWriter.Stroke ( appearanceStream.InternalStream ) ;
                PdfOperatorWriter.ConcatMatrix ( appearanceStream.InternalStream, 1, 0, 0, -1, 0, 10 ) ;
                // The text is placed 4 units in and scaled to the box width minus 8: a 150-wide
                // box and a 75-wide text form give (150 - 8) / 75, about 1.89. The height scales
                // by box height over form height.
                PdfOperatorWriter.DrawImage ( appearanceStream.InternalStream, "/StampText", 4, 0, stampDrawing.Width, stampDrawing.Height, 0, ( boundingBox [ 2 ] - 8 ) / stampDrawing.Width, boundingBox [ 3 ] / stampDrawing.Height, 1, 1, false ) ;

                // Compress stream
                appearanceStream.InternalStream = Filter.QuoteResource ( appearanceStream.InternalStream ) ;
                // The Filter entry is set together with the compressed data so that readers
                // inflate it.
                appearanceStream [ PdfNames.Filter ] = PdfNames.FlateDecode ;
            }

            PdfCosDictionary normalStates = new PdfCosDictionary ( ) ;
            normalStates [ PdfNames.N ] = appearanceStream ;

            // AP holds only an N entry, which replaces any earlier appearance states.
            this.DisposeToolbar [ PdfNames.AP ] = normalStates ;

            // The appearance object wraps the same stream that is stored under AP /N.
            this.appearance = new PdfAnnotationAppearance ( appearanceStream ) ;
        }
    }
}
