/*
 * Holds a PDF stream object: a dictionary of entries plus a content buffer kept in lockToken,
 * which is set raw through Stream or InternalStream, or encoded through SetStreamContent.
 * DecodedStream runs a copy of that buffer through Filter.UpdateRegistry, using arrays handed
 * first to Filter.RebuildControl. When EnableReference is on, DecodedStream reads from the
 * buffer's current position and moves it. Save decides whether to write and hands off to
 * WriteNoCheck. WriteNoCheck encrypts the content when needed, refreshes /Length, records the
 * object's offset and then writes the header, entries and content in that order. IsLogicalMatch
 * compares content lengths before deferring to the inherited comparison.
 */
namespace Mivoza.Pdf.Core.Cos
{


    using System.IO;
    using Mivoza.Pdf.Core.Filters;
    using Mivoza.Pdf.NetStandard;
    using System.ComponentModel;

    /// <summary>
    /// Represents a PDF COS stream object.
    /// </summary>
    public class PdfCosStream : PdfCosDictionaryContainer
    {
        #region Fields

        private bool autoSaveCount;
        private bool lazyLoadingCount;
        /// <summary>
        /// Read as EnableReference; when true, DecodedStream decodes from the buffer's current
        /// position and advances it, instead of starting from zero each time.
        /// </summary>
        private bool timerCount;
        private long currentName;

		/// <summary>
		/// Raw, possibly encoded content buffer. Null means the stream has no content:
		/// DecodedStream and Stream then return null, and WriteNoCheck leaves out the content
		/// section and the /Length update.
		/// </summary>
		private PdfStream lockToken;

		#endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCosStream"/> class.
        /// </summary>
        public PdfCosStream()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCosStream"/> class.
        /// </summary>
        /// <param name="entries">The entries.</param>
        internal PdfCosStream(System.Collections.Generic.Dictionary<PdfCosName, PdfCosObject> entries)
            : base(entries)
        {

        }

        #endregion

        #region Properties

        internal bool UpdateServer
        {
            get { return this.autoSaveCount; }
            set { this.autoSaveCount = value; }
        }

        internal bool CopyPath
        {
            get { return this.lazyLoadingCount; }
            set { this.lazyLoadingCount = value; }
        }

        internal bool EnableReference
        {
            get { return this.timerCount; }
            set { this.timerCount = value; }
        }

        internal long DisposeToolbar
        {
            get { return this.currentName; }
            set { this.currentName = value; }
        }

        /// <summary>
        /// Gets or sets a stream.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfStream InternalStream
        {
            get { return this.lockToken; }
            set { this.lockToken = value; }
        }


