namespace Mivoza.Pdf.Annotations
{
  using Core;
  using Core.Cos;
  using Graphics;
  using LogicalStructure;
  using NetStandard;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using Actions;
  using System.Linq;

  /// <summary>
  /// Implements the base class for the PDF annotation (PDF 32000-1:2008 - 12.5 Annotations).
  /// </summary>
  /// <seealso cref="PdfPage.Annotations"/>
  /// <seealso cref="PdfTextAnnotation"/>
  /// <seealso cref="PdfRubberStampAnnotation"/>	
  /// <seealso cref="PdfCircleAnnotation"/>
  /// <seealso cref="PdfInkAnnotation"/>
  /// <seealso cref="PdfLineAnnotation"/>
  /// <seealso cref="PdfLinkAnnotation"/>
  /// <seealso cref="PdfSquareAnnotation"/>
  /// <seealso cref="PdfCloudSquareAnnotation"/>
  /// <seealso cref="PdfTextMarkupAnnotation"/>
  /// <seealso cref="PdfFreeTextAnnotation"/>
  /// <seealso cref="PdfPolygonAnnotation"/>
  /// <seealso cref="PdfPolylineAnnotation"/>
  /// <seealso cref="PdfCloudPolygonAnnotation"/>
  /// <seealso cref="PdfFileAttachmentAnnotation"/>
  /// <seealso cref="PdfSoundAnnotation"/>
  /// <seealso cref="PdfRichMediaAnnotation"/>
  /// <seealso cref="PdfScreenAnnotation"/>
  /// <seealso cref="Pdf3DAnnotation"/>
  /// <seealso cref="PdfPopupAnnotation"/>
  /// <seealso cref="PdfRedactionAnnotation"/>
  public class PdfAnnotation
  {
    /// <summary>
    /// Member value that is used in the child class.
    /// </summary>
    protected double[] doubleBuffer;

    /// <summary>
    /// Member value that is used in the child class..
    /// </summary>
    protected PdfAnnotationType annotationType;

    private PdfCosDictionary rootQuery;

    private PdfAction messageAvailable;
    private PdfAction previousMessage;
    private PdfAction rootData;
    private PdfAction activeColor;
    private PdfAction nextFilter;
    private PdfAction logHeader;
    private PdfAction containerHeader;
    private PdfAction optionsHeader;

    /// <summary>
    /// Member value that is used in the child class.
    /// </summary>
    protected PdfPage page;

    private PdfPopupAnnotation activeVariable;

    /// <summary>
    /// Member value that is used in the child class.
    /// </summary>
    protected PdfVisualRectangle visualRectangle;

    /// <summary>
    /// Member value that is used in the child class.
    /// </summary>
    protected PdfAnnotationAppearance appearance;

    /// <summary>
    /// Member value that is used in the child class.
    /// </summary>
    protected bool isStandardAppearance = true;

