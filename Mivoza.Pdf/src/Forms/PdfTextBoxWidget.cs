/*
 * Builds the normal appearance stream for a text box widget: it sizes a form XObject to the widget
 * rectangle, swapping width and height for quarter-turn rotations. It then clips to the inner
 * border and, for comb fields, draws cell separators. Finally it writes the field text as PDF text
 * operators. The Align property reads the Q entry inherited through the Parent chain, and changing
 * it re-runs DeployNode. DeployNode auto-fits the font when the font size is 0, then lays the text
 * out as one line, wrapped lines or one character per comb cell. It also updates the DR and DA
 * entries in DisposeToolbar and the XObject's Resources.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents a text box widget annotation.
    /// </summary>
    public class PdfTextBoxWidget : PdfFieldWidget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfTextBoxWidget"/> class.
        /// </summary>
        public PdfTextBoxWidget()
        {
        }

        internal PdfTextBoxWidget(PdfCosDictionary cosDictionary)
            : base(cosDictionary)
        {
        }

        /// <summary>
        /// Field cast to a text box field; null when the attached field is another type.
        /// </summary>
        internal PdfTextBoxField EnableReference
        {
            get { return Field as PdfTextBoxField; }
        }

        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        public PdfStringHorizontalAlign Align
        {
            get
            {
                // Q is inheritable, so the lookup starts at this dictionary and climbs Parent
                // links until some level defines it. For example, if the widget has no Q and its
                // parent has Q 2, the getter returns 2. If no level defines it, the result is 0.
                PdfCosDictionary parent = DisposeToolbar[PdfNames.Parent] as PdfCosDictionary;
                int align = DisposeToolbar.InsertDrive(PdfNames.Q, -1);
                while (align == -1 && parent != null)
                {
                    align = parent.InsertDrive(PdfNames.Q, -1);
                    parent = parent[PdfNames.Parent] as PdfCosDictionary;
                }

                if (align == -1)
                {
                    align = 0;
                }

                return unchecked((PdfStringHorizontalAlign)align);
            }
            set
            {
                // Comparing with the effective (possibly inherited) value avoids writing a
                // redundant Q and rebuilding the appearance.
                if (value != Align)
                {
                    double align = unchecked((int)value);
                    DisposeToolbar[PdfNames.Q] = new PdfCosNumber(align);

                    // The stored appearance is built from Align, so it must be regenerated after Q
                    // changes.
                    DeployNode();
                }
            }
        }

        internal override void DeployNode()
        {
            // With an empty rectangle there is nothing to draw, and any existing appearance is
            // kept.
            if (HideServer.IsEmpty)
            {
                return;
            }

            PdfStandardRectangle boundsRect = HideServer;
            int rotation = Rotation;

            double width = boundsRect.Width;
            double height = boundsRect.Height;

            // At 90 or 270 degrees the content is drawn in rotated space, so the form's box uses
            // the rectangle's height as width. A 100x20 box becomes a 20x100 form.
            if (rotation == 90 || rotation == 270 || rotation == -90 || rotation == -270)
            {
                double swapDouble = width;
                width = height;
                height = swapDouble;
            }

            NormalAppearance = new PdfAnnotationAppearance(width, height);

            NormalAppearance.Graphics.RebuildControl();

            // AllocateDialog supplies the form Matrix that maps the possibly swapped box back onto
            // the rotated rectangle.
            PdfCosArray matrixArray = AllocateDialog();
            appearance.ContentStreamContainer[PdfNames.Matrix] = matrixArray;

            SelectSolution(appearance);

            // The margin array is indexed left, bottom, right, top. The clip rectangle is the box
            // inset by those four values, so text cannot spill over the border.
            double[] margin = ExitClient(appearance, false);
            PdfOperatorWriter.Rectangle(appearance.Graphics.SearchPlugin.InternalStream, margin[0], margin[1], width - margin[0] - margin[2], height - margin[1] - margin[3], 0);
            PdfOperatorWriter.Clip(appearance.Graphics.SearchPlugin.InternalStream);

            double cellWidth = 0;
            if (EnableReference.Comb)
            {
                // Each comb cell gets an equal share of the width. For width 100 and MaxLength 5,
                // cells are 20 wide and separators fall at x = 20, 40, 60 and 80.
                cellWidth = width / EnableReference.MaxLength;
                if (EnableReference.DisconnectServer["/XFld"] != null && margin[0] > 0)
                {
                    PdfPen comblePen = new PdfPen(BorderColor, 1);
                    for (int p = 1; p < EnableReference.MaxLength; p++)
                    {
                        appearance.Graphics.DrawLine(comblePen, p * cellWidth, 0, p * cellWidth, height);
                    }
                }
            }

            // Without a font only the border, clip and comb lines are emitted. The text part and
            // the DR/DA updates are skipped.
            if (Font == null)
            {
                return;
            }

            PdfCosDictionary drDictionary = DisposeToolbar[PdfNames.DR] as PdfCosDictionary;
            if (drDictionary == null)
            {
                drDictionary = new PdfCosDictionary();
                DisposeToolbar[PdfNames.DR] = drDictionary;
            }

            // DR/Font is replaced by a new dictionary holding only this font, so any other fonts
            // listed there before are dropped.
            PdfCosDictionary drFont = new PdfCosDictionary();
            drDictionary[PdfNames.Font] = drFont;

            drFont[Font.DisableForm] = Font.SelectConfig;

            // The default appearance string is built from the widget's own Font and TextColor. It
            // does not use the possibly substituted font chosen below.
            string formatColor = InsertDrive(Font, TextColor);

            DisposeToolbar[PdfNames.DA] = new PdfCosString(formatColor);

            string newValue = EnableReference.Text ?? "";
            PdfFont mDPIFont = appearanceFont;

            if (mDPIFont == null)
            {
                mDPIFont = Font;
                var trueTypeFont = mDPIFont as PdfTrueTypeFont;
                if (trueTypeFont != null)
                {
                    // If the TrueType font cannot show the value, ToggleSelection supplies the
                    // font actually used for drawing. An explicit appearanceFont bypasses this
                    // check.
                    if (!trueTypeFont.GenerateDomain.ShowServer(newValue))
                    {
                        mDPIFont = trueTypeFont.ToggleSelection();
                    }
                }
            }

            // CloseActivator is given the text before the font is registered and any glyph bytes
            // are produced.
            mDPIFont.CloseActivator(newValue);

            PdfCosDictionary resources = appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                appearance.ContentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary resourceFonts = resources[PdfNames.Font] as PdfCosDictionary;
            if (resourceFonts == null)
            {
                resourceFonts = new PdfCosDictionary();
                resources[PdfNames.Font] = resourceFonts;
            }

            // The drawing font goes into the XObject's own Resources under its resource name, so
            // the Tf operator written below resolves inside the stream.
            resourceFonts[mDPIFont.DisableForm] = mDPIFont.SelectConfig;

            PdfCosArray procSet = new PdfCosArray();
            procSet.Add(PdfNames.PDF);
            procSet.Add(PdfNames.Text);
            procSet.Add(PdfNames.ImageC);
            procSet.Add(PdfNames.ImageB);
            procSet.Add(PdfNames.ImageI);

            resources[PdfNames.ProcSet] = procSet;

            // Opens the marked-content section and the text object, and sets fill rendering mode 0
            // and zero character spacing before any glyphs.
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "/Tx BMC\nBT\n0 Tr\n0 Tc\n");

            string operatorFont = InsertDrive(mDPIFont, TextColor);

            // This is the float 1.2 widened to double; each line advances by font size times this
            // factor.
            double lineSpacing = 1.2000000476837158;
            List<string> lines = null;
            // A size of 0 on the field font means auto-size. The fitting below changes
            // mDPIFont.Size, which may be the shared Font object, and the end of the method undoes
            // that.
            bool autoFont = (Font.Size == 0);

            if (autoFont)
            {
                // Auto-fit starts from 10 points. Empty text keeps 10.
                mDPIFont.Size = 10;

                if (newValue != "")
                {
                    if (EnableReference.Multiline)
                    {
                        PdfStringLayoutOptions options = new PdfStringLayoutOptions();

                        if (Field.Form == null || Field.Form.FormFillOptions.PaddingForMultilineTextBoxFields)
                        {
                            options.Width = width - 4;
                        }
                        else
                        {
                            options.Width = width - 4;
                        }

                        options.ForceLongWordsWrap = true;
                        bool flag = false;
                        lines = TextLayoutHelper.SearchPartition(newValue, mDPIFont, options);

                        // Wrapping is redone after each 0.25-point step, because a smaller font
                        // can change the number of lines. For example, with height 30 and three
                        // lines, 10pt needs 36 and 8.5pt needs 30.6. At 8.25pt it needs 29.7, so
                        // the loop stops, provided the line count holds. The size is never taken
                        // below 4.
                        while (lines.Count * mDPIFont.Size * lineSpacing > height && !flag)
                        {
                            mDPIFont.Size = mDPIFont.Size - 0.25;
                            if (mDPIFont.Size <= 4)
                            {
                                mDPIFont.Size = 4;
                                flag = true;
                            }

                            lines = TextLayoutHelper.SearchPartition(newValue, mDPIFont, options);
                        }
                    }
                    else
                    {
                        double textWidth = mDPIFont.DeployClient(newValue);
                        // A single line is scaled to fill the width less 2 points per side. Text
                        // 50 wide at 10pt in a 104-wide box gives factor 2, so the size becomes
                        // 20pt.
                        double scaleFactor = (width - 4) / textWidth;
                        mDPIFont.Size = mDPIFont.Size * scaleFactor;

                        if (mDPIFont.Size < 4)
                        {
                            mDPIFont.Size = 4;
                        }

                        // The glyph box height is in 1/1000 em units times size. If it reaches the
                        // box height, the size is cut so the glyphs take 80% of the height: 20pt
                        // with a 1000-unit box in a 15-high field becomes 12pt.
                        double heightFont = (mDPIFont.Metrics.BoundingBox.URY - mDPIFont.Metrics.BoundingBox.LLY) * mDPIFont.Size / 1000;
                        if (heightFont >= height)
                        {
                            mDPIFont.Size = mDPIFont.Size * (0.8 * height) / heightFont;
                        }
                    }
                }


                // The Tf operator is rebuilt so that it carries the fitted size rather than the
                // starting value.
                operatorFont = InsertDrive(mDPIFont, TextColor);
            }

            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, operatorFont);
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "\n");

            bool xfaForm = (Field.Form != null && Field.Form.CosDictionary[PdfNames.XFA] != null);

            double lowerPaddingY = 0;

            // calculate start y text coordinate
            if (EnableReference.Multiline)
            {
                PdfStringLayoutOptions options = new PdfStringLayoutOptions();

                if (Field.Form == null || Field.Form.FormFillOptions.PaddingForMultilineTextBoxFields)
                {
                    options.Width = width - 4;
                }
                else
                {
                    options.Width = width - 4;
                }

                options.ForceLongWordsWrap = true;
                // The layout is redone with the final font size. Without auto-size, this is the
                // only wrapping pass.
                lines = TextLayoutHelper.SearchPartition(newValue, mDPIFont, options);

                if (!xfaForm)
                {
                    // Because && binds tighter than ||, the padded baseline is used when there is
                    // no form, or when multiline padding is on and the size is fixed.
                    if (Field.Form == null || Field.Form.FormFillOptions.PaddingForMultilineTextBoxFields && !autoFont)
                    {
                        // if top padding enabled then minimum height will be font size + 2
                        lowerPaddingY = height - 2 - mDPIFont.Size * lineSpacing;
                    }
                    else
                    {
                        lowerPaddingY = height - mDPIFont.Size;
                    }
                }
                else
                {
                    // if XFA form don't use top padding
                    lowerPaddingY = height - 1 - mDPIFont.TestStream;
                }
            }
            else
            {
                lines = new List<string>();
                lines.Add(newValue);

                // A single line is centred vertically using the font's TestStream value.
                lowerPaddingY = (height - mDPIFont.TestStream) / 2;

                if (mDPIFont.Metrics != null)
                {
                    // Descent is negative in font units, so this is the depth below the baseline
                    // in points. If it exceeds the centring offset, the baseline is raised to keep
                    // descenders inside the box.
                    double lowerPaddingDesc = -mDPIFont.Size * mDPIFont.Metrics.Descent / 1000;

                    if (lowerPaddingDesc > lowerPaddingY)
                    {
                        lowerPaddingY = lowerPaddingDesc;

                        double lowerPaddingAsc = mDPIFont.Size * mDPIFont.Metrics.Ascent / 1000;

                        if (lowerPaddingAsc + lowerPaddingDesc > height)
                        {
                            // When ascent plus descent is taller than the box, the box is shared
                            // in proportion. At 12pt with ascent 800, descent -200 and height 10,
                            // the offsets are 9.6 and 2.4, so the baseline sits at 10 * 2.4 / 12 =
                            // 2.
                            lowerPaddingY = height * lowerPaddingDesc / (lowerPaddingAsc + lowerPaddingDesc);
                        }
                    }
                }
            }

            // A negative start, from a box shorter than the font, is replaced by a 1-point offset.
            if (lowerPaddingY < 0)
            {
                lowerPaddingY = 1;
            }

            double transformY = lowerPaddingY;
            double xPadding = margin[0] * 2;
            double prevX = 0;

            // render text
            if (!EnableReference.Comb)
            {
                if (autoFont)
                {
                    if (EnableReference.Multiline)
                    {
                        double fitHeight = lines.Count * mDPIFont.Size * lineSpacing;

                        // A last check after the final wrap: if the lines still overflow, the size
                        // is scaled so that the total line height equals the box height. A new Tf
                        // is emitted, and the first baseline is recomputed with the same rule as
                        // above.
                        if (fitHeight > height)
                        {
                            mDPIFont.Size = mDPIFont.Size * height / fitHeight;

                            operatorFont = InsertDrive(mDPIFont, TextColor);
                            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, operatorFont);
                            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "\n");

                            if (Field.Form == null || Field.Form.FormFillOptions.PaddingForMultilineTextBoxFields && !autoFont)
                            {
                                // if top padding enabled then minimum height will be font size + 2
                                transformY = height - 2 - mDPIFont.Size * lineSpacing;
                            }
                            else
                            {
                                transformY = height - mDPIFont.Size;
                            }
                        }
                    }
                }

                // Td is relative. The first line moves to (xPadding, transformY), and each later
                // line moves by the change in xPadding and down by one line height, so each line
                // can have its own alignment.
                for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
                {
                    switch (Align)
                    {
                        case PdfStringHorizontalAlign.Left:
                        case PdfStringHorizontalAlign.Justified:
                            // Left and justified text starts at twice the left margin, but never
                            // closer than 2 points to the edge.
                            xPadding = System.Math.Max(margin[0] * 2, 2);
                            break;
                        case PdfStringHorizontalAlign.Center:
                            xPadding = (width - mDPIFont.DeployClient(lines[lineIndex])) / 2;
                            break;
                        case PdfStringHorizontalAlign.Right:
                            xPadding = width - (margin[2] + 2) - mDPIFont.DeployClient(lines[lineIndex]);
                            break;
                    }

                    PdfTokenWriter.WriteNumbers(appearance.Graphics.SearchPlugin.InternalStream, new[] { xPadding - prevX, transformY });
                    PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "Td\n");

                    // Trailing line breaks left by the wrapper are removed before encoding, so
                    // they are not drawn as glyphs.
                    byte[] textBytes = mDPIFont.SelectAssembly(lines[lineIndex].TrimEnd('\r', '\n'), false);
                    appearance.Graphics.SearchPlugin.InternalStream.Write(textBytes, 0, textBytes.Length);

                    PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, " Tj\n");

                    prevX = xPadding;
                    transformY = -mDPIFont.Size * lineSpacing;
                }
            }
            else
            {
                int cellNumberOffset = 0;

                switch (Align)
                {
                    case PdfStringHorizontalAlign.Left:
                        cellNumberOffset = 0;
                        break;
                    case PdfStringHorizontalAlign.Right:
                        // Right alignment shifts the characters so that the last one lands in the
                        // last cell. For MaxLength 5 and "abc", the offset is 2.
                        cellNumberOffset = EnableReference.MaxLength - newValue.Length;
                        break;
                }

                double prevPositionX = 0;

                for (int charIndex = 0; charIndex < newValue.Length; charIndex++)
                {
                    string charValue = EnableReference.Text.Substring(charIndex, 1);

                    double charWidth = mDPIFont.DeployClient(charValue);

                    // try center char in cell
                    double transformX = (cellNumberOffset + charIndex) * cellWidth + (cellWidth - charWidth) / 2;

                    double deltaX = transformX - prevPositionX;

                    PdfTokenWriter.WriteNumbers(appearance.Graphics.SearchPlugin.InternalStream, new[] { deltaX, transformY });
                    PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "Td\n");

                    byte[] textBytes = mDPIFont.SelectAssembly(newValue.Substring(charIndex, 1), false);
                    appearance.Graphics.SearchPlugin.InternalStream.Write(textBytes, 0, textBytes.Length);

                    PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, " Tj\n");

                    prevPositionX = transformX;
                    // Only the first Td carries the baseline height; later characters move
                    // horizontally only.
                    transformY = 0;
                }
            }

            if (autoFont)
            {
                // If auto-fit changed the shared Font object, its size is set back to 0 so that
                // the next rebuild auto-fits again.
                if (ReferenceEquals(Font, mDPIFont))
                {
                    Font.Size = 0; // restore font size
                }
            }

            // Closes the text object and the marked-content section opened before the Tf operator.
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "ET\nEMC\n");

            appearance.Graphics.CompressAndClose();
        }
    }
} // namespace Mivoza.Pdf.Forms
