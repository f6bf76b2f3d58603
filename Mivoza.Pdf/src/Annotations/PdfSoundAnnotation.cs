/*
 * Wraps a PDF Sound annotation dictionary, held in DisposeToolbar, together with the sound stream
 * stored under its /Sound entry. The public constructor fills in defaults before calling
 * DeployNode: the Speaker icon, a 20 by 20 rectangle, a zeroed three-number /C, and the NoZoom,
 * NoRotate and Print flags. The internal constructor adopts an existing dictionary and makes sure
 * a sound stream exists. The icon, color and appearance properties work on entries of the
 * annotation dictionary. The sampling, channel, bit depth, encoding and payload properties work on
 * the shared soundStream.
 */
namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	///		Represents the Sound annotation.
	/// </summary>
	public class PdfSoundAnnotation : PdfMarkupAnnotation
	{
		#region fields
		/// <summary>
		/// Same object as the /Sound entry of DisposeToolbar, so the audio property setters write
		/// straight into the annotation's dictionary; both constructors leave it non-null.
		/// </summary>
		Core.Cos.PdfCosStream soundStream;
		#endregion

		#region Initialization
		/// <summary>
		///		Initializes a new instance of the PdfSoundAnnotation class.
		/// </summary>
		public PdfSoundAnnotation()
		{
			DisposeToolbar[Core.PdfNames.Subtype] =(Core.Cos.PdfCosObject)Core.PdfNames.Sound;
			// The name string carries its leading slash; IconName strips it with Substring(1), so
			// this default reads back as Speaker.
			DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/Speaker");

			DisposeToolbar[Core.PdfNames.Rect] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[] { 0, 0, 20, 20 });
			// new double[3] is all zeros, so InteriorColor first reads back as RGB black (0, 0,
			// 0).
			DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[3]);

			soundStream = new Core.Cos.PdfCosStream();
			DisposeToolbar[Core.PdfNames.Sound] = (Core.Cos.PdfCosObject)soundStream;
			// The /Type /Sound entry goes on the sound stream itself, not on the annotation
			// dictionary.
			soundStream[Core.PdfNames.Type] = (Core.Cos.PdfCosObject)Core.PdfNames.Sound;

			annotationType = PdfAnnotationType.Sound;
			NoZoom = true;
			NoRotate = true;
			Print = true;
			DeployNode();
		}

		internal PdfSoundAnnotation(Core.Cos.PdfCosDictionary annotationDictionary) : base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.Sound;

			// An entry that is absent or not a stream yields null here and is replaced by an empty
			// stream, so the audio properties never dereference a null soundStream.
			soundStream = DisposeToolbar[Core.PdfNames.Sound] as Core.Cos.PdfCosStream;
			if (soundStream == null)
			{
				soundStream = new Core.Cos.PdfCosStream();
				DisposeToolbar[Core.PdfNames.Sound] = (Core.Cos.PdfCosObject)soundStream;
			}

			// Runs in both branches, so a loaded stream gets /Type /Sound written over whatever it
			// held.
			soundStream[Core.PdfNames.Type] = (Core.Cos.PdfCosObject)Core.PdfNames.Sound;
		}
		#endregion

		#region properties
		/// <summary>
		///		Gets the standard name of the annotation icon. This property will return a <see cref = "PdfSoundAnnotationName"/>.
		/// </summary>
		public string IconName
		{
			get
			{
				// SelectSolution returns the name with its leading slash and defaults to "/" when
				// /Name is missing, so Substring(1) gives an empty string in that case and
				// Microphone for /Microphone.
				return NetStandard.PdfSyntaxHelper.UnescapeName(DisposeToolbar.SelectSolution("/Name", "/").Substring(1));
			}
			set
			{
				if (value == null || value == "")
					throw new System.ArgumentNullException("Name");

				// Assigning the current name changes nothing.
				if (value != IconName)
				{
					// Only Speaker and Microphone pass RebuildControl; they are written unescaped
					// and followed by DeployNode, while any other name is escaped and written
					// without calling DeployNode.
					if (PdfSoundAnnotationName.RebuildControl(value))
					{
						DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/" + value);
						DeployNode();
					}
					else
					{
						DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/" + NetStandard.PdfSyntaxHelper.EscapeName(value));
					}
				}
			}
		}

		/// <summary>
		///		Gets or sets the color that is used as the background color of the Sound icon displayed on the page.
		/// </summary>
		public Graphics.PdfColor InteriorColor
		{
			get
			{
				Graphics.PdfColor color = null;

				// Reads the annotation's /C entry; a missing entry, or an array whose length is
				// not 1, 3 or 4, yields null.
				Core.Cos.PdfCosArray colorArray = DisposeToolbar[Core.PdfNames.C] as Core.Cos.PdfCosArray;
				if (colorArray != null)
				{
					double[] components = colorArray.ReplaceContext();
					switch (components.Length)
					{
						case 1:
							color = new Graphics.PdfGrayColor(components[0]);
							break;

						case 3:
							// RGB components in 0..1 are scaled to bytes with rounding: 0.5 gives
							// 255*0.5+0.5 = 128.0 and becomes 128, and 1.0 gives 255.5, which is
							// truncated to 255.
							color = new Graphics.PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
							break;

						case 4:
							color = new Graphics.PdfCmykColor(components[0], components[1], components[2], components[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				if (value != null)
				{
					// Only Gray, RGB and CMYK map onto the 1, 3 or 4 number arrays the getter
					// decodes.
					if (value.ColorSpace.Type != Graphics.PdfColorSpaceType.Gray && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Rgb && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Cmyk)
					{
						throw new System.ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
					}

					double[] components = value.ShowServer;
					DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(components);
				}
				else
				{
					DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)null;
				}

				DeployNode();
			}
		}

		/// <summary>
		///		Gets or sets the color that is used as the border color of the Sound icon displayed on the page.
		/// </summary>
		public Graphics.PdfColor OutlineColor
		{
			get
			{
				Graphics.PdfColor color = new Graphics.PdfRgbColor(0, 0, 0);

				// The outline color is stored under the non-standard key /XFPDF:OC; when that key
				// is missing or the array length is unsupported, the getter falls back to RGB
				// black.
				Core.Cos.PdfCosArray colorArray = DisposeToolbar["/XFPDF:OC"] as Core.Cos.PdfCosArray;
				if (colorArray != null)
				{
					double[] components = colorArray.ReplaceContext();
					switch (components.Length)
					{
						case 1:
							color = new Graphics.PdfGrayColor(components[0]);
							break;

						case 3:
							color = new Graphics.PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
							break;

						case 4:
							color = new Graphics.PdfCmykColor(components[0], components[1], components[2], components[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				// Unlike InteriorColor, null is rejected here, so this setter cannot remove
				// /XFPDF:OC.
				if (value == null)
				{
					throw new System.ArgumentNullException("OutlineColor");
				}
				else
				{
					if (value.ColorSpace.Type != Graphics.PdfColorSpaceType.Gray && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Rgb && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Cmyk)
					{
						throw new System.ArgumentOutOfRangeException("OutlineColor", "OutlineColor must be Gray, RGB or CMYK.");
					}
				}

				double[] components = value.ShowServer;

				DisposeToolbar["/XFPDF:OC"] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(components);
				DeployNode();
			}
		}

		public override PdfAnnotationAppearance NormalAppearance
		{
			get
			{
				return appearance;
			}
			set
			{
				// Reference comparison: assigning the same appearance object again skips all the
				// work below.
				if ((object)appearance != (object)value)
				{
					appearance = value;
					if (appearance != null)
					{
						Core.Cos.PdfCosDictionary apDictionary = new Core.Cos.PdfCosDictionary();
						// The new /AP dictionary holds only /N and replaces any /AP already
						// present.
						apDictionary[Core.PdfNames.N] = (Core.Cos.PdfCosObject)appearance.ContentStreamContainer;
						DisposeToolbar[Core.PdfNames.AP] = (Core.Cos.PdfCosObject)apDictionary;

						isStandardAppearance = false;

						// The visual rectangle is resized to the appearance's width and height.
						// /Rect is rewritten from it, through NetStandard.PageHelper.SearchPlugin,
						// only while page is set.
						Graphics.PdfVisualRectangle rectangle = VisualRectangle;
						if (rectangle != null)
						{
							rectangle.Width = appearance.Width;
							rectangle.Height = appearance.Height;

							if (page != null)
							{
								Graphics.PdfStandardRectangle standardRectangle = NetStandard.PageHelper.SearchPlugin(rectangle, page);
								DisposeToolbar[Core.PdfNames.Rect] = (Core.Cos.PdfCosObject)standardRectangle.Array;
							}
						}
					}
					else
					{
						DisposeToolbar[Core.PdfNames.AP] = (Core.Cos.PdfCosObject)null;
					}
				}
			}
		}

		/// <summary>
		///		Gets or sets the sampling rate, in samples per second. Approximate rates, such as 22,050 and 44,100 sample/second, are acceptable.
		/// </summary>
		public double SamplingRate
		{
			// Reads /R from the sound stream and returns 0 when it is absent; the setter accepts
			// zero but not negative values.
			get { return soundStream.DeployNode("/R", 0d); }
			set
			{
				if (value < 0)
				{
					throw new System.ArgumentOutOfRangeException("SamplingRate", "SamplingRate cannot be less than zero.");
				}

				soundStream[Core.PdfNames.R] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(value);
			}
		}

		/// <summary>
		///		Gets or sets the number of sound channels. A channel is a single, monaural sound stream; stereophonic sound consists of two channels.
		/// </summary>
		public int SoundChannels
		{
			// This /C is the sound stream's channel count, separate from the annotation's /C color
			// entry; it reads 0 when absent even though the setter requires at least 1.
			get { return soundStream.InsertDrive("/C", 0); }
			set
			{
				if (value < 1)
				{
					throw new System.ArgumentOutOfRangeException("SoundChannels", "SoundChannels cannot be less than 1.");
				}

				soundStream[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(value);
			}
		}

		/// <summary>
		///		Gets or sets the number of bits per sample value per channel.
		/// </summary>
		public int BitsPerSample
		{
			get { return soundStream.InsertDrive("/B", 0); }
			set
			{
				if (value < 1)
				{
					throw new System.ArgumentOutOfRangeException("BitsPerSample", "BitsPerSample cannot be less than 1.");
				}

				soundStream[Core.PdfNames.B] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(value);
			}
		}

		/// <summary>
		///		Gets or sets the sound compression encoding format. This property will return a <see cref = "PdfSoundAnnotationDataEncoding"/>.
		///		If this value is not specified the encoding format is the raw uncompressed encoding.
		/// </summary>
		public PdfSoundAnnotationDataEncoding SoundEncoding
		{
			get
			{
				PdfSoundAnnotationDataEncoding encoding = PdfSoundAnnotationDataEncoding.Raw;

				// A missing /E gives an empty string and an unrecognised name falls through the
				// switch, so both read as Raw. Matching is case-sensitive, which is why the label
				// is /muLaw with a lowercase mu.
				string encodingName = soundStream.SelectSolution("/E", "");
				switch (encodingName)
				{
					case "/Raw":
						encoding = PdfSoundAnnotationDataEncoding.Raw;
						break;
					case "/Signed":
						encoding = PdfSoundAnnotationDataEncoding.Signed;
						break;
					case "/muLaw":
						encoding = PdfSoundAnnotationDataEncoding.MuLaw;
						break;
					case "/ALaw":
						encoding = PdfSoundAnnotationDataEncoding.ALaw;
						break;
				}

				return encoding;
			}
			set
			{
				// Raw, and any value not listed below, writes /Raw, so /E is always present after
				// a set.
				string soundEncoding = "/Raw";
				switch (value)
				{
					case PdfSoundAnnotationDataEncoding.ALaw:
						soundEncoding = "/ALaw";
						break;
					case PdfSoundAnnotationDataEncoding.Signed:
						soundEncoding = "/Signed";
						break;
					case PdfSoundAnnotationDataEncoding.MuLaw:
						soundEncoding = "/muLaw";
						break;
				}

				soundStream[Core.PdfNames.E] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName(soundEncoding);
			}
		}

		/// <summary>
		///		Gets or sets the sound data payload.
		/// </summary>
		public byte[] SoundPayload
		{
			get { return ((soundStream.DecodedStream as Core.PdfBlockStream)).ToArray(); }
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("SoundPayload", "SoundPayload cannot be null.");
				}

				// The payload passes through Filter.QuoteResource and the result becomes the
				// stream body. /Filter is set to FlateDecode so that readers decode it with that
				// filter.
				System.IO.MemoryStream payloadStream = new System.IO.MemoryStream(value);

				soundStream.InternalStream = Core.Filters.Filter.QuoteResource(payloadStream);
				soundStream[Core.PdfNames.Filter] = (Core.Cos.PdfCosObject)Core.PdfNames.FlateDecode;

				// Disposed only after QuoteResource has returned and the stream body has been
				// replaced.
				payloadStream.Dispose();
				payloadStream = null;
			}
		}
		#endregion
	}
}
