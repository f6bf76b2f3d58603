/*
 * Models a PDF screen annotation that plays embedded media through a rendition action. The action
 * leads along a chain of media rendition, clip data, file specification, embedded file dictionary
 * and embedded file stream. The movie properties read and write the ends of that chain, and each
 * becomes inert when no action exists. The placeholder form lives in the MK /I entry, and
 * assigning it triggers DeployNode. DeployNode either draws the placeholder stretched over the
 * annotation's rectangle or, for a loaded appearance, only refreshes that appearance's Matrix.
 */
namespace Mivoza.Pdf.Annotations
{
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Graphics;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    ///   Represents a screen annotation.
    /// </summary>
    public class PdfScreenAnnotation : PdfAnnotation
    {
        /// <summary>
        ///   Placeholder appearance
        /// </summary>
        private PdfFormXObject m_painting ;

        /// <summary>
        ///   Movie action.
        /// </summary>
        private PdfRenditionAction m_motionButton ;

        /// <summary>
        ///   Initializes a new instance of the <see cref="PdfScreenAnnotation" /> class.
        /// </summary>
        public PdfScreenAnnotation()
        {
            this.DisposeToolbar[PdfNames.Subtype] = PdfNames.Screen;
            this.annotationType = PdfAnnotationType.Screen;

            // A new annotation builds the whole chain up front, so the movie properties can walk
            // it at once: rendition action, media rendition, clip data, file specification,
            // embedded file dictionary and embedded stream.
            this.m_motionButton = new PdfRenditionAction();
            this.m_motionButton.QuoteResource = this;

            this.m_motionButton.SplitControl = new PdfMediaRendition();
            this.m_motionButton.SplitControl.SearchPartition = new MediaClipData();
            this.m_motionButton.SplitControl.SearchPartition.UpdateAspect = new FileSpecification();
            this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile = new EmbeddedFileDictionary();
            this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();

            this.DisposeToolbar[PdfNames.A] = this.m_motionButton.CosAction;
        }

        internal PdfScreenAnnotation(PdfCosDictionary dictionary) : base(dictionary)
        {
            // Without an /A dictionary, m_motionButton stays null; every movie property then
            // returns its default and ignores writes.
            PdfCosDictionary action = dictionary[PdfNames.A] as PdfCosDictionary;

            if (action != null)
            {
                // The existing action is wrapped as found, and the movie properties expect every
                // link below it to be present.
                this.m_motionButton = new PdfRenditionAction(action);
                this.m_motionButton.QuoteResource = this;
            }

            PdfCosDictionary appearanceCharacteristics = dictionary[PdfNames.MK] as PdfCosDictionary;

            if (appearanceCharacteristics != null)
            {
                // A placeholder is loaded only when MK /I is a stream.
                PdfCosStream form = appearanceCharacteristics [ PdfNames.I ] as PdfCosStream ;

                if (form != null)
                {
                    this.m_painting = new PdfFormXObject ( form ) ;
                }
            }

            // A loaded appearance makes DeployNode keep it and only update its Matrix instead of
            // redrawing.
            if (this.appearance != null)
            {
                this.isStandardAppearance = false;
            }
        }