        /// <summary>
        /// Gets non-encoded stream content.
        /// </summary>
        public PdfStream DecodedStream
        {
            get
            {
                if(this.lockToken == null)
                {
                    return null;
                }

                // Decoding works on a clone, so the buffer's own position is left alone unless
                // EnableReference copies it back below.
                PdfStream strean = this.lockToken.Clone();
                
                // Without EnableReference, each read starts from the beginning of the content.
                if(!this.timerCount)
                {
                    strean.Position = 0;
                }

                PdfCosArray filters = new PdfCosArray();
                PdfCosArray decodeParams = new PdfCosArray();

                // The two arrays start empty and go to RebuildControl together with this object,
                // then are passed by reference to UpdateRegistry along with the EnableReference
                // flag.
                Filter.RebuildControl(this, filters, decodeParams);

                // With EnableReference the clone starts where the buffer currently stands; for
                // example, a buffer at position 100 is decoded from byte 100.
                if(this.timerCount)
                {
                    strean.Position = this.lockToken.Position;
                }

                PdfStream result = Filter.UpdateRegistry(strean, filters, decodeParams, this.timerCount);

                // Copying the clone's end position back makes the next DecodedStream read continue
                // where this one stopped.
                if(this.timerCount)
                {
                    this.lockToken.Position = strean.Position;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets a binary stream content.
        /// </summary>
        public byte[] Stream
        {
            get
            {
                if(this.lockToken == null)
                {
                    return null;
                }
                else
                {
					// Returns the buffer's bytes as stored, so encoded content comes back still
					// encoded.
					return (this.lockToken as PdfBlockStream).ToArray();
                }
            }
            set
            {
                // Setting replaces the buffer with a new PdfBlockStream holding the bytes as
                // given; /Filter is not changed, and /Length is only refreshed when WriteNoCheck
                // runs.
                if(value != null)
                {
                    this.lockToken = new PdfBlockStream();
                    this.lockToken.Write(value, 0, value.Length);
                }
                else
                {
                    this.lockToken = null;
                }
            }
        }

        #endregion

        #region Methods and implementation

        /// <summary>
        /// Sets stream content from any stream and applies specified filter.
        /// </summary>
        /// <param name="sourceStream">Stream to set as content.</param>
        /// <param name="pdfFilter">Encoding filter to apply.</param>
        public void SetStreamContent(Stream sourceStream, PdfFilterType pdfFilter)
        {
            if(sourceStream == null)
            {
                throw new System.ArgumentNullException("sourceStream");
            }

            // Only FlateDecode and LZWDecode are handled; for any other filter value neither
            // /Filter nor the content is changed.
            if(pdfFilter == PdfFilterType.FlateDecode)
            {
                this[PdfNames.Filter] = PdfNames.FlateDecode;
                // Filter.QuoteResource builds the new content buffer from the source stream.
                this.InternalStream = Filter.QuoteResource(sourceStream);
            }
            else if(pdfFilter == PdfFilterType.LZWDecode)
            {
                this[PdfNames.Filter] = PdfNames.LZWDecode;
                // LZW output is written into a fresh block stream, which then replaces the
                // content.
                var filter = new LzwFilter(new PdfCosDictionary());
                PdfBlockStream stream = new PdfBlockStream();
                filter.Encode(sourceStream, stream);
                this.InternalStream = stream;
            }
        }




        /// <summary>
        /// Summarizes the object as text with the content shown as "...", filling the header with
        /// ExtractDeployment and SequenceNumber and the middle with the base text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj", this.ExtractDeployment, this.SequenceNumber, base.ToString());
        }

        internal override void Save(Mivoza.Pdf.NetStandard.PdfSaveContext saveContext, long objectNumber)
        {
            // Writes only when HideActivator is set, the context's JoinSymbol is off, or
            // ClonePackage differs from ExtractDeployment; the SaveId check then skips a stream
            // that WriteNoCheck already wrote under the same save id, so each save writes it at
            // most once.
            if(this.HideActivator || !saveContext.JoinSymbol || this.ClonePackage != this.ExtractDeployment)
            {
                if(saveContext.SaveId != this.saveContextID) this.WriteNoCheck(saveContext, objectNumber);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void WriteNoCheck(object saveContextObj, long objectNumber)
        {
            PdfSaveContext saveContext = saveContextObj as PdfSaveContext;

            // Recording the save id first is what lets Save skip this object on a repeated call
            // within the same save.
            this.saveContextID = saveContext.SaveId;

            PdfStream stream = this.lockToken;

            if(stream != null)
            {
                // Content is encrypted with the object number and generation zero unless the
                // context's encryptor is a PassThroughSecurityHandler.
                if(!(saveContext.SecurityHandler is PassThroughSecurityHandler))
                {
                    // The result goes only into the local variable; lockToken is not reassigned.
                    stream = stream.Encrypt(saveContext.SecurityHandler,(int)this.ExtractDeployment, 0);
                }
                // /Length is taken from the bytes that will actually be written, after encryption,
                // so it matches the output even if encryption changes the size.
                this["/Length"] = new PdfCosNumber(stream.Length);
			}
			
			// The offset is captured before any byte of the object is written, so the entry points
			// at the start of the object header.
			saveContext.ObjectOffsets[this.ExtractDeployment] = saveContext.Stream.Position;

			// The object is numbered by ExtractDeployment, not by the objectNumber argument.
			PdfTokenWriter.WriteIntegers(saveContext.Stream, new long[] { this.ExtractDeployment });

			saveContext.Stream.Write(PdfCosObject.containerHeader, 0, PdfCosObject.optionsHeader);

			// NavigateCondition runs after /Length was updated, with the same object number as the
			// header.
			this.NavigateCondition(saveContext, this.ExtractDeployment);

            // Content and its surrounding markers are written only when a buffer exists; the
            // closing bytes below are written in both cases.
            if(stream != null)
            {
				saveContext.Stream.Write(PdfCosObject.nameAvailable, 0, PdfCosObject.managerSet);
                stream.WriteTo(saveContext.Stream);
				saveContext.Stream.Write(PdfCosObject.childColor, 0, PdfCosObject.currentSyncObject);
            }

			saveContext.Stream.Write(PdfCosObject.activeVariable, 0, PdfCosObject.wrapperInitialized);
        }

        #endregion

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            var item = objectToMatch as PdfCosStream;

            if(item == null)
            {
                return false;
            }


            // Both streams need content of equal length. If either has none the result is false,
            // so two streams without content never match, and streams of 10 and 12 bytes fail here
            // without reaching the inherited comparison; the bytes themselves are not compared
            // here.
            if(item.InternalStream != null && this.InternalStream != null)
            {
                if(item.InternalStream.Length != this.InternalStream.Length)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }


            // Only streams with equal content lengths reach the inherited comparison.
            return base.IsLogicalMatch(objectToMatch);
        }
    }
}
