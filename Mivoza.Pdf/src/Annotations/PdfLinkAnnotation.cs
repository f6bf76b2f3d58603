/*
 * Wraps a PDF link annotation dictionary and keeps typed action, destination and border objects in
 * step with the entries stored in DisposeToolbar. A loaded annotation reads A, Dest and BS into
 * those fields. After that, the Action and Destination setters clear the other entry whenever one
 * of them is set to a non-null value. DeployNode rebuilds the normal appearance as a Form XObject
 * from the rectangle, rotation, border settings and the color from FreeResource. The non-null
 * Border setter and the HideServer setter call DeployNode, so the drawn frame follows those
 * changes.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;
using Cos = Mivoza.Pdf.Core.Cos;
using Filters = Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents link annotation that represents an action
    /// that is triggered by interaction with the annotation rectangle.
    /// </summary>
    public class PdfLinkAnnotation : PdfAnnotation
    {
        /// <summary>
        /// Typed view of the A entry, set by the loading constructor or the Action setter and
        /// cleared when a non-null destination is assigned.
        /// </summary>
        private Mivoza.Pdf.Actions.PdfAction m_action;
        /// <summary>
        /// Typed view of the Dest entry; it is null when the annotation holds an action instead or
        /// has no destination.
        /// </summary>
        private Mivoza.Pdf.Destinations.PdfDestination m_destination;
        /// <summary>
        /// Border read from or written to BS; when it is null, DeployNode takes the line width from
        /// the Border array instead.
        /// </summary>
        private PdfAnnotationBorder m_border;

        public PdfLinkAnnotation()
        {
            // New links start with Subtype Link and invert highlighting, with H set to I.
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Link;
            DisposeToolbar[PdfNames.H] = PdfNames.I;
            // A 1 by 1 rectangle at the origin serves as the default until a rectangle is assigned
            // through HideServer.
            DisposeToolbar[PdfNames.Rect] = new Cos.PdfCosArray(new double[] { 0, 0, 1, 1 });
            annotationType = PdfAnnotationType.Link;
        }

        internal PdfLinkAnnotation(Cos.PdfCosDictionary baseannotation) :
            base(baseannotation)
        {
            // The A entry becomes an action only when it is a dictionary; any other value leaves
            // m_action null.
            Cos.PdfCosDictionary aCosDictionary = this.DisposeToolbar[PdfNames.A] as Cos.PdfCosDictionary;

            if (aCosDictionary != null)
            {
                m_action = Actions.PdfAction.CreateAction(aCosDictionary);
            }

            // Dest may be an explicit array, or a string or name that refers to a named
            // destination. The array form is tested first, then string, then name, and any other
            // value leaves m_destination null.
            Cos.PdfCosArray destCosArray = this.DisposeToolbar[PdfNames.Dest] as Cos.PdfCosArray;

            if (destCosArray != null)
            {
                // The first array element picks the destination kind: a number means a page index
                // and anything else is treated as a direct page destination, so [0 /Fit] becomes a
                // page-number destination.
                if (destCosArray[0] is Cos.PdfCosNumber)
                {
                    m_destination = new Mivoza.Pdf.Destinations.PdfPageNumberDestination(destCosArray);
                }
                else
                {
                    m_destination = new Mivoza.Pdf.Destinations.PdfPageDirectDestination(destCosArray);
                }
            }
            else
            {
                Cos.PdfCosString destCosString = this.DisposeToolbar[PdfNames.Dest] as Cos.PdfCosString;

                if (destCosString != null)
                {
                    // The string itself is kept in CopyAction, and the Destination setter writes
                    // that same object back to Dest.
                    m_destination = new Mivoza.Pdf.Destinations.PdfNamedDestination();
                    (m_destination as Mivoza.Pdf.Destinations.PdfNamedDestination).CopyAction = destCosString;
                }
                else
                {
                    Cos.PdfCosName destCosName = this.DisposeToolbar[PdfNames.Dest] as Cos.PdfCosName;

                    if (destCosName != null)
                    {
                        // The name form is handled the same way as the string form, so both are
                        // written back unchanged.
                        m_destination = new Mivoza.Pdf.Destinations.PdfNamedDestination();
                        (m_destination as Mivoza.Pdf.Destinations.PdfNamedDestination).CopyAction = destCosName;
                    }
                }
            }

            Cos.PdfCosDictionary bsCosDictionary = this.DisposeToolbar[PdfNames.BS] as Cos.PdfCosDictionary;

            if (bsCosDictionary != null)
            {
                m_border = new PdfAnnotationBorder(bsCosDictionary);
                // The border gets a back-reference to this annotation through SearchPartition.
                m_border.SearchPartition = this;
            }

            annotationType = PdfAnnotationType.Link;
        }

        /// <summary>
        /// Gets or sets an action to be performed when
        /// the author activates the link annotation's active area using,
        /// typically, the mouse.
        /// </summary>
        public Actions.PdfAction Action
        {
            get
            {
                return this.m_action;
            }
            set
            {
                // Assigning the same reference again does nothing, so no entries are rewritten.
                if (this.m_action != value)
                {
                    this.m_action = value;

                    if (this.m_action != null)
                    {
                        // A non-null action replaces any destination: Dest is removed and
                        // m_destination cleared, so the link carries A alone.
                        DisposeToolbar[PdfNames.A] = m_action.CosAction;
                        DisposeToolbar[PdfNames.Dest] = null;
                        this.m_destination = null;
                    }
                    else
                    {
                        // Clearing the action removes only A; an existing destination is left in
                        // place.
                        DisposeToolbar[PdfNames.A] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a destination to be displayed when the link annotation is opened.
        /// </summary>
        public Mivoza.Pdf.Destinations.PdfDestination Destination
        {
            get
            {
                return m_destination;
            }
            set
            {
                if (this.m_destination != value)
                {
                    this.m_destination = value;

                    // Null removes Dest only and leaves any action untouched.
                    if (m_destination == null)
                    {
                        DisposeToolbar[PdfNames.Dest] = null;
                        return;
                    }

                    // Named destinations are stored as the string or name held in CopyAction;
                    // other kinds store the value from UpdateAspect.
                    if (m_destination.Type == Mivoza.Pdf.Destinations.PdfDestinationType.NamedDestination)
                    {
                        DisposeToolbar[PdfNames.Dest] = (m_destination as Mivoza.Pdf.Destinations.PdfNamedDestination).CopyAction;
                    }
                    else
                    {
                        DisposeToolbar[PdfNames.Dest] = m_destination.UpdateAspect;
                    }

                    // A non-null destination replaces any action, mirroring the Action setter.
                    DisposeToolbar[PdfNames.A] = null;
                    this.m_action = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies the visual effect to be used 
        /// when the mouse button is pressed or held down inside its active area.
        /// </summary>
        public PdfLinkAnnotationHighlightStyle HighlightStyle
        {
            get
            {
                PdfLinkAnnotationHighlightStyle style = PdfLinkAnnotationHighlightStyle.None;
                // A missing or unrecognized H value yields None.
                string title = DisposeToolbar.SelectSolution("/H", "");

                switch (title)
                {
                    case "/I":
                        style = PdfLinkAnnotationHighlightStyle.Invert;
                        break;

                    case "/O":
                        style = PdfLinkAnnotationHighlightStyle.Outline;
                        break;

                    case "/P":
                        style = PdfLinkAnnotationHighlightStyle.Push;
                        break;
                }

                return style;
            }
            set
            {
                // The stored name is a slash plus the first letter of the enum name, so Invert
                // gives /I, Outline /O and Push /P, which the getter maps back.
                DisposeToolbar[PdfNames.H] = new Cos.PdfCosName("/" + value.ToString().Substring(0, 1));
            }
        }

        /// <summary>
        /// Basic border.
        /// </summary>
        public PdfAnnotationBorder Border
        {
            get
            {
                return m_border;
            }
            set
            {
                m_border = value;

                if (m_border != null)
                {
                    // The border's SearchPlugin value is stored as BS, and the appearance is
                    // regenerated so the new width and style are drawn.
                    DisposeToolbar[PdfNames.BS] = m_border.SearchPlugin;
                    m_border.SearchPartition = this;
                    DeployNode();
                }
                else
                {
                    // Null removes the BS entry.
                    DisposeToolbar.HideServer("/BS");
                }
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
                // After the base stores the rectangle, the appearance is rebuilt so its BBox
                // matches the new size.
                base.HideServer = value;
                DeployNode();
            }
        }

        internal override void DeployNode()
        {
            // Each call builds a fresh Form XObject and replaces AP, so earlier appearance content
            // is discarded.
            Cos.PdfCosStream apCosStream = new Cos.PdfCosStream();
            apCosStream[PdfNames.Type] = PdfNames.XObject;
            apCosStream[PdfNames.Subtype] = PdfNames.Form;
            apCosStream[PdfNames.FormType] = new Cos.PdfCosNumber(1);

            Cos.PdfCosArray pdfProcSet = new Cos.PdfCosArray();
            pdfProcSet.Add(PdfNames.PDF);

            Cos.PdfCosDictionary pdfResources = new Cos.PdfCosDictionary();
            pdfResources[PdfNames.ProcSet] = pdfProcSet;

            apCosStream[PdfNames.Resources] = pdfResources;

            PdfStandardRectangle rect = HideServer;

            double width = rect.Width;
            double height = rect.Height;

            int rotate = Rotation;

            // For quarter-turn rotations, width and height are swapped; a 100 by 20 rectangle
            // rotated 90 gets BBox [0 0 20 100].
            if (rotate == 90 || rotate == -90 || rotate == 270 || rotate == -270)
            {
                width = rect.Height;
                height = rect.Width;
            }

            double[] boundingBox = new double[] { 0, 0, width, height };

            apCosStream[PdfNames.BBox] = new Cos.PdfCosArray(boundingBox);

            // Matrix is derived from that box and the rotation by BuildPageRotationMatrix.
            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(boundingBox, rotate);

            apCosStream[PdfNames.Matrix] = new Cos.PdfCosArray(matrix);

            apCosStream.InternalStream = new PdfBlockStream();

            double borderWidth = 0;
            PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
            double[] borderDashPattern = null;

            // BS settings take precedence. Without them only the width from the Border array is
            // used, with solid style and no dash pattern.
            if (m_border != null)
            {
                borderWidth = m_border.Width;
                borderStyle = m_border.Style;
                borderDashPattern = m_border.DashPattern;
            }
            else
            {
                Cos.PdfCosArray bordePdfCosArray = DisposeToolbar[PdfNames.Border] as Cos.PdfCosArray;

                if (bordePdfCosArray != null)
                {
                    // The Border array holds the width as its third element, at index 2; shorter
                    // arrays leave the width at 0.
                    if (bordePdfCosArray.Length >= 3)
                    {
                        borderWidth = bordePdfCosArray.GetElementAsNumber(2);
                    }
                }
            }

            Graphics.PdfColor color = FreeResource();

            // Nothing is drawn when there is no color or the width is 0 or less, which leaves an
            // empty content stream.
            if (color != null && borderWidth > 0)
            {
                // The color is written before the width and path operators so that the border is
                // drawn in it.
                int id = color.AllocateAspect(this.doubleBuffer, 0);

                PdfTokenWriter.WriteColor(apCosStream.InternalStream, this.doubleBuffer, 0, id, true);

                // The width is written first and the w operator follows, setting the line width
                // for the stroke below.
                PdfAppearancesContainerContext.WriteGraphicsState(apCosStream.InternalStream, new double[] { borderWidth });

                PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, "w\n");

                // Underline strokes one line across the full width at height borderWidth / 2,
                // keeping the stroke inside the bottom edge; width 2 in a 100-wide box draws from
                // (0,1) to (100,1).
                if (borderStyle == PdfAnnotationBorderStyle.Underline)
                {

                    PdfAppearancesContainerContext.WriteGraphicsState(apCosStream.InternalStream, new double[] { 0, borderWidth / 2 });
                    PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, " m ");

                    PdfAppearancesContainerContext.WriteGraphicsState(apCosStream.InternalStream, new double[] { width, borderWidth / 2 });
                    PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, " l S\n");

                }
                else
                {
                    if (borderStyle == PdfAnnotationBorderStyle.Dashed)
                    {
                        // Dashed style without a pattern uses 3 on and 3 off; the array is written
                        // with phase 0 and the d operator.
                        if (borderDashPattern == null)
                        {
                            borderDashPattern = new double[] { 3, 3 };
                        }

                        PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, "[");
                        PdfAppearancesContainerContext.WriteGraphicsState(apCosStream.InternalStream, borderDashPattern);
                        PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, "] 0 d\n");
                    }

                    // The rectangle is inset by half the width so the stroke's outer edge meets
                    // the box; width 2 in a 100 by 20 box gives 1 1 98 18 re.
                    PdfAppearancesContainerContext.WriteGraphicsState(apCosStream.InternalStream, new double[] { borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth });
                    PdfAppearancesContainerContext.WriteToStream(apCosStream.InternalStream, " re S\n");
                }
            }

            // The written content is passed through QuoteResource before the stream is marked
            // FlateDecode, and the Filter entry must describe the data the stream finally holds.
            apCosStream.InternalStream = Filters.Filter.QuoteResource(apCosStream.InternalStream);

            apCosStream[PdfNames.Filter] = PdfNames.FlateDecode;

            Cos.PdfCosDictionary apDictionary = new Cos.PdfCosDictionary();
            apDictionary[PdfNames.N] = apCosStream;
            DisposeToolbar[PdfNames.AP] = apDictionary;
            // The AP N entry and the appearance field refer to the same stream.
            this.appearance = new Mivoza.Pdf.Annotations.PdfAnnotationAppearance(apCosStream);
        }
    }
}