        /// <summary>Gets or sets the title.</summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                // A missing /T reads as an empty string.
                return this.DisposeToolbar.SelectSolution("/T", "");
            }
            set
            {
                if (value != null)
                {
                    this.DisposeToolbar[PdfNames.T] = new PdfCosString(value);
                }
                else
                {
                    // Writing null to the key clears the entry, the same way the Placeholder
                    // setter clears MK /I.
                    this.DisposeToolbar[PdfNames.T] = null;
                }
            }
        }

        /// <summary>Gets or sets video/audio file content.</summary>
        /// <value>Movie file as an array of bytes.</value>
        /// <exception cref="T:System.ArgumentNullException">value cannot be null.</exception>
        public byte[] MoviePayload
        {
            get
            {
                byte[] retvalue = null;
                // The bytes come from the embedded file stream at the end of the chain, or null
                // when there is no action.
                if (this.m_motionButton != null) retvalue = this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile.EmbeddedFile.FileData;

                return retvalue;
            }

            set
            {
                // Null is rejected even when there is no action to store into, while an empty
                // array passes.
                if (value == null) throw new System.ArgumentNullException("MoviePayload", "MoviePayload cannot be null.");

                // With no action, a valid value is silently dropped.
                if (this.m_motionButton != null)
                    this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile.EmbeddedFile.FileData = value;
            }
        }

        /// <summary>Gets or sets movie file.</summary>
        /// <value>Name of movie file.</value>
        /// <exception cref="T:System.ArgumentNullException">value cannot be null or empty.</exception>
        public string MovieFile
        {
            get
            {
                string retvalue = "";
                if (this.m_motionButton != null) retvalue = this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.FileName;

                return retvalue;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new System.ArgumentNullException("MovieFile", "MovieFile cannot be null or empty.");

                if (this.m_motionButton != null)
                {
                    // Only the file name part is kept, so "videos/intro.mp4" becomes "intro.mp4".
                    string fileName = System.IO.Path.GetFileName (value) ;
                    // The same name is written to three places in the chain, and the getter reads
                    // only the file specification's copy.
                    this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.FileName = fileName;
                    this.m_motionButton.SplitControl.SearchPlugin = fileName;
                    this.m_motionButton.SplitControl.SearchPartition.SearchPlugin = fileName;
                }
            }
        }

        /// <summary>Gets or sets the MIME type.</summary>
        /// <value>Mime type.</value>
        /// <exception cref="T:System.ArgumentNullException">value cannot be null or empty.</exception>
        public string MimeType
        {
            get
            {
                string retvalue = null;
                if (this.m_motionButton != null) retvalue = this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile.EmbeddedFile.MimeType;

                return retvalue;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new System.ArgumentNullException("MimeType", "MimeType cannot be null or empty.");

                if (this.m_motionButton != null)
                {
                    // The MIME type goes both to the clip data and to the embedded stream, and the
                    // getter reads the stream's copy.
                    this.m_motionButton.SplitControl.SearchPartition.SearchPartition = value;
                    this.m_motionButton.SplitControl.SearchPartition.UpdateAspect.EmbeddedFile.EmbeddedFile.MimeType = value;
                }
            }
        }

        /// <summary>Gets or sets the placeholder form xobject.</summary>
        /// <value>Placeholder form xobject. Value null to remove placeholder xobject.</value>
        public PdfFormXObject Placeholder
        {
            get
            {
                return this.m_painting;
            }

            set
            {
                // Assigning the same instance does nothing; any change rewrites MK and redraws.
                if (this.m_painting != value)
                {
                    this.m_painting = value;
                    if (this.m_painting != null)
                    {
                        // MK is created on demand, and /I then points at the form's stream.
                        PdfCosDictionary mk = this.DisposeToolbar [ PdfNames.MK ] as PdfCosDictionary ;
                        if (mk == null)
                        {
                            mk = new PdfCosDictionary ( ) ;
                            this.DisposeToolbar [ PdfNames.MK ] = mk ;
                        }

                        mk [ PdfNames.I ] = this.m_painting.ContentStreamContainer ;
                    }
                    else
                    {
                        PdfCosDictionary mk = this.DisposeToolbar [ PdfNames.MK ] as PdfCosDictionary ;
                        if (mk != null)
                        {
                            // Once /I is cleared, an MK left empty is removed too, so no empty
                            // dictionary stays behind.
                            mk [ PdfNames.I ] = null ;
                            if (mk.Count == 0)
                            {
                                this.DisposeToolbar [ PdfNames.MK ] = null ;
                            }
                        }
                    }

                    // Forcing a standard appearance makes DeployNode redraw from the placeholder,
                    // which replaces a loaded appearance.
                    this.isStandardAppearance = true;
                    this.DeployNode ( ) ;
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether show movie player user interface.</summary>
        /// <value>Value true to show movie player user interface. Default value is false.</value>
        public bool ShowMoviePlayerUserInterface
        {
            get
            {
                bool retvalue = false;
                if (this.m_motionButton != null) retvalue = this.m_motionButton.SplitControl.UpdateAspect;

                return retvalue;
            }
            set
            {
                if (this.m_motionButton != null)
                    this.m_motionButton.SplitControl.UpdateAspect = value;
            }
        }

        /// <summary>Gets or sets duration.</summary>
        /// <value>Duration in seconds.</value>
        public double Duration
        {
            get
            {
                // The value -1 is returned when there is no action.
                double duration = -1.0;
                if (this.m_motionButton != null) duration = this.m_motionButton.SplitControl.CopyStream;

                return duration;
            }
            set
            {
                if (this.m_motionButton != null) this.m_motionButton.SplitControl.CopyStream = value;
            }
        }

        internal override void DeployNode()
        {
            if (this.isStandardAppearance)
            {
                if (this.m_painting != null)
                {
                    double width = 0;
                    double height = 0;
                    // The size comes from HideServer, else from VisualRectangle, else it stays 0
                    // by 0.
                    if (this.HideServer != null)
                    {
                        width = this.HideServer.Width;
                        height = this.HideServer.Height;
                    }
                    else
                    if (this.VisualRectangle != null)
                    {
                        width = this.VisualRectangle.Width;
                        height = this.VisualRectangle.Height;
                    }

                    PdfAnnotationAppearance userScreen = new PdfAnnotationAppearance(width, height);

                    // The placeholder is stretched to fill the whole appearance.
                    userScreen.Graphics.DrawFormXObject(this.m_painting, 0, 0, userScreen.Width, userScreen.Height);

                    this.NormalAppearance = userScreen;
                }
                else
                {
                    // Without a placeholder, the normal appearance is cleared.
                    this.NormalAppearance = null;
                }

                return;
            }

            // A non-standard appearance is kept and only its Matrix is refreshed from
            // AllocateDialog; this path needs this.appearance, which is present when a loaded
            // annotation had one.
            PdfCosArray matrix = this.AllocateDialog();

            this.appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
        }
    }
}
