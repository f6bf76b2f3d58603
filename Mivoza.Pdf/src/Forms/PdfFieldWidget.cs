/*
 * Wraps a form field's widget annotation and reads and writes its appearance settings directly in
 * the widget's DisposeToolbar dictionary. Border style is kept in /BS; border colour, background
 * colour and rotation in /MK; text font and colour in the /DA string; visibility in /F; focus
 * actions in /AA. Many setters edit these entries and then call DeployNode. InsertDrive and
 * FormatNode write /DA, while the TextColor getter and SelectResource parse it back, so the
 * operators written and the operators read must stay in step. SelectSolution and ExitClient paint
 * the background and stroke the border into an appearance stream, and TabOrder reorders the widget
 * within its page's annotation list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a widget annotation of field.
	/// </summary>
	public class PdfFieldWidget : PdfAnnotation
    {
        /// <summary>
        /// Owning field. PdfFieldWidgetCollection sets it when the widget is added and clears it to
        /// null on removal, so null means the widget belongs to no field.
        /// </summary>
        private PdfField field;
        /// <summary>
        /// Cached focus action, kept in step with the /AA /Fo entry. DeleteReference loads it from
        /// /AA, and the Focus setter writes it back through EnableConfig.
        /// </summary>
        private PdfAction focusAction;
        /// <summary>
        /// Cached blur action, handled the same way as focusAction but under /Bl.
        /// </summary>
        private PdfAction blurAction;
        /// <summary>
        /// Font named by the Tf operator in /DA. It is filled by SelectResource from the widget's
        /// font resources or assigned through Font, and the TextColor setter uses it when /DA is
        /// rewritten.
        /// </summary>
        private PdfFont font;
        /// <summary>
        /// Kept separately from font; this class only stores and returns it.
        /// </summary>
        protected PdfFont appearanceFont;

        #region Constructor

        /// <summary>
        /// A new widget starts with /Subtype /Widget and a /BS dictionary whose /W is 1. This
        /// matches the BorderWidth default of 1 used when /BS is absent.
        /// </summary>
        internal PdfFieldWidget() : base()
        {
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Widget;
            PdfCosDictionary dictstandardsse = new PdfCosDictionary();
            dictstandardsse[PdfNames.S] = PdfNames.S;
            dictstandardsse[PdfNames.W] = new PdfCosNumber(1);
            DisposeToolbar[PdfNames.BS] = dictstandardsse;

            annotationType = PdfAnnotationType.Widget;
        }

        /// <summary>
        /// Wraps an existing dictionary. Calling DeleteReference here loads /Fo and /Bl from /AA,
        /// so Focus and Blur report the stored actions.
        /// </summary>
        internal PdfFieldWidget(PdfCosDictionary dictionary) : base(dictionary)
        {
            annotationType = PdfAnnotationType.Widget;
            DeleteReference();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the field widget owner.
        /// </summary>
        public PdfField Field
        {
            get { return this.field; }
            internal set { this.field = value; }
        }

        /// <summary>
        /// Gets or sets an action to be performed when an annotation receives the input focus.
        /// </summary>
        public PdfAction Focus
        {
            get { return this.focusAction; }
            // The field and the /AA entry are updated together; DeleteReference reads the same /Fo
            // key back.
            set { this.focusAction = value; EnableConfig("/Fo", focusAction); }
        }

        /// <summary>
        /// Gets or sets an action to be performed when an annotation loses the input focus.
        /// </summary>
        public PdfAction Blur
        {
            get { return this.blurAction; }
            set { this.blurAction = value; EnableConfig("/Bl", blurAction); }
        }

        /// <summary>
        /// Gets the border Color of the widget.
        /// </summary>
        public PdfColor BorderColor
        {
            get
            {
                PdfColor color = null;
                // /MK holds the appearance characteristics. When /MK or its /BC array is missing,
                // the getter returns null, meaning no border colour.
                PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

                if (characteristicsDictionary != null)
                {
                    PdfCosArray array = characteristicsDictionary.ListCommand("/BC", null);
                    if (array != null)
                    {
                        double[] allocateReplica = array.ReplaceContext();
                        // The component count picks the colour space: 1 gives gray, 3 gives RGB
                        // and 4 gives CMYK, while any other length leaves color null. RGB
                        // components in 0..1 are scaled to bytes with rounding; for example, 0.5
                        // gives 0.5*255+0.5 = 128.
                        switch (allocateReplica.Length)
                        {
                            case 1:
                                color = new PdfGrayColor(allocateReplica[0]);
                                break;
                            case 3:
                                color = new PdfRgbColor((byte)(allocateReplica[0] * 255 + .5), (byte)(allocateReplica[1] * 255 + .5), (byte)(allocateReplica[2] * 255 + .5));
                                break;
                            case 4:
                                color = new PdfCmykColor(allocateReplica[0], allocateReplica[1], allocateReplica[2], allocateReplica[3]);
                                break;
                        }
                    }
                }

                return color;
            }
            set
            {
                if (value != null)
                {
                    // Only colours whose component count the getter can map back are accepted.
                    // Anything else throws before any entry is touched.
                    if ((value.ColorSpace.Type != PdfColorSpaceType.Gray) && (value.ColorSpace.Type != PdfColorSpaceType.Rgb) && (value.ColorSpace.Type != PdfColorSpaceType.Cmyk))
                    {
                        throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
                    }

                    // /MK is created on demand, and the /BC array is rebuilt from
                    // value.ShowServer, replacing any previous border colour.
                    PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
                    if (characteristicsDictionary == null)
                    {
                        characteristicsDictionary = new PdfCosDictionary();
                        DisposeToolbar[PdfNames.MK] = characteristicsDictionary;
                    }

                    PdfCosArray backgroundColorArray = new PdfCosArray(value.ShowServer);
                    characteristicsDictionary[PdfNames.BC] = backgroundColorArray;
                }
                else
                {
                    // Null removes /BC, and also removes /MK once it has no other entries, so no
                    // empty characteristics dictionary is left behind.
                    PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
                    if (characteristicsDictionary != null)
                    {
                        characteristicsDictionary[PdfNames.BC] = null;
                        if (characteristicsDictionary.Count == 0)
                        {
                            DisposeToolbar[PdfNames.MK] = null;
                        }
                    }
                }

                // DeployNode runs on both branches, including when nothing was stored.
                DeployNode();
            }
        }

        /// <summary>
        /// Gets the border width of the widget.
        /// </summary>
        public double BorderWidth
        {
            get
            {
                // 1 is returned when /BS is missing. Otherwise the /W lookup on /BS decides, with
                // 1 given as its second argument.
                double borderWidth = 1;
                PdfCosDictionary borderStyle = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                if (borderStyle != null)
                {
                    borderWidth = borderStyle.DeployNode("/W", 1);
                }

                return borderWidth;
            }
            set
            {
                // Zero is allowed and makes ExitClient skip the border stroke; negative widths
                // throw.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                // Setting the current width again does nothing, so DeployNode is not called.
                if (value != BorderWidth)
                {
                    PdfCosDictionary borderStyle = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                    if (borderStyle == null)
                    {
                        // A recreated /BS gets an /S entry, as in the constructor, before /W is
                        // written.
                        borderStyle = new PdfCosDictionary();
                        DisposeToolbar[PdfNames.BS] = borderStyle;
                        borderStyle[PdfNames.S] = PdfNames.S;
                    }

                    borderStyle[PdfNames.W] = new PdfCosNumber(value);
                    DeployNode();
                }
            }
        }
        /// <summary>
        /// Gets the background color of the widget.
        /// </summary>
        public PdfColor BackgroundColor
        {
            get
            {
                PdfColor fillColor = null;
                // Same pattern as BorderColor but reads the /MK /BG array. Null means no
                // background, and SelectSolution then paints nothing.
                PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

                if (characteristicsDictionary != null)
                {
                    PdfCosArray array = characteristicsDictionary.ListCommand("/BG", null);
                    if (array != null)
                    {
                        double[] allocateReplica = array.ReplaceContext();
                        // Same mapping as BorderColor: 1, 3 or 4 components give gray, RGB or
                        // CMYK, and other lengths give null.
                        switch (allocateReplica.Length)
                        {
                            case 1:
                                fillColor = new PdfGrayColor(allocateReplica[0]);
                                break;
                            case 3:
                                fillColor = new PdfRgbColor((byte)(allocateReplica[0] * 255 + .5), (byte)(allocateReplica[1] * 255 + .5), (byte)(allocateReplica[2] * 255 + .5));
                                break;
                            case 4:
                                fillColor = new PdfCmykColor(allocateReplica[0], allocateReplica[1], allocateReplica[2], allocateReplica[3]);
                                break;
                        }
                    }
                }

                return fillColor;
            }
            set
            {
                if (value != null)
                {
                    // Rejects colour spaces the getter could not read back, before /MK is created.
                    if ((value.ColorSpace.Type != PdfColorSpaceType.Gray) && (value.ColorSpace.Type != PdfColorSpaceType.Rgb) && (value.ColorSpace.Type != PdfColorSpaceType.Cmyk))
                    {
                        throw new ArgumentOutOfRangeException("BackgroundColor", "BackgroundColor must be Gray, RGB or CMYK.");
                    }

                    PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
                    if (characteristicsDictionary == null)
                    {
                        characteristicsDictionary = new PdfCosDictionary();
                        DisposeToolbar[PdfNames.MK] = characteristicsDictionary;
                    }

                    PdfCosArray backgroundColorArray = new PdfCosArray(value.ShowServer);
                    characteristicsDictionary[PdfNames.BG] = backgroundColorArray;
                }
                else
                {
                    // Null removes /BG, and also removes /MK when nothing else is left in it.
                    PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
                    if (characteristicsDictionary != null)
                    {
                        characteristicsDictionary[PdfNames.BG] = null;
                        if (characteristicsDictionary.Count == 0)
                        {
                            DisposeToolbar[PdfNames.MK] = null;
                        }
                    }
                }

                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets the text color of the widget.
        /// </summary>
        public PdfColor TextColor
        {
            get
            {
                PdfColor fillColor = null;
                // The colour comes from the operators in the /DA string, not from /MK; an empty
                // /DA gives null.
                string DefaultString = AcroFormHelper.GetDefaultAppearance(DisposeToolbar);
                if (DefaultString != "")
                {
                    // Tokens are split on spaces and line breaks only, so font names keep their
                    // leading slash here.
                    string[] parameters = DefaultString.Split(new Char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    // The scan runs from the last token backwards and stops at the first colour
                    // found, so the last colour operator in /DA wins. For example, "/Helv 12 Tf 0
                    // 0 1 rg" hits rg at index 6 and reads r, g, b from indices 3, 4, 5, giving
                    // RGB bytes 0, 0, 255.
                    for (int i = parameters.Length - 1; i >= 0; --i)
                    {
                        var opOperation = parameters[i];
                        switch (opOperation)
                        {
                            case "g":
                                // Operands come before their operator, so for g the single gray
                                // value is the token just before it.
                                fillColor = new PdfGrayColor(double.Parse(parameters[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture));
                                break;
                            case "rg":
                                double b = double.Parse(parameters[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture);
                                double g = double.Parse(parameters[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture);
                                double r = double.Parse(parameters[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture);

                                fillColor = new PdfRgbColor((byte)(r * 255 + .5), (byte)(g * 255 + .5), (byte)(b * 255 + .5));
                                break;
                            case "k":
                                // k operands are read backwards: the k value is nearest the
                                // operator and c is four tokens back.
                                double k = double.Parse(parameters[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture);
                                double y = double.Parse(parameters[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture);
                                double m = double.Parse(parameters[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture);
                                double c = double.Parse(parameters[i - 4], NumberStyles.Float, CultureInfo.InvariantCulture);

                                fillColor = new PdfCmykColor(c, m, y, k);
                                break;
                            // sc has no fixed operand count, so numbers are gathered backwards
                            // until a non-numeric token, and their count picks gray, RGB or CMYK.
                            // For example, "0.2 0.4 0.6 0.8 sc" yields four components and a CMYK
                            // colour.
                            case "sc":
                                List<double> components = new List<double>();
                                for (int j = i - 1; j >= 0; --j)
                                {
                                    double component = 0;
                                    if (double.TryParse(parameters[j], NumberStyles.Float, CultureInfo.InvariantCulture, out component))
                                    {
                                        components.Insert(0, component);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                switch (components.Count)
                                {
                                    case 1:
                                        fillColor = new PdfGrayColor(components[0]);
                                        break;
                                    case 3:
                                        fillColor = new PdfRgbColor((byte)(components[0] * 255 + .5), (byte)(components[1] * 255 + .5), (byte)(components[2] * 255 + .5));
                                        break;
                                    case 4:
                                        fillColor = new PdfCmykColor(components[0], components[1], components[2], components[3]);
                                        break;
                                }
                                break;
                            default:
                                break;
                        }

                        // Unrecognised tokens, and an sc whose count is not 1, 3 or 4, leave
                        // fillColor null, so the scan continues further back.
                        if (fillColor != null)
                        {
                            break;
                        }
                    }
                }

                return fillColor;
            }
            set
            {
                if (value != null)
                {
                    // Null skips validation and is passed on as no colour.
                    if ((value.ColorSpace.Type != PdfColorSpaceType.Gray) && (value.ColorSpace.Type != PdfColorSpaceType.Rgb) && (value.ColorSpace.Type != PdfColorSpaceType.Cmyk))
                    {
                        throw new ArgumentOutOfRangeException("TextColor", "TextColor must be Gray, RGB or CMYK.");
                    }
                }

                // /DA is rebuilt from the cached font and the new colour. A null value writes /DA
                // with no colour operator, and a null font writes it with no Tf part.
                FormatNode(font, value);
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets the rotation of the widget.
        /// </summary>
        public override int Rotation
        {
            get
            {
                int rotation = 0;
                // Rotation lives in /MK /R. It reads as 0 when /MK is missing, and the /R lookup
                // is given 0 as its second argument.
                PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

                if (characteristicsDictionary != null)
                {
                    rotation = characteristicsDictionary.InsertDrive("/R", 0);
                }

                return rotation;
            }
            set
            {
                // Only quarter turns are accepted; anything else throws before /MK is touched.
                if (value != 0 && value != 90 && value != 180 && value != 270)
                {
                    throw new ArgumentOutOfRangeException("Rotation");
                }

                // An unchanged value skips both the write and DeployNode. A new /MK is created
                // only when a change is needed.
                if (value != Rotation)
                {
                    PdfCosDictionary characteristicsDictionary = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
                    if (characteristicsDictionary == null)
                    {
                        characteristicsDictionary = new PdfCosDictionary();
                        DisposeToolbar[PdfNames.MK] = characteristicsDictionary;
                    }

                    characteristicsDictionary[PdfNames.R] = new PdfCosNumber(value);
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// Gets font of widget.
        /// </summary>
        public PdfFont Font
        {
            get
            {
                return this.font;
            }
            set
            {
                font = value;

                PdfTrueTypeFont trueTypeFont = this.font as PdfTrueTypeFont;
                if (trueTypeFont != null)
                {
                    trueTypeFont.UnregisterDeployment = false;
                }

                // TextColor is read from the current /DA as an argument before FormatNode
                // overwrites /DA, so changing the font keeps the existing text colour.
                FormatNode(this.font, TextColor);
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets font of widget apperance.
        /// </summary>
        public PdfFont AppearanceFont
        {
            get { return this.appearanceFont; }
            set { this.appearanceFont = value; }
        }

        /// <summary>
        /// Gets or sets visual property of widget.
        /// </summary>
        public PdfFieldWidgetVisibility Visibility
        {
            get
            {
                PdfFieldWidgetVisibility visibility = PdfFieldWidgetVisibility.Visible;
                // Flags are checked in priority order: Hidden wins over NoView, which wins over
                // Print. A widget with none of them maps to VisibleNonPrintable.
                int state = 3;
                if (Hidden)
                {
                    state = 0;
                }
                else if (NoView)
                {
                    state = 1;
                }
                else if (Print)
                {
                    state = 3;
                }
                else
                {
                    state = 2;
                }

                switch (state)
                {
                    case 3:
                        visibility = PdfFieldWidgetVisibility.Visible;
                        break;
                    case 2:
                        visibility = PdfFieldWidgetVisibility.VisibleNonPrintable;
                        break;
                    case 1:
                        visibility = PdfFieldWidgetVisibility.HiddenPrintable;
                        break;
                    case 0:
                        visibility = PdfFieldWidgetVisibility.Hidden;
                        break;
                }

                return visibility;
            }
            set
            {
                // The enum's integer is written straight into /F, replacing the whole flag value
                // stored there.
                DisposeToolbar[PdfNames.F] = new PdfCosNumber((int)value);
            }
        }

        /// <summary>
        /// Gets or sets the order in which the widget will be focused when the Tab key is pressed.
        /// </summary>
        public int TabOrder
        {
            get
            {
                // Tab order is the widget's zero-based position among the page's widget
                // annotations, counting only widgets. For example, annotations [link, widget A,
                // text, this] give -1, then 0 at A, then 1 at this. A widget with no page returns
                // -1.
                int indexOffset = -1;
                if (page != null)
                {
                    for (int i = 0; i < page.Annotations.Count; i++)
                    {
                        if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                        {
                            indexOffset++;
                        }

                        if (page.Annotations[i] == this)
                        {
                            break;
                        }
                    }
                }

                return indexOffset;
            }
            set
            {
                // Negative values are clamped to 0 rather than throwing.
                if (value < 0)
                {
                    value = 0;
                }

                int currentTabOrder = this.TabOrder;

                if (currentTabOrder != value)
                {
                    // Without a page nothing is moved.
                    if (page != null)
                    {
                        // widgetsToMove is the number of widgets to pass. The loops walk the
                        // annotation list in that direction, counting every step in moveOffset,
                        // widgets and other annotations alike, until enough widgets are passed.
                        // For example, [W0, link, this] at order 1 set to 0 steps past link and
                        // W0, giving moveOffset -2.
                        int widgetsToMove = value - currentTabOrder;
                        int moveOffset = 0;
                        int annotationIndex = page.Annotations.IndexOf(this);
                        if (widgetsToMove < 0)
                        {
                            for (int i = annotationIndex - 1; i >= 0; --i)
                            {
                                --moveOffset;
                                if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                                {
                                    ++widgetsToMove;
                                }

                                if (widgetsToMove == 0)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // If the target lies beyond the last widget, the walk runs to the end
                            // of the list and moveOffset reaches the last index.
                            for (int i = annotationIndex + 1; i < page.Annotations.Count; ++i)
                            {
                                ++moveOffset;
                                if (page.Annotations[i].Type == PdfAnnotationType.Widget)
                                {
                                    --widgetsToMove;
                                }

                                if (widgetsToMove == 0)
                                {
                                    break;
                                }
                            }
                        }

                        bool moveResult = page.Annotations.MoveAnnotation(this, moveOffset);
                    }
                }
            }
        }

        #endregion

        #region Overrides

        public override void Flatten(PdfStructureElement structureElement)
        {
            // Page is captured first and written back to this.page after base.Flatten, so the
            // removal below runs while the widget still refers to its original page. page is
            // cleared once the widget is detached.
            PdfPage existPage = this.Page;
            base.Flatten(structureElement);
            this.page = existPage;

            // When this is the field's last widget, the whole field is taken off the page's
            // Fields. Otherwise only this widget leaves the field's widget list, which goes
            // through PdfFieldWidgetCollection.RemoveItem.
            if (this.Field.Widgets.Count == 1)
            {
                bool removeResult = existPage.Fields.Remove(this.Field);
            }
            else
            {
                bool removeResult = this.Field.Widgets.Remove(this);
            }

            this.page = null;
        }

        #endregion

        #region Private Methods

        internal override void SelectResource()
        {
            base.SelectResource();

            string fontName = "";
            double fontSize = 0d;
            // After the base resources are selected, the cached font is rebuilt from /DA.
            string DefaultString = AcroFormHelper.GetDefaultAppearance(DisposeToolbar);
            if (DefaultString != "")
            {
                // Here '/' is also a separator, so the font name token arrives without its slash
                // and is prefixed again below. For example, "/Helv 12 Tf 0 g" splits into Helv,
                // 12, Tf, 0, g, giving font name /Helv and size 12.
                string[] parameters = DefaultString.Split(new Char[] { ' ', '\r', '\n', '/' }, StringSplitOptions.RemoveEmptyEntries);
                // The loop does not stop at the first Tf found from the end. When /DA holds
                // several Tf operators, the one nearest the start is assigned last and wins.
                for (int i = parameters.Length - 1; i >= 0; --i)
                {
                    var opOperation = parameters[i];
                    if (opOperation == "Tf")
                    {
                        if (i - 2 >= 0)
                        {
                            fontName = "/" + parameters[i - 2];
                        }

                        double.TryParse(parameters[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize);
                    }
                }
            }

            // Without a Tf operand the cached font is left as it was, and so is it when no
            // resource dictionary matches the name. If PdfFont.DisconnectOptions returns null, the
            // cached font becomes null.
            if (fontName != "")
            {
                PdfCosDictionary fonts = AcroFormHelper.FindFontResource(DisposeToolbar, fontName);

                if (fonts != null)
                {
                    font = PdfFont.DisconnectOptions(fonts);
                    if (font != null)
                    {
                        // The size from /DA is copied onto the font, so InsertDrive writes the
                        // same size back on the next /DA rebuild.
                        font.Size = fontSize;
                    }
                }
            }
        }

        internal override void DeleteReference()
        {
            base.DeleteReference();

            // Only /Fo and /Bl are read from /AA. Without an /AA dictionary, both cached actions
            // stay as they were.
            PdfCosDictionary AA = DisposeToolbar[PdfNames.AA] as PdfCosDictionary;

            if (AA != null)
            {
                InitAdditionalAction(AA, "/Fo", ref focusAction);
                InitAdditionalAction(AA, "/Bl", ref blurAction);
            }
        }

        #endregion

        /// <summary>
        /// Builds the /DA text: a Tf part from font.DisableForm and font.Size, then one colour
        /// operator (g, rg or k), each followed by a space. Numbers use invariant culture and at
        /// most six decimals, so the TextColor getter and SelectResource can parse them back. For
        /// example, size 12 with components 0, 0, 1 gives "&lt;name&gt; 12 Tf 0 0 1 rg ".
        /// </summary>
        internal virtual string InsertDrive(PdfFont font, PdfColor color)
        {
            string fontString = "";
            if (font != null)
            {
                fontString = string.Format(CultureInfo.InvariantCulture, "{0} {1:0.######} Tf ", font.DisableForm, font.Size);
            }

            string colorString = "";
            if (color != null)
            {
                // AllocateAspect fills doubleBuffer from index 0 and returns the component count.
                // Counts other than 1, 3 or 4 add no colour operator.
                switch (color.AllocateAspect(doubleBuffer, 0))
                {
                    case 1:
                        colorString = string.Format(CultureInfo.InvariantCulture, "{0:0.######} g ", doubleBuffer[0]);
                        break;
                    case 3:
                        colorString = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} rg ", doubleBuffer[0], doubleBuffer[1], doubleBuffer[2]);
                        break;
                    case 4:
                        colorString = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} k ", doubleBuffer[0], doubleBuffer[1], doubleBuffer[2], doubleBuffer[3]);
                        break;
                }
            }

            return fontString + colorString;
        }

        internal void FormatNode(PdfFont font, PdfColor color)
        {
            // /DA is taken from the virtual InsertDrive, so a subclass override changes what is
            // stored.
            string defaultString = this.InsertDrive(font, color);

            DisposeToolbar[PdfNames.DA] = new PdfCosString(defaultString);

            // With a font, /DR gets a fresh /Font dictionary holding only this font under
            // font.DisableForm, replacing any fonts listed there before. A null font leaves /DR
            // untouched.
            if (font != null)
            {
                PdfCosDictionary drCos = DisposeToolbar[PdfNames.DR] as PdfCosDictionary;
                if (drCos == null)
                {
                    drCos = new PdfCosDictionary();
                    DisposeToolbar[PdfNames.DR] = drCos;
                }

                PdfCosDictionary fontsCos = new PdfCosDictionary();
                fontsCos[font.DisableForm] = font.SelectConfig;
                drCos[PdfNames.Font] = fontsCos;
            }
        }

        internal virtual void SelectSolution(PdfAnnotationAppearance appearance)
        {
            // Without a background colour nothing is written to the stream.
            PdfColor fillColor = this.BackgroundColor;

            if (fillColor != null)
            {
                double width = appearance.Width;
                double height = appearance.Height;

                // The rectangle covers the whole appearance, from (0,0) to (Width,Height).
                PdfOperatorWriter.MoveTo(appearance.Graphics.SearchPlugin.InternalStream, 0, 0);
                PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, width, 0);
                PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, width, height);
                PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, 0, height);
                PdfOperatorWriter.ClosePath(appearance.Graphics.SearchPlugin.InternalStream);
                // The fill colour space is written before the components, which AllocateAspect
                // places in doubleBuffer.
                PdfOperatorWriter.WriteFillColorSpace(appearance.Graphics.SearchPlugin.InternalStream, fillColor.ColorSpace.SearchOutline);
                int componentCount = fillColor.AllocateAspect(doubleBuffer, 0);
                PdfOperatorWriter.WriteFillColor(appearance.Graphics.SearchPlugin.InternalStream, fillColor.ColorSpace, doubleBuffer, 0, componentCount);
                PdfOperatorWriter.Fill(appearance.Graphics.SearchPlugin.InternalStream);
            }
        }

        /// <summary>
        /// Strokes the border and returns the padding the content must keep, in the order left,
        /// top, right, bottom.
        /// </summary>
        internal virtual double[] ExitClient(PdfAnnotationAppearance appearance, bool flag)
        {
            PdfColor strokeColor = this.BorderColor;
            double borderWidth = this.BorderWidth;

            double paddingLeft = 0;
            double paddingTop = 0;
            double paddingRight = 0;
            double paddingBottom = 0;

            // No border colour, or a zero width, draws nothing and returns four zeros.
            if (strokeColor != null)
            {
                if (borderWidth > 0)
                {
                    double width = appearance.Width;
                    double height = appearance.Height;

                    // The path is inset by half the line width, so the stroke, centred on the
                    // path, stays inside the appearance box. For example, a 100 by 20 box with
                    // width 2 gives corners (1,1), (99,1), (99,19) and (1,19), and the stroke
                    // covers 0..2 at each edge.
                    PdfOperatorWriter.MoveTo(appearance.Graphics.SearchPlugin.InternalStream, borderWidth / 2, borderWidth / 2);
                    PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, width - borderWidth / 2, borderWidth / 2);
                    PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, width - borderWidth / 2, height - borderWidth / 2);
                    PdfOperatorWriter.LineTo(appearance.Graphics.SearchPlugin.InternalStream, borderWidth / 2, height - borderWidth / 2);
                    PdfOperatorWriter.ClosePath(appearance.Graphics.SearchPlugin.InternalStream);
                    PdfOperatorWriter.WriteStrokeColorSpace(appearance.Graphics.SearchPlugin.InternalStream, strokeColor.ColorSpace.SearchOutline);
                    int componentCount = strokeColor.AllocateAspect(doubleBuffer, 0);
                    PdfOperatorWriter.WriteStrokeColor(appearance.Graphics.SearchPlugin.InternalStream, strokeColor.ColorSpace, doubleBuffer, 0, componentCount);
                    PdfOperatorWriter.WriteLineWidth(appearance.Graphics.SearchPlugin.InternalStream, borderWidth);
                    PdfOperatorWriter.Stroke(appearance.Graphics.SearchPlugin.InternalStream);

                    // Padding equals the full border width on every side.
                    paddingTop = paddingRight = paddingBottom = paddingLeft = borderWidth;
                }
            }

            return new double[] { paddingLeft, paddingTop, paddingRight, paddingBottom };
        }
    }
}