    /// <summary>
    /// Called by derived classes when a new PDF annotation is created.
    /// </summary>
    protected PdfAnnotation()
    {
      doubleBuffer = new double[32];
      this.rootQuery = new PdfCosDictionaryContainer();
      this.rootQuery[PdfNames.Type] = PdfNames.Annot;
      // Flag value 4 is the Print bit, so a new annotation prints by default, matching the Print
      // property.
      this.rootQuery[PdfNames.F] = new PdfCosNumber(4);
      // The modification date and the creation date below are both taken from the local clock at
      // construction.
      this.rootQuery[PdfNames.M] = new PdfCosString(PdfValueConverter.FormatPdfDate(DateTime.Now));
      this.rootQuery[PdfNames.NM] = new PdfCosString(Guid.NewGuid().ToString("D"));
      this.rootQuery[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
      this.visualRectangle = new Graphics.PdfVisualRectangle(0, 0, 1, 1);
      this.annotationType = PdfAnnotationType.Unknown;
      this.CreationDate = DateTime.Now;
    }

    /// <summary>
    /// Loads an existing annotation dictionary; the appearance is read before the actions, and this
    /// dictionary becomes the one that every property edits afterwards.
    /// </summary>
    internal PdfAnnotation(PdfCosDictionary newImage)
    {
      this.rootQuery = newImage;
      this.annotationType = PdfAnnotationType.Unknown;
      doubleBuffer = new double[32];
      this.SelectResource();
      this.DeleteReference();
    }

    internal PdfCosDictionary DisposeToolbar
    {
      get
      {
        return this.rootQuery;
      }
      set
      {
        this.rootQuery = value;
      }
    }

    /// <summary>
    /// Gets the native PDF annotation dictionary.
    /// </summary>
    public PdfCosDictionary CosDictionary
    {
      get
      {
        return this.rootQuery;
      }
    }

    /// <summary>
    /// Gets the annotation type..
    /// </summary>
    public PdfAnnotationType Type
    {
      get
      {
        return this.annotationType;
      }
    }

    /// <summary>
    /// Gets or sets  the action to be performed when the mouse pointer enters the annotation’s active area.
    /// </summary>
    /// <value>
    /// The action to be performed when the mouse pointer enters the annotation’s active area.
    /// </value>
    public PdfAction MouseEnter
    {
      get
      {
        return this.messageAvailable;
      }
      set
      {
        this.messageAvailable = value;
        this.EnableConfig("/E", this.messageAvailable);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the mouse pointer exits the annotation’s active area.
    /// </summary>
    /// <value>
    /// The action to be performed when the mouse pointer exits the annotation’s active area.
    /// </value>
    public PdfAction MouseLeave
    {
      get
      {
        return this.previousMessage;
      }
      set
      {
        this.previousMessage = value;
        this.EnableConfig("/X", this.previousMessage);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed dwhen the mouse button is pressed inside the annotation’s active area.
    /// </summary>
    /// <value>
    /// The mouse down action.
    /// </value>
    public PdfAction MouseDown
    {
      get
      {
        return this.rootData;
      }
      set
      {
        this.rootData = value;
        this.EnableConfig("/D", this.rootData);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the mouse button is released inside the annotation’s active area.
    /// </summary>
    /// <value>
    /// The mouse up action.
    /// </value>
    public PdfAction MouseUp
    {
      get
      {
        return this.activeColor;
      }
      set
      {
        this.activeColor = value;
        this.EnableConfig("/U", this.activeColor);
        // Setting the mouse-up action removes any /A entry, so a single action is left behind the
        // one activation that DeleteReference reads back into this field.
        this.rootQuery[PdfNames.A] = null;
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the page containing the annotation is opened.
    /// </summary>
    /// <value>
    /// The action to be performed when the page containing the annotation is opened.
    /// </value>
    public PdfAction PageOpen
    {
      get
      {
        return this.nextFilter;
      }
      set
      {
        this.nextFilter = value;
        this.EnableConfig("/PO", this.nextFilter);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the page containing the annotation is closed.
    /// </summary>
    /// <value>
    /// The action to be performed when the page containing the annotation is closed.
    /// </value>
    public PdfAction PageClose
    {
      get
      {
        return this.logHeader;
      }
      set
      {
        this.logHeader = value;
        this.EnableConfig("/PC", this.logHeader);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the page containing the annotation becomes visible during interactive navigation.
    /// </summary>
    /// <value>
    /// The action to be performed when the page containing the annotation becomes visible.
    /// </value>
    public PdfAction PageVisible
    {
      get
      {
        return this.containerHeader;
      }
      set
      {
        this.containerHeader = value;
        this.EnableConfig("/PV", this.containerHeader);
      }
    }

    /// <summary>
    /// Gets or sets the action to be performed when the page containing the annotation ceases to be visible during interactive navigation.
    /// </summary>
    /// <value>
    /// The action to be performed when the page containing the annotation ceases to be visible.
    /// </value>
    public PdfAction PageInvisible
    {
      get
      {
        return this.optionsHeader;
      }
      set
      {
        this.optionsHeader = value;
        this.EnableConfig("/PI", this.optionsHeader);
      }
    }

    /// <summary>
    /// Gets the page associated with this annotation.
    /// </summary>
    /// <value>
    /// The PDF page.
    /// </value>
    public PdfPage Page
    {
      get
      {
        return this.page;
      }
      internal set
      {
        page = value;
        if (page != null)
        {
          if (visualRectangle != null)
            HideServer = PageHelper.SearchPlugin(visualRectangle, page);

          // Only an annotation that has no rotation of its own, and whose dictionary has no /P
          // entry, inherits the rotation of a rotated page.
          if (this.Rotation == 0)
          {
            if (page.Rotation != 0)
            {
              if (rootQuery["/P"] == null)
                this.Rotation = page.Rotation;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the popup annotation associated with this annotation.
    /// </summary>
    /// <value>
    /// The popup annotation.
    /// </value>
    public PdfPopupAnnotation Popup
    {
      get
      {
        return this.activeVariable;
      }
      set
      {
        // The old popup is detached before it is replaced, so it does not keep pointing at this
        // annotation.
        if (this.activeVariable != null)
          this.activeVariable.DeleteAssembly();

        this.activeVariable = value;

        if (this.activeVariable == null)
        {
          DisposeToolbar[PdfNames.Popup] = null;
        }
        else
        {
          DisposeToolbar[PdfNames.Popup] = this.activeVariable.DisposeToolbar;
          this.activeVariable.ProcessDrive(this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the clockwise rotation, in degrees.
    /// </summary>
    /// <value>
    /// The rotation angle in degrees.
    /// </value>
    public virtual int Rotation
    {
      get
      {
        int rotation = this.rootQuery.InsertDrive("/Rotate", 0);

        // A stored negative angle is normalized into the range 0 to 359, so -90 reads back as 270.
        if (rotation < 0)
          rotation = 360 + rotation;

        return rotation;
      }
      set
      {
        // Only multiples of 90 in the range 0 to 270 are accepted; any other value throws, and the
        // appearance matrix is rotated to match.
        switch (value)
        {
          case 0:
          case 90:
          case 180:
          case 270:
            this.rootQuery[PdfNames.Rotate] = new PdfCosNumber(value);

            if (this.appearance != null)
              this.appearance.PublishDirectory = value;
            break;
          default:
            throw new ArgumentOutOfRangeException("Rotation");
        }
      }
    }

    /// <summary>
    /// Gets or sets the unique ID for this annotation.
    /// </summary>
    /// <value>
    /// The annotation ID.
    /// </value>
    public string ID
    {
      get
      {
        return this.rootQuery.GetKeyValueAsString(PdfNames.NM, "");
      }
      set
      {
        if (value != null)
          this.rootQuery[PdfNames.NM] = new PdfCosString(value);
        else
          this.rootQuery[PdfNames.NM] = null;
      }
    }

    /// <summary>
    /// Gets or sets the text that is displayed as a tooltip.
    /// </summary>
    /// <value>
    /// The annotation tooltip content.
    /// </value>
    public virtual string Contents
    {
      get
      {
        return this.rootQuery.SelectSolution("/Contents", "");
      }
      set
      {
        // The entry is written only on a change, so reading a missing value and then assigning the
        // empty string leaves no /Contents entry behind.
        if (value != Contents)
          this.rootQuery[PdfNames.Contents] = new PdfCosString(value);
      }
    }

    /// <summary>
    /// Gets or sets the date and time when the annotation was created.
    /// </summary>
    /// <value>
    /// The date and tome when the annotation was created.
    /// </value>
    public DateTime CreationDate
    {
      get
      {
        return PdfValueConverter.ParsePdfDate(this.rootQuery.SelectSolution("/CreationDate", ""));
      }
      set
      {
        if (value != CreationDate)
          this.rootQuery[PdfNames.CreationDate] = new PdfCosString(PdfValueConverter.FormatPdfDate(value));
      }
    }

    /// <summary>
    /// Gets or sets the date and time when the annotation was last modified.
    /// </summary>
    /// <value>
    /// The date and time when the annotation was last modified.
    /// </value>
    public DateTime ModifiedDate
    {
      get
      {
        return PdfValueConverter.ParsePdfDate(this.rootQuery.SelectSolution("/M", ""));
      }
      set
      {
        if (value != ModifiedDate)
          this.rootQuery[PdfNames.M] = new PdfCosString(PdfValueConverter.FormatPdfDate(value));
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation is invisible.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation is invisible; otherwise, <c>false</c>.
    /// </value>
    public bool Invisible
    {
      get
      {
        return this.ResolveStore(1);
      }
      set
      {
        this.ReplaceCommand(1, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation is hidden.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation is hidden; otherwise, <c>false</c>.
    /// </value>
    public bool Hidden
    {
      get
      {
        return this.ResolveStore(2);
      }
      set
      {
        this.ReplaceCommand(2, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation should be printed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation should be printed; otherwise, <c>false</c>.
    /// </value>
    public bool Print
    {
      get
      {
        return this.ResolveStore(4);
      }
      set
      {
        this.ReplaceCommand(4, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation must not be zoomed by display program.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation must not be zoomed by display program; otherwise, <c>false</c>.
    /// </value>
    public bool NoZoom
    {
      get
      {
        return this.ResolveStore(8);
      }
      set
      {
        this.ReplaceCommand(8, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation must not be rotated by display program.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation must not be rotated by display program; otherwise, <c>false</c>.
    /// </value>
    public bool NoRotate
    {
      get
      {
        return this.ResolveStore(16);
      }
      set
      {
        this.ReplaceCommand(16, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation must not be displayed by display program.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation must not be displayed by display program; otherwise, <c>false</c>.
    /// </value>
    public bool NoView
    {
      get
      {
        return this.ResolveStore(32);
      }
      set
      {
        this.ReplaceCommand(32, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation readonly.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation readonly; otherwise, <c>false</c>.
    /// </value>
    public bool ReadOnly
    {
      get
      {
        return this.ResolveStore(64);
      }
      set
      {
        this.ReplaceCommand(64, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation is locked.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation is locked; otherwise, <c>false</c>.
    /// </value>
    public bool Locked
    {
      get
      {
        return this.ResolveStore(128);
      }
      set
      {
        this.ReplaceCommand(128, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation should not view when toggle no view.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation should not view when toggle no view; otherwise, <c>false</c>.
    /// </value>
    public bool ToggleNoView
    {
      get
      {
        return this.ResolveStore(256);
      }
      set
      {
        this.ReplaceCommand(256, value);
      }
    }

    /// <summary>
    /// Gets or sets value that specifies if annotation content is locked.
    /// </summary>
    /// <value>
    ///   <c>true</c> if annotation content is locked; otherwise, <c>false</c>.
    /// </value>
    public bool LockedContents
    {
      get
      {
        return this.ResolveStore(512);
      }
      set
      {
        this.ReplaceCommand(512, value);
      }
    }

    internal virtual PdfStandardRectangle HideServer
    {
      get
      {
        PdfCosArray array = this.rootQuery[PdfNames.Rect] as PdfCosArray;

        if (array == null)
          return new PdfStandardRectangle();

        return new PdfStandardRectangle(array);
      }
      set
      {
        if (value == null)
          throw new ArgumentNullException("PdfRectangle", "The annotation rectangle cannot be null.");

        // The corners are swapped into lower-left and upper-right order before storing; note that
        // this changes the rectangle object passed in.
        if (value.LLX > value.URX)
        {
          double vtemp = value.LLX;
          value.LLX = value.URX;
          value.URX = vtemp;
        }

        if (value.LLY > value.URY)
        {
          double vtemp = value.LLY;
          value.LLY = value.URY;
          value.URY = vtemp;
        }

        this.rootQuery[PdfNames.Rect] = value.Array;
      }
    }

    /// <summary>
    /// Gets or sets the annotation rect.
    /// </summary>
    /// <value>
    /// The annotation rect.
    /// </value>
    public virtual PdfVisualRectangle VisualRectangle
    {
      get
      {
        if (this.page == null)
          return this.visualRectangle;

        return PageHelper.BuildBuilder(this.HideServer, this.Page);
      }
      set
      {
        this.visualRectangle = value;

        if (page != null)
        {
          this.HideServer = PageHelper.SearchPlugin(value, this.page);
        }
      }
    }

    /// <summary>
    /// Gets or sets the size and location appearance stream.
    /// </summary>
    /// <value>
    /// The annotation normal appearance.
    /// </value>
    public virtual PdfAnnotationAppearance NormalAppearance
    {
      get
      {
        return this.appearance;
      }
      set
      {
        // Assigning the same appearance again does nothing; a new one replaces the whole /AP
        // dictionary with a normal entry only and disables the standard appearance.
        if (this.appearance != value)
        {
          this.appearance = value;

          if (appearance != null)
          {
            PdfCosDictionary apDictionary = new PdfCosDictionary();
            apDictionary[PdfNames.N] = appearance.ContentStreamContainer;
            this.rootQuery[PdfNames.AP] = apDictionary;
            this.isStandardAppearance = false;
          }
          else
          {
            this.rootQuery[PdfNames.AP] = null;
          }
        }
      }
    }

    /// <summary>
    /// Renders a static representation of this annotation to the given page. Flattening an annotation is like drawing the annotation’s appearance stream.
    /// </summary>
    public void Flatten()
    {
      this.Flatten((PdfStructureElement)null);
    }

    /// <summary>
    /// Renders a static representation of this annotation to the given page. Flattening an annotation is like drawing the annotation’s appearance stream.
    /// </summary>
    /// <param name="structureElement">The structure element to which rendered flatten content should be associated with.</param>
    public virtual void Flatten(PdfStructureElement structureElement)
    {
      // Annotations that are hidden, invisible or NoView draw nothing, yet they are still removed
      // from the page at the end.
      if (!this.Hidden && !this.Invisible && !this.NoView)
      {
        PdfCosStream currContent = null;
        bool isContentArrayNew = true;
        // A single stream or a missing /Contents entry is replaced by an array holding that stream,
        // if any.
        PdfCosArray contentArray = Page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

        if (contentArray == null)
        {
          PdfCosStream singleContent = Page.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
          contentArray = new PdfCosArray(new double[0]);
          if (singleContent != null)
            contentArray.Add(singleContent);
          Page.ContentStreamContainer[PdfNames.Contents] = contentArray;
        }

        for (int i = 0; i < contentArray.Length; i++)
        {
          PdfCosStream cosStream = contentArray[i] as PdfCosStream;

          if (cosStream != null)
          {
            // The content stream marked with this key is reused, so repeated flattening adds to
            // one stream instead of adding a new stream each time.
            if (cosStream.GetKeyValueAsString(FlateWriter.xfsType, "") == FlateWriter.annotationsLayer.Value)
            {
              currContent = cosStream;
              isContentArrayNew = false;
            }
          }
        }

        if (currContent == null)
        {
          currContent = new PdfCosStream();
          currContent[FlateWriter.xfsType] = FlateWriter.annotationsLayer;
          currContent.InternalStream = new PdfBlockStream();
        }

        if (structureElement != null)
          this.Page.Graphics.BeginStructureElement(structureElement);

        // The stream is decoded and its filter dropped before appending, because raw drawing
        // commands cannot be added to compressed data.
        if (currContent[PdfNames.Filter] != null)
        {
          currContent.InternalStream = currContent.DecodedStream;
          currContent[PdfNames.Filter] = null;
        }

        this.EditImage(currContent.InternalStream, false);

        if (structureElement != null)
          this.Page.Graphics.EndStructureElement();

        // The new stream is added only after its content is written, and an existing stream is
        // never added a second time.
        if (isContentArrayNew)
          contentArray.Add(currContent);
      }

      bool removed = this.Page.Annotations.Remove(this);
    }

    /// <summary>
    /// Creates annotation appearance based on annotation standard properties.
    /// </summary>
    /// <param name="overrideExisting">if set to <c>true</c> overrides existing appreance.</param>
    public void CreateAppearance(bool overrideExisting)
    {
      // The appearance is rebuilt only when no /AP dictionary is present or the caller asks to
      // override it.
      if ((rootQuery[PdfNames.AP] as PdfCosDictionary) == null || overrideExisting)
        this.DeployNode();
    }

    internal static PdfAnnotation ConnectComponent(PdfCosDictionary newImage)
    {
      PdfAnnotation annotation = null;
      // A missing subtype reads as an empty string and falls through to the plain base annotation.
      switch (newImage.GetKeyValueAsString(PdfNames.Subtype, ""))
      {
        case "/Text":
          annotation = new PdfTextAnnotation(newImage);
          break;
        case "/Stamp":
          annotation = new PdfRubberStampAnnotation(newImage);
          break;
        case "/FileAttachment":
          annotation = new PdfFileAttachmentAnnotation(newImage);
          break;
        case "/Circle":
          annotation = new PdfCircleAnnotation(newImage);
          break;
        case "/Square":
          string valueAsString1 = "";
          // Square and polygon annotations whose border effect style is /C load as their cloud
          // variants.
          PdfCosDictionary dictionary1 = newImage[PdfNames.BE] as PdfCosDictionary;
          if (dictionary1 != null)
            valueAsString1 = dictionary1.GetKeyValueAsString(PdfNames.S, "");
          annotation = !(valueAsString1 == "/C") ? (PdfAnnotation)new PdfSquareAnnotation(newImage) : new PdfCloudSquareAnnotation(newImage);
          break;
        case "/Ink":
          PdfInkAnnotation pdfInkAnnotation = new PdfInkAnnotation(newImage);
          // Ink annotations also have their stroke paths loaded straight after construction.
          pdfInkAnnotation.PublishPath();
          annotation = pdfInkAnnotation;
          break;
        case "/Line":
          annotation = new PdfLineAnnotation(newImage);
          break;
        case "/Link":
          annotation = new PdfLinkAnnotation(newImage);
          break;
        case "/Highlight":
          annotation = new PdfTextMarkupAnnotation(newImage);
          break;
        case "/Underline":
          annotation = new PdfTextMarkupAnnotation(newImage);
          break;
        case "/StrikeOut":
          annotation = new PdfTextMarkupAnnotation(newImage);
          break;
        case "/Squiggly":
          annotation = new PdfTextMarkupAnnotation(newImage);
          break;
        case "/FreeText":
          annotation = new PdfFreeTextAnnotation(newImage);
          break;
        case "/Screen":
          annotation = new PdfScreenAnnotation(newImage);
          break;
        case "/Sound":
          annotation = new PdfSoundAnnotation(newImage);
          break;
        case "/RichMedia":
          annotation = new PdfRichMediaAnnotation(newImage);
          break;
        case "/Polygon":
          string valueAsString2 = "";
          PdfCosDictionary dictionary2 = newImage[PdfNames.BE] as PdfCosDictionary;
          if (dictionary2 != null)
            valueAsString2 = dictionary2.GetKeyValueAsString(PdfNames.S, "");
          annotation = !(valueAsString2 == "/C") ? (PdfAnnotation)new PdfPolygonAnnotation(newImage) : new PdfCloudPolygonAnnotation(newImage);
          break;
        case "/PolyLine":
          annotation = new PdfPolylineAnnotation(newImage);
          break;
        case "/3D":
          annotation = new Pdf3DAnnotation(newImage);
          break;
        case "/Redact":
          annotation = new PdfRedactionAnnotation(newImage);
          break;
        case "/Popup":
          annotation = new PdfPopupAnnotation(newImage);
          break;
        default:
          annotation = new PdfAnnotation(newImage);
          break;
      }
      return annotation;
    }

    internal virtual void SaveComponent(PdfColor newColor)
    {
      if (newColor != null)
      {
        // Only gray, RGB and CMYK colors are stored, as 1, 3 or 4 components in /C; null removes
        // the entry, and the appearance is rebuilt either way.
        if (newColor.ColorSpace.Type != PdfColorSpaceType.Gray && newColor.ColorSpace.Type != PdfColorSpaceType.Rgb && newColor.ColorSpace.Type != PdfColorSpaceType.Cmyk)
          throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
        double[] shadowColor = newColor.ShowServer;
        this.DisposeToolbar[PdfNames.C] = new PdfCosArray(shadowColor);
      }
      else
      {
        this.DisposeToolbar[PdfNames.C] = null;
      }
      this.DeployNode();
    }


    internal virtual PdfColor FreeResource()
    {
      PdfColor pdfColor = null;
      PdfCosArray cosArray = this.DisposeToolbar[PdfNames.C] as PdfCosArray;
      if (cosArray != null)
      {
        double[] array = cosArray.ReplaceContext();
        // Any other component count, including an empty array, returns null.
        switch (array.Length)
        {
          case 1:
            pdfColor = new PdfGrayColor(array[0]);
            break;
          case 3:
            // RGB components from 0 to 1 are rounded to bytes; 0.5 gives 255 * 0.5 + 0.5 = 128.
            pdfColor = new PdfRgbColor((byte)(255.0 * array[0] + 0.5), (byte)(255.0 * array[1] + 0.5), (byte)(255.0 * array[2] + 0.5));
            break;
          case 4:
            pdfColor = new PdfCmykColor(array[0], array[1], array[2], array[3]);
            break;
        }
      }
      return pdfColor;
    }

    internal virtual PdfCosStream ClonePackage()
    {
      return AcroFormHelper.GetNormalAppearance(this, this.rootQuery);
    }

    internal virtual void DeployNode()
    {

    }


    internal virtual void SelectResource()
    {
      PdfCosDictionary appearanceDictionary = this.rootQuery[PdfNames.AP] as PdfCosDictionary;

      if (appearanceDictionary != null)
      {
        PdfCosStream normalAppearance = appearanceDictionary[PdfNames.N] as PdfCosStream;

        if (normalAppearance != null)
        {
          // A normal appearance stream without a BBox is not wrapped as an appearance.
          if (normalAppearance[PdfNames.BBox] != null)
          {
            this.appearance = new PdfAnnotationAppearance(normalAppearance);
            normalAppearance.HideActivator = false;
          }
        }
      }
    }
    internal virtual void DeleteReference()
    {
      PdfCosDictionary aaDictionary = this.rootQuery[PdfNames.AA] as PdfCosDictionary;

      if (aaDictionary != null)
      {
        InitAdditionalAction(aaDictionary, "/E", ref messageAvailable);
        InitAdditionalAction(aaDictionary, "/X", ref previousMessage);
        InitAdditionalAction(aaDictionary, "/D", ref rootData);
        InitAdditionalAction(aaDictionary, "/U", ref activeColor);
        InitAdditionalAction(aaDictionary, "/PO", ref nextFilter);
        InitAdditionalAction(aaDictionary, "/PC", ref logHeader);
        InitAdditionalAction(aaDictionary, "/PV", ref containerHeader);
        InitAdditionalAction(aaDictionary, "/PI", ref optionsHeader);
      }

      // A plain /A action also loads into the mouse-up field and overrides any /U entry read
      // above.
      PdfCosDictionary actionDictionary = this.rootQuery[PdfNames.A] as PdfCosDictionary;

      if (actionDictionary != null)
      {
        this.activeColor = PdfAction.CreateAction(actionDictionary);
      }
    }

    /// <summary>
    /// Loads an action from the additional-actions dictionary, if the given entry is present.
    /// </summary>
    /// <param name="aaDictionary">The additional-actions dictionary.</param>
    /// <param name="actionKey">The key of the action entry.</param>
    /// <param name="action">Receives the loaded action.</param>
    protected void InitAdditionalAction(PdfCosDictionary aaDictionary, string actionKey, ref PdfAction action)
    {
      PdfCosDictionary actionDictionary = aaDictionary[actionKey] as PdfCosDictionary;
      if (actionDictionary != null)
      {
        action = PdfAction.CreateAction(actionDictionary);
      }
    }

    /// <summary>
    /// A null action removes its key, and the /AA dictionary is dropped once it is empty so no
    /// empty dictionary is written.
    /// </summary>
    internal void EnableConfig(string attributeKey, PdfAction attributeValue)
    {
      if (attributeValue != null)
      {
        PdfCosDictionary aaDictionary = this.rootQuery[PdfNames.AA] as PdfCosDictionary;

        if (aaDictionary == null)
        {
          aaDictionary = new PdfCosDictionary();
          this.rootQuery[PdfNames.AA] = aaDictionary;
        }

        aaDictionary[attributeKey] = attributeValue.CosAction;
      }
      else
      {
        PdfCosDictionary aaDictionary = this.rootQuery[PdfNames.AA] as PdfCosDictionary;

        if (aaDictionary != null)
        {
          aaDictionary[attributeKey] = null;

          if (aaDictionary.Count == 0)
            this.rootQuery[PdfNames.AA] = null;
        }
      }
    }

    internal void EditImage(Stream sourceStream, bool mixedContent)
    {
      AcroFormHelper.DrawAppearance(this, this.rootQuery, sourceStream, mixedContent);
    }

    internal void ResolveSelection(int unsafePath)
    {
      PdfCosDictionary apDictionary = this.rootQuery[PdfNames.AP] as PdfCosDictionary;
      if (apDictionary != null)
      {
        // Every state dictionary in /AP, such as normal, rollover or down, is processed with the
        // same value.
        foreach (string key in apDictionary.Keys)
        {
          PdfCosName cosName = PdfNames.GetMatchingName(key);
          PdfCosDictionary dictionary = apDictionary[cosName] as PdfCosDictionary;
          if (dictionary != null)
            DisposeDialog(dictionary, unsafePath);
        }
      }
    }

    /// <summary>
    /// Builds a rotation matrix from the size of /Rect, and not from its position; any rotation
    /// outside the listed cases falls back to identity.
    /// </summary>
    internal PdfCosArray AllocateDialog()
    {
      PdfCosArray matrix = new PdfCosArray(new double[] { 1, 0, 0, 1, 0, 0 });
      int rotation = this.Rotation;
      switch (rotation)
      {
        case 0:
          break;
        case 90:
        case -270:
          matrix = new PdfCosArray(new double[] { 0, 1, -1, 0, this.HideServer.Width, 0 });
          break;
        case 180:
        case -180:
          matrix = new PdfCosArray(new double[] { -1, 0, 0, -1, this.HideServer.Width, this.HideServer.Height });
          break;
        case 270:
        case -90:
          matrix = new PdfCosArray(new double[] { 0, -1, 1, 0, 0, this.HideServer.Height });
          break;
      }
      return matrix;
    }


    private void DisposeDialog(PdfCosDictionary apDictionary, int unsafePath)
    {
      Dictionary<PdfCosDictionary, PdfCosDictionary> resourceDictionaries = new Dictionary<PdfCosDictionary, PdfCosDictionary>();

      // A form stream carries its resources directly, while a state dictionary holds a form for
      // each state.
      if (apDictionary.GetKeyValueAsString(PdfNames.Subtype, "") == "/Form")
      {
        PdfCosDictionary resources = apDictionary[PdfNames.Resources] as PdfCosDictionary;
        if (resources != null)
        {
          PageHelper.SearchPartition(resources, resourceDictionaries, unsafePath);
        }
      }
      else
      {
        string[] keys = apDictionary.Keys;

        PdfCosName formDictionaryName = null;
        for (int i = 0; i < keys.Length; i++)
        {
          formDictionaryName = PdfNames.GetMatchingName(keys[i]);

          PdfCosDictionary formDictionary = apDictionary[formDictionaryName] as PdfCosDictionary;
          if (formDictionary != null)
          {
            PdfCosDictionary resources = formDictionary[PdfNames.Resources] as PdfCosDictionary;

            if (resources != null)
            {
              PageHelper.SearchPartition(resources, resourceDictionaries, unsafePath);
            }
          }
        }
      }
    }

    private bool ResolveStore(int magnitudeInUnits)
    {
      int flags = 0;
      PdfCosNumber fValue = this.rootQuery[PdfNames.F] as PdfCosNumber;

      if (fValue != null)
        flags = (int)fValue.Value;

      // Every bit of the mask must be set; a missing /F entry reads as no flags.
      return (flags & magnitudeInUnits) == magnitudeInUnits;
    }

    internal void ReplaceCommand(int magnitudeInUnits, bool value)
    {
      PdfCosNumber fValue = this.rootQuery[PdfNames.F] as PdfCosNumber;

      // A missing /F entry is created as zero before the bit is set or cleared.
      if (fValue == null)
      {
        fValue = new PdfCosNumber();
        this.rootQuery[PdfNames.F] = fValue;
      }

      int flags = (int)fValue.Value;

      if (value)
        flags |= magnitudeInUnits;
      else
        flags &= ~magnitudeInUnits;

      fValue.Value = flags;
    }
  }
}
