using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Resources;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represent page content stream.
    /// </summary>
    public class PdfContentStream
    {
        #region Fields

        /// <summary>
        /// Every operator method writes to the stream reached through this field, so operands and
        /// operators appear in exactly the order the methods are called.
        /// </summary>
        private PdfGraphics graphics;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize new instance of PdfContentStream object.
        /// </summary>
        /// <param name="graphics">Page content graphics</param>
        public PdfContentStream(PdfGraphics graphics)
        {
            // Rejected here so that no operator method needs its own null check on the graphics
            // object later.
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            this.graphics = graphics;
        }

        #endregion

        #region Accessor methods

        /// <summary>
        /// Write byte.
        /// </summary>
        /// <param name="b">Byte value.</param>
        public void WriteByte(byte b)
        {
            // Raw bytes go straight into the page content with no separator added, so a caller
            // mixing this with operator methods must supply its own whitespace.
            this.graphics.SearchPlugin.InternalStream.WriteByte(b);
        }

        /// <summary>
        /// Write bytes.
        /// </summary>
        /// <param name="buffer">Bytes data.</param>
        public void WriteBytes(byte[] buffer)
        {
            // Fails before anything is written, so an invalid call leaves the stream unchanged.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // Writes the whole array; an empty array writes nothing.
            this.WriteBytes(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Add new operator to content stream.
        /// </summary>
        /// <param name="op">Operator.</param>
        public void AddOperator(PdfContentStreamOperator op)
        {
            // The operator object serialises itself, so its operands and spacing are its own
            // responsibility.
            op.ProcessPackage(this.graphics.SearchPlugin.InternalStream);
        }

        /// <summary>
        /// Clear content stream.
        /// </summary>
        public void Clear()
        {
            this.graphics.RebuildControl();
        }

        /// <summary>
        /// Reset coordinate system.
        /// </summary>
        public void ResetPdfCoordinateSystem()
        {
            this.graphics.BuildBuilder.ProcessXmlFile();
        }

        /// <summary>
        /// Restore coordinate system used for content stream.
        /// </summary>
        public void RestoreVisualCoordinateSystem()
        {
            this.graphics.BuildBuilder.UnregisterDeployment();
        }

        /// <summary>
        /// Write bytes.
        /// </summary>
        /// <param name="buffer">Bytes data.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin writing bytes to the current stream.</param>
        /// <param name="count">The number of bytes to write.</param>
        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            // Offset and count are passed on unchecked, so range errors come from the underlying
            // stream's own argument validation.
            this.graphics.SearchPlugin.InternalStream.Write(buffer, offset, count);
        }

        #endregion

        #region Path construction operators

        /// <summary>
        /// Close, fill and then stroke the current path, using fill mode to determine the region to fill.
        /// </summary>
        /// <param name="fillMode">Fill mode.</param>
        public void CloseFillNonZeroStroke(PdfFillMode fillMode)
        {
            // PDF content syntax is postfix: this method only emits the painting operator, so the
            // path must already be built. Any fill mode other than NonZeroWinding falls through to
            // the even-odd form "b*".
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, (fillMode == PdfFillMode.NonZeroWinding) ? "b " : "b* ");
        }

        /// <summary>
        /// Fill and then stroke the current path, using fill mode to determine the region to fill.
        /// </summary>
        /// <param name="fillMode">Fill mode.</param>
        public void FillNonZeroStroke(PdfFillMode fillMode)
        {
            // Same choice as above: only NonZeroWinding gives "B"; every other value gives "B*".
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, (fillMode == PdfFillMode.NonZeroWinding) ? "B " : "B* ");
        }

        #endregion

        #region Marked content operators

        /// <summary>
        /// (PDF 1.2) Begin a marked-content sequence with an associated property list, 
        /// terminated by an EMC operator (see “ Marked-Content Operators”). 
        /// The tag operand is a name object indicating the role or significance of the sequence.
        /// The properties operand is either an inline dictionary containing the property list or a name object associated with it 
        /// in the Properties sub dictionary of the current resource dictionary (see Section 9.5.1, “Property Lists”). 
        /// The BDC operator is identical to the DP operator except that DP is intended for marked-content points, 
        /// whereas BDC is intended for marked-content sequences.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="properties">
        /// Either an inline dictionary containing the property list or a name object associated with it 
        /// in the Properties subdictionary of the current resource dictionary.
        /// </param>
        public void BeginMarkedContentWithPropertyList(PdfCosName tag, PdfCosObject properties)
        {
            // Both operands are required because BDC always takes exactly a tag and a property
            // list.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            // Only a name (a key into the Properties resources) or an inline dictionary is valid
            // as a property list; any other object type is refused before anything is written.
            if (properties.Type != PdfCosObjectType.Name && properties.Type != PdfCosObjectType.Dictionary)
            {
                throw new ArgumentOutOfRangeException("properties", "properties must be either a dictionary or a name object.");
            }

            // The tag and properties are saved through this wrapper around the content stream so
            // they are serialised in COS syntax, tag first, then properties, matching the operand
            // order BDC expects.
            PdfSaveContext dic = new PdfSaveContext(0, this.graphics.SearchPlugin.InternalStream, new PassThroughSecurityHandler(), false);
            tag.Save(dic, 0);
            properties.Save(dic, 0);

            // The leading space separates the operator from the last saved operand, which may end
            // without a delimiter; the trailing space separates it from whatever is written next.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, " BDC ");
        }

        /// <summary>
        /// (PDF 1.1) Begin an in line image object.
        /// </summary>
        public void BeginInlineImage()
        {
            // BI must be followed by the image's key-value pairs, then ID, the data and EI; this
            // method writes only the opening keyword.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "BI ");
        }

        /// <summary>
        /// (PDF 1.2) Begin a marked-content sequence terminated by a matching EMC operator. 
        /// The tag operand is a name object indicating the role or significance of the sequence.
        /// </summary>
        /// <param name="tag">Tag.</param>
        public void BeginMarkedContent(PdfCosName tag)
        {
            // The tag is required; a null tag would leave BMC without its single operand.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            string name = tag.Value;
            // The tag value is passed through this conversion before being written, so the text
            // emitted can differ from tag.Value.
            name = PdfSyntaxHelper.EscapeName(name, true);
            // Tag operand first, then the operator, as PDF's postfix syntax requires. Every BMC
            // needs a later EMC from EndMarkedContent.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " BMC ");
        }

        /// <summary>
        /// Begin a text object.
        /// </summary>
        public void BeginText()
        {
            // Text-showing and text-positioning operators are only valid between this and a
            // matching EndText; text objects cannot be nested.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "BT ");
        }

        /// <summary>
        /// (PDF 1.1) Begin a compatibility section. Unrecognized operators (along with their operands) 
        /// will be ignored without error until the balancing EX operator is encountered.
        /// </summary>
        public void BeginCompatibilitySection()
        {
            // Must be balanced by EndCompatibilitySection; operators a reader does not recognise
            // are ignored only inside this section.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "BX ");
        }

        /// <summary>
        /// Append a cubic Bezier curve to the current path, using (x1, y1) and (x2, y2) as control points
        /// and ending at (x3, y3).
        /// </summary>
        /// <param name="x1">The x coordinate of the first control point.</param>
        /// <param name="y1">The y coordinate of the first control point.</param>
        /// <param name="x2">The x coordinate of the second control point.</param>
        /// <param name="y2">The y coordinate of the second control point.</param>
        /// <param name="x3">The x coordinate of the curve end point.</param>
        /// <param name="y3">The y coordinate of the curve end point.</param>
        public void CCurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            // The six coordinates are written in this order, first control point, second control
            // point, end point, because "c" reads them positionally.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x1, y1, x2, y2, x3, y3 });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "c ");
        }

        /// <summary>
        /// Modify the current transformation matrix by concatenating the specified matrix.
        /// </summary>
        /// <param name="a">Value of position [1, 1] in the 3×3 matrix.</param>
        /// <param name="b">Value of position [1, 2] in the 3×3 matrix.</param>
        /// <param name="c">Value of position [2, 1] in the 3×3 matrix.</param>
        /// <param name="d">Value of position [2, 2] in the 3×3 matrix.</param>
        /// <param name="e">Value of position [3, 1] in the 3×3 matrix.</param>
        /// <param name="f">Value of position [3, 2] in the 3×3 matrix.</param>
        public void ConcatenateMatrix(double a, double b, double c, double d, double e, double f)
        {
            // Operand order a, b, c, d, e, f matches the "cm" operator. For example, 1 0 0 1 100
            // 50 translates by 100 units in x and 50 in y, and 2 0 0 2 0 0 doubles the scale. The
            // new matrix is concatenated, so calls accumulate until a RestoreGraphicsState.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { a, b, c, d, e, f });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "cm ");
        }

        /// <summary>
        /// Set the color space to use for nonstroking operations.
        /// </summary>
        /// <param name="colorSpace">Color space.</param>
        public void SetFillColorSpace(PdfColorSpace colorSpace)
        {
            // The colour space must be known so it can be registered as a resource and referenced
            // by name.
            if (colorSpace == null)
            {
                throw new ArgumentNullException("colorSpace");
            }

            // The colour space is registered with the page resources, and the returned resource
            // name is what the content stream refers to.
            string name = this.graphics.BuildBuilder.AttachPath(colorSpace);
            // "cs" affects fill operations only; the stroke counterpart uses "CS".
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " cs ");
        }

        /// <summary>
        /// Set the color space to use for stroking operations.
        /// </summary>
        /// <param name="colorSpace">Color space.</param>
        public void SetStrokeColorSpace(PdfColorSpace colorSpace)
        {
            // Same requirement as SetFillColorSpace.
            if (colorSpace == null)
            {
                throw new ArgumentNullException("colorSpace");
            }

            // Registered the same way as the fill colour space, so both can share one resource
            // entry when given the same object.
            string name = this.graphics.BuildBuilder.AttachPath(colorSpace);
            // Uppercase "CS" is the stroking form.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " CS ");
        }

        /// <summary>
        /// (PDF 1.4) Insert a marked-content point with an associated property list into the graphics stream.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="properties">
        /// Either an inline dictionary containing the property list or a name object associated with it 
        /// in the Properties subdictionary of the current resource dictionary.
        /// </param>
        public void DefineMarkedContentPointWithPropertyList(PdfCosName tag, PdfCosObject properties)
        {
            // Same operand rules as BeginMarkedContentWithPropertyList, but DP marks a single
            // point and needs no closing EMC.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            // Only a name or an inline dictionary is accepted as the property list.
            if (properties.Type != PdfCosObjectType.Name && properties.Type != PdfCosObjectType.Dictionary)
            {
                throw new ArgumentOutOfRangeException("properties", "properties must be either a dictionary or a name object.");
            }

            // The tag is saved before the properties, giving the operand order DP expects.
            PdfSaveContext dic = new PdfSaveContext(0, this.graphics.SearchPlugin.InternalStream, new PassThroughSecurityHandler(), false);
            tag.Save(dic, 0);
            properties.Save(dic, 0);

            // Spaces on both sides keep the operator apart from the preceding saved object and
            // from the next token.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, " DP ");
        }

        /// <summary>
        /// (PDF 1.1) End inline image object.
        /// </summary>
        public void EndInlineImage()
        {
            // Closes an inline image started with BeginInlineImage and BeginInlineImageData; the
            // image bytes must already have been written, for example with WriteBytes.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "EI ");
        }

        /// <summary>
        /// (PDF 1.2) End a marked-content sequence begun by a BMC or BDC operator.
        /// </summary>
        public void EndMarkedContent()
        {
            // Closes the innermost open BMC or BDC sequence; each call must match exactly one
            // earlier begin.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "EMC ");
        }

        /// <summary>
        /// End a text object.
        /// </summary>
        public void EndText()
        {
            // Closes the text object opened by BeginText.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "ET ");
        }

        /// <summary>
        /// (PDF 1.1) End a compatibility section begun by a BX operator.
        /// </summary>
        public void EndCompatibilitySection()
        {
            // Closes the section opened by BeginCompatibilitySection.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "EX ");
        }

        #endregion

        #region General graphics state operators
        
        /// <summary>
        /// Fill the path, using fill parameter to determine the region to fill.
        /// </summary>
        /// <param name="fillMode">Fill mode.</param>
        public void FillPath(PdfFillMode fillMode)
        {
            // NonZeroWinding gives "f"; any other fill mode gives the even-odd "f*".
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, (fillMode == PdfFillMode.NonZeroWinding) ? "f " : "f* ");
        }

        /// <summary>
        /// Set the gray level of fill color.
        /// </summary>
        /// <param name="g">Gray value.</param>
        public void SetGrayFillColor(double g)
        {
            // Gray is clamped to the 0 to 1 range before writing: -0.2 becomes 0, 1.5 becomes 1,
            // and 0.4 is written unchanged.
            g = (g < 0) ? 0 : (g > 1) ? 1 : g;
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { g });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "g ");
        }

        /// <summary>
        /// Set the gray level of stroke color.
        /// </summary>
        /// <param name="g">Gray value.</param>
        public void SetGrayStrokeColor(double g)
        {
            // Same clamp as the fill version, applied to the stroke gray level.
            g = (g < 0) ? 0 : (g > 1) ? 1 : g;
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { g });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "G ");
        }

        /// <summary>
        /// (PDF 1.2) Set the specified parameters in the graphics state. 
        /// In the operand, parameter name refers to a parameter list resource in the ExtGState subdictionary of the current 
        /// resource dictionary. The entries in this dictionary's value are application-dependent and can include any standard 
        /// parameters listed in Table 4.8. The operator then iterates through the subdictionary and sets the corresponding 
        /// parameters in the graphics state. The parameters are processed in the order in which they appear in the subdictionary. 
        /// The effect of this operator is the same as if the parameters in the subdictionary had been specified directly in 
        /// the content stream.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        public void SetExtendedGraphicsState(PdfExtendedGraphicState gs)
        {
            // The state object is registered as an ExtGState resource, and the operator refers to
            // it by the returned name.
            string name = this.graphics.BuildBuilder.SaveOptions(gs);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " gs ");
        }

        /// <summary>
        /// Close the current subpath by appending a straight line segment from the current point to the starting 
        /// point of the subpath. If the current subpath is already closed, this operator does nothing.
        /// </summary>
        public void CloseSubpath()
        {
            // Closing an already closed subpath has no effect, so repeated calls are harmless.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "h ");
        }

        /// <summary>
        /// Set the flatness tolerance in the graphics state. Flatness is a number in the range 0 to 100; 
        /// a value of 0 specifies the output device's default flatness tolerance.
        /// </summary>
        /// <param name="flatness">The precision with which curves should be rendered on the output device.</param>
        public void SetFlatnessTolerance(double flatness)
        {
            // Flatness is clamped to 0 to 100: -5 becomes 0, which selects the device default, and
            // 150 becomes 100.
            flatness = (flatness < 0) ? 0 : (flatness > 100) ? 100 : flatness;
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { flatness });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "i ");
        }

        /// <summary>
        /// (PDF 1.1) begin the data (image) portion of an in line image object.
        /// </summary>
        public void BeginInlineImageData()
        {
            // After "ID" the raw image bytes follow directly, so the next thing written must be
            // the image data, not another operator.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "ID ");
        }

        /// <summary>
        /// Set the line join style in the graphics state. The lineJoin is one of the following values:
        /// <para>0 - Miter join; 1 - Round join; 2 - Bevel join.</para>
        /// </summary>
        /// <param name="lineJoin">Line join style.</param>
        public void SetLineJoin(PdfLineJoin lineJoin)
        {
            // The enum's integer value is written as the operand: 0 miter, 1 round, 2 bevel.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { (int)lineJoin });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "j ");
        }

        /// <summary>
        /// Set the line cap style in the graphics state. The lineCap is one of the following values:
        /// <para>0 - Butt cap; 1 - Round cap; 2 - Projecting square cap.</para>
        /// </summary>
        /// <param name="lineCap">Line cap style.</param>
        public void SetLineCap(PdfLineCap lineCap)
        {
            // The enum's integer value is written as the operand: 0 butt, 1 round, 2 projecting
            // square.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { (int)lineCap });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "J ");
        }

        /// <summary>
        /// Set the cmyk color for fill operations.
        /// </summary>
        /// <param name="c">Cyan color component.</param>
        /// <param name="m">Magenta color component.</param>
        /// <param name="y">Yellow color component.</param>
        /// <param name="k">Black color component.</param>
        public void SetCmykFillColor(double c, double m, double y, double k)
        {
            // Components are written in c, m, y, k order without clamping, so values outside 0 to
            // 1 reach the stream as given.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { c, m, y, k });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "k ");
        }

        /// <summary>
        /// Set the cmyk color for stroke operations.
        /// </summary>
        /// <param name="c">Cyan color component.</param>
        /// <param name="m">Magenta color component.</param>
        /// <param name="y">Yellow color component.</param>
        /// <param name="k">Black color component.</param>
        public void SetCmykStrokeColor(double c, double m, double y, double k)
        {
            // Same as the fill form but with the stroking operator "K".
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { c, m, y, k });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "K ");
        }

        /// <summary>
        /// Append a straight line segment from the current point to the point (x, y). The new current point is (x, y).
        /// </summary>
        /// <param name="x">The x coordinate of the line end point.</param>
        /// <param name="y">The y coordinate of the line end point.</param>
        public void LineTo(double x, double y)
        {
            // Needs a current point, normally set by MoveTo, before it is written.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x, y });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "l ");
        }

        /// <summary>
        /// Begin a new subpath by moving the current point to coordinates (x, y), 
        /// omitting any connecting line segment. If this operator immediately precedes
        /// a stroke, fill, clip, or end path operator, the effect is undefined.
        /// </summary>
        /// <param name="x">The x coordinate of the new position to move to.</param>
        /// <param name="y">The y coordinate of the new position to move to.</param>
        public void MoveTo(double x, double y)
        {
            // Starts a new subpath; a MoveTo directly before a painting operator has undefined
            // effect in PDF.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x, y });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "m ");
        }

        /// <summary>
        /// Set the miter limit in the graphics state.
        /// </summary>
        /// <param name="miterLimit">A number greater than or equal to 1.0 that controls the length of mitered line joins.</param>
        public void SetMiterLimit(double miterLimit)
        {
            // The value is written unchanged; PDF requires it to be at least 1.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { miterLimit });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "M ");
        }

        /// <summary>
        /// (PDF 1.2) Designate a marked-content point. tag indicates the point's role or significance. 
        /// </summary>
        /// <param name="tag">Tag.</param>
        public void DefineMarkedContentPoint(PdfCosName tag)
        {
            // The tag is required; MP takes only that one operand.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            string name = tag.Value;
            // The same name conversion as in BeginMarkedContent is applied before writing.
            name = PdfSyntaxHelper.EscapeName(name, true);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " MP ");
        }

        /// <summary>
        /// End the path object without filling or stroking it. 
        /// This operator is a path-painting no-op, used primarily for the side effect of changing the current clipping path.
        /// </summary>
        public void EndPath()
        {
            // Typically follows SetClipPath: the clip only takes effect when the path is ended by
            // a painting operator such as this one.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "n ");
        }

        /// <summary>
        /// Save the current graphics state.
        /// </summary>
        public void SaveGraphicsState()
        {
            // Each "q" must be balanced by a later "Q"; state changes made in between, including
            // matrix and clip, are undone on restore.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "q ");
        }

        /// <summary>
        /// Restore the current graphics state.
        /// </summary>
        public void RestoreGraphicsState()
        {
            // Restores the state saved by the most recent unmatched SaveGraphicsState.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Q ");
        }

        /// <summary>
        /// Append a rectangle to the current path as a complete subpath, 
        /// with lower-left corner (x, y) and dimensions width and height in user space.
        /// </summary>
        /// <param name="x">x-coordinate of the lower left corner of the rectangle.</param>
        /// <param name="y">y-coordinate of the lower left corner of the rectangle.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        public void Rectangle(double x, double y, double width, double height)
        {
            // Width and height may be negative, which places the rectangle to the left of or below
            // (x, y).
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x, y, width, height });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "re ");
        }

        /// <summary>
        /// Set the rgb color for fill operations.
        /// </summary>
        /// <param name="r">Red color component.</param>
        /// <param name="g">Green color component.</param>
        /// <param name="b">Blue color component.</param>
        public void SetRgbFillColor(double r, double g, double b)
        {
            // Components are written in r, g, b order without clamping.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { r, g, b });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "rg ");
        }

        /// <summary>
        /// Set the rgb color for stroke operations.
        /// </summary>
        /// <param name="r">Red color component.</param>
        /// <param name="g">Green color component.</param>
        /// <param name="b">Blue color component.</param>
        public void SetRgbStrokeColor(double r, double g, double b)
        {
            // Same as the fill form, using the stroking operator "RG".
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { r, g, b });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "RG ");
        }

        /// <summary>
        /// Close and stroke the path. This operator has the same effect as the
        /// Close and Stroke operations.
        /// </summary>
        public void CloseAndStrokePath()
        {
            // Equivalent to CloseSubpath followed by StrokePath.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "s ");
        }

        /// <summary>
        /// Stroke the path.
        /// </summary>
        public void StrokePath()
        {
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "S ");
        }

        /// <summary>
        /// Set the color to use for nonstroking operations in the current fill color space.
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetFillColor(double[] color)
        {
            // The number of components must match the current fill colour space set with
            // SetFillColorSpace; the array is written as given.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, color);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "sc ");
        }

        /// <summary>
        /// Set the color to use for stroking operations in the current stroke color space.
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetStrokeColor(double[] color)
        {
            // The number of components must match the current stroke colour space.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, color);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "SC ");
        }

        /// <summary>
        /// Set the color to use for nonstroking operations
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetFillColorN(double[] color)
        {
            // No pattern name is written, so this suits non-pattern colour spaces.
            this.SetFillColorN(color, null);
        }

        /// <summary>
        /// Set the pattern to use for nonstroking operations.
        /// </summary>
        /// <param name="pattern">Pattern.</param>
        public void SetFillColorN(PdfPattern pattern)
        {
            // Only the pattern name is written, which suits a coloured pattern.
            this.SetFillColorN(null, pattern);
        }

        /// <summary>
        /// Set the colour to use for nonstroking operations; this pushes an operand (colour component or
        /// name) on the operand stack (see 4.4 Graphics State Parameters), analogously to the SC operator.
        /// If the current nonstroking colour space is a Separation, Indexed, or Pattern colour space, the
        /// appearance handler for nonstroking operations may be called before control is returned to the
        /// application.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="pattern">Pattern.</param>
        public void SetFillColorN(double[] color, PdfPattern pattern)
        {
            // Colour components come first, then the pattern name, because "scn" takes the name as
            // its last operand. An uncoloured pattern needs both; with both null only the bare
            // operator is written.
            if (color != null)
            {
                PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, color);
            }

            if (pattern != null)
            {
                // The pattern is registered as a resource, and its returned name becomes the final
                // operand.
                string name = this.graphics.BuildBuilder.SortPath(pattern);
                PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " ");
            }

            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "scn ");
        }

        /// <summary>
        /// Same as SCN except that if the current stroking colour space is a Separation, Indexed, or Pattern
        /// colour space, the appearance handler for the stroking operations may be called before control is
        /// returned to the application.
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetStrokeColorN(double[] color)
        {
            // No pattern name is written.
            this.SetStrokeColorN(color, null);
        }

        /// <summary>
        /// Same as SCN except that if the current stroking colour space is a Separation, Indexed, or Pattern
        /// colour space, the appearance handler for the stroking operations may be called before control is
        /// returned to the application.
        /// </summary>
        /// <param name="pattern">Pattern.</param>
        public void SetStrokeColorN(PdfPattern pattern)
        {
            // Only the pattern name is written.
            this.SetStrokeColorN(null, pattern);
        }

        /// <summary>
        /// Same as SCN except that if the current stroking colour space is a Separation, Indexed, or Pattern
        /// colour space, the appearance handler for the stroking operations may be called before control is
        /// returned to the application.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="pattern">Pattern.</param>
        public void SetStrokeColorN(double[] color, PdfPattern pattern)
        {
            // Same operand order as SetFillColorN: components first, then the pattern name, then
            // "SCN".
            if (color != null)
            {
                PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, color);
            }

            if (pattern != null)
            {
                // The pattern is registered the same way as for fill patterns.
                string name = this.graphics.BuildBuilder.SortPath(pattern);
                PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " ");
            }

            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "SCN ");
        }

        /// <summary>
        /// Paint shape and color shading according to shading dictionary.
        /// </summary>
        /// <param name="sh">Shading.</param>
        public void ShowShading(PdfShading sh)
        {
            // The shading is required because it must be registered as a resource.
            if (sh == null)
            {
                throw new ArgumentNullException("sh");
            }

            // "sh" paints the shading directly, clipped by the current clip, without needing a
            // path.
            string name = this.graphics.BuildBuilder.SortActivator(sh);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " sh ");
        }

        #endregion

        #region Text operators

        /// <summary>
        /// Move to the start of the next line.
        /// </summary>
        public void MoveToStartOfNextTextLine()
        {
            // Uses the current leading, so SetTextLeading or MoveTextPositionAndSetLeading should
            // run first.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "T* ");
        }

        /// <summary>
        /// Set the character spacing.
        /// </summary>
        /// <param name="characterSpacing">Extra space between characters in unscaled text space units.</param>
        public void SetCharacterSpacing(double characterSpacing)
        {
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { characterSpacing });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tc ");
        }

        /// <summary>
        /// Move text position.
        /// </summary>
        /// <param name="tx">Displacement in x axis.</param>
        /// <param name="ty">Displacement in y axis.</param>
        public void MoveTextPosition(double tx, double ty)
        {
            // The offset is relative to the start of the current line, not to the last glyph
            // drawn.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { tx, ty });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Td ");
        }

        /// <summary>
        /// Same as MoveTextPosition, but also sets the leading parameter in the text state.
        /// </summary>
        /// <param name="tx">Displacement in x axis.</param>
        /// <param name="ty">Displacement in y axis.</param>
        public void MoveTextPositionAndSetLeading(double tx, double ty)
        {
            // Also sets the leading to -ty, so a ty of -14 gives a leading of 14.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { tx, ty });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "TD ");
        }

        /// <summary>
        /// Set the text font and size.
        /// </summary>
        /// <param name="font">Font name that appears in the Font subdictionary of the current resource dictionary.</param>
        /// <param name="size">Font size.</param>
        public void SetTextFontAndSize(PdfFont font, double size)
        {
            // A font is required because it must be registered and referenced by name.
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            // The font name is written before the size, matching the operand order "name size Tf".
            string name = this.graphics.BuildBuilder.HideActivator(font);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " ");
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { size });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tf ");
        }

        /// <summary>
        /// Show text string.
        /// </summary>
        /// <param name="text">Text string.</param>
        public void ShowText(PdfCosBinaryString text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // The string is saved in COS syntax so it is correctly delimited before the operator.
            PdfSaveContext dic = new PdfSaveContext(0, this.graphics.SearchPlugin.InternalStream, new PassThroughSecurityHandler(), false);
            text.Save(dic, 0);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tj ");
        }

        /// <summary>
        /// Show text positioning individual glyphs.
        /// </summary>
        /// <param name="textArray">Text array.</param>
        public void ShowTextArray(PdfCosArray textArray)
        {
            if (textArray == null)
            {
                throw new ArgumentNullException("textArray");
            }

            // The array may mix strings and numeric adjustments; it is saved in COS syntax before
            // "TJ".
            PdfSaveContext dic = new PdfSaveContext(0, this.graphics.SearchPlugin.InternalStream, new PassThroughSecurityHandler(), false);
            textArray.Save(dic, 0);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "TJ ");
        }

        /// <summary>
        /// Set the text leading.
        /// </summary>
        /// <param name="textLeading">Leading.</param>
        public void SetTextLeading(double textLeading)
        {
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { textLeading });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "TL ");
        }

        /// <summary>
        /// Move text position, and set the text line matrix Tlm and the text matrix Tm.
        /// </summary>
        /// <param name="a">Value of position [1, 1] in the 3×3 text matrix.</param>
        /// <param name="b">Value of position [1, 2] in the 3×3 text matrix.</param>
        /// <param name="c">Value of position [2, 1] in the 3×3 text matrix.</param>
        /// <param name="d">Value of position [2, 2] in the 3×3 text matrix.</param>
        /// <param name="e">Value of position [3, 1] in the 3×3 text matrix.</param>
        /// <param name="f">Value of position [3, 2] in the 3×3 text matrix.</param>
        public void SetTextMatrix(double a, double b, double c, double d, double e, double f)
        {
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { a, b, c, d, e, f });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tm ");
        }

        /// <summary>
        /// Set the text rendering mode.
        /// </summary>
        /// <param name="textRenderingMode">TextRenderingMode determines whether showing text causes glyph outlines to be stroked, 
        /// filled, used as a clipping boundary, or some combination of the three operations.</param>
        public void SetTextRendering(PdfTextRenderingMode textRenderingMode)
        {
            // The rendering mode is written as an integer operand rather than a real number.
            PdfTokenWriter.WriteIntegers(this.graphics.SearchPlugin.InternalStream, new long[] { (int)textRenderingMode });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tr ");
        }

        /// <summary>
        /// Set the text rise.
        /// </summary>
        /// <param name="textRise">Value that pecifies the distance, in unscaled text space units, to move the baseline up or down from its default location.</param>
        public void SetTextRise(double textRise)
        {
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { textRise });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Ts ");
        }

        /// <summary>
        /// Set the word spacing
        /// </summary>
        /// <param name="wordSpacing">Extra space added to each ASCII space, in unscaled text space units.</param>
        public void SetWordSpacing(double wordSpacing)
        {
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { wordSpacing });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tw ");
        }

        /// <summary>
        /// Set horizontal scaling.
        /// </summary>
        /// <param name="horizontalScaling">Percentage of the normal width to be used.</param>
        public void SetTextHorizontalScaling(double horizontalScaling)
        {
            // The value is a percentage: 100 is normal width and 50 is half width.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { horizontalScaling });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "Tz ");
        }

        #endregion

        #region  Curve operators

        /// <summary>
        /// Append a cubic Bezier curve to the current path, using the current point and (x2, y2) as control points
        /// and ending at (x3, y3).
        /// </summary>
        /// <param name="x2">The x coordinate of the second control point.</param>
        /// <param name="y2">The y coordinate of the second control point.</param>
        /// <param name="x3">The x coordinate of the curve end point.</param>
        /// <param name="y3">The y coordinate of the curve end point.</param>
        public void VCurveTo(double x2, double y2, double x3, double y3)
        {
            // Only the second control point and the end point are written; the current point
            // serves as the first control point.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x2, y2, x3, y3 });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "v ");
        }

        /// <summary>
        /// Append a cubic Bezier curve to the current path, using (x1, y1) and (x3, y3) as control points
        /// and ending at (x3, y3).
        /// </summary>
        /// <param name="x1">The x coordinate of the first control point.</param>
        /// <param name="y1">The y coordinate of the first control point.</param>
        /// <param name="x3">The x coordinate of the curve end point.</param>
        /// <param name="y3">The y coordinate of the curve end point.</param>
        public void YCurveTo(double x1, double y1, double x3, double y3)
        {
            // The end point also serves as the second control point, so only four values are
            // written.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { x1, y1, x3, y3 });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "y ");
        }

        #endregion
        
        #region  Line and clipping operators

        /// <summary>
        /// Set the line width in the graphics state.
        /// </summary>
        /// <param name="lineWidth">The new line width in user space units.</param>
        public void SetLineWidth(double lineWidth)
        {
            // A width of 0 asks for the thinnest line the device can render.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { lineWidth });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "w ");
        }

        /// <summary>
        /// Modify the current clipping path by intersecting it with the current path, using fill parameter to determine the region inside the path.
        /// </summary>
        /// <param name="fillMode">Fill mode.</param>
        public void SetClipPath(PdfFillMode fillMode)
        {
            // Only NonZeroWinding gives "W"; any other mode gives "W*". The clip applies only
            // after the next painting or EndPath operator.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, (fillMode == PdfFillMode.NonZeroWinding) ? "W " : "W* ");
        }

        /// <summary>
        /// Set the line dash pattern in the graphics state.
        /// </summary>
        /// <param name="dashPhase">the distance into the dash pattern at which to start the dash.</param>
        /// <param name="dashPattern">An array of numbers specifying the lengths of alternating dashes and gaps.</param>
        public void SetLineDashPattern(double dashPhase, double[] dashPattern)
        {
            // The brackets are always written, so a null or empty pattern yields "[]", which gives
            // a solid line.
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "[");
            
            if (dashPattern != null && dashPattern.Length > 0)
            {
                PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, dashPattern);
            }

            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "]");
            // The phase follows the array, giving "[pattern] phase d". For example, [3 2] with
            // phase 1 starts the line one unit into the first dash.
            PdfTokenWriter.WriteNumbers((Stream)this.graphics.SearchPlugin.InternalStream, new double[] { dashPhase });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, "d ");
        }

        /// <summary>
        /// Paint the specified image.
        /// </summary>
        /// <param name="image">Image</param>
        public void ShowImage(PdfImage image)
        {
            // The image's dictionary is registered as an XObject resource, and "Do" refers to it
            // by the returned name.
            string name = this.graphics.BuildBuilder.ListResource(image.CosDictionary);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " Do ");
        }

        /// <summary>
        /// Paint the specified XObject form.
        /// </summary>
        /// <param name="xObject">Form.</param>
        public void ShowFormXObject(PdfFormXObject xObject)
        {
            // Forms are registered in the same way as images and are painted with the same "Do"
            // operator.
            string name = this.graphics.BuildBuilder.ListResource(xObject.CosDictionary);
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, name + " Do ");
        }

        #endregion
    }
}
