/*
 * Wraps a parsed PDF file. A PdfFileParser reads the cross-reference structure, rebuilding it when
 * it can't be read, sets up the security handler from the password and loads the catalog. The
 * extract methods then pull pages, page content, metadata, outlines, destinations, scripts and
 * attachments out of it, turning page object references in destinations into zero-based page
 * indexes. Static helpers open their own parser to probe encryption and passwords, then put the
 * stream position back. Saving has three paths sharing the catalog, document info, encryption
 * dictionary and a PdfSaveContext: a full write, a two-stage write where PrintLine numbers the
 * page tree and FreeConfig writes the rest, and an incremental update appended to the stream.
 */
namespace Mivoza.Pdf.Core
{
	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;

	using Mivoza.Pdf.Actions;
	using Mivoza.Pdf.Annotations;
	using Mivoza.Pdf.Content;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Core.Exceptions;
	using Mivoza.Pdf.Core.Filters;
	using Mivoza.Pdf.Core.Security;
	using Mivoza.Pdf.Destinations;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.NetStandard;


	#endregion

	/// <summary>
	/// Represents a PDF file.
	/// </summary>
	public class PdfFile
	{
		#region private fields

		/// <summary>
		/// Set by TestStream at the end of each constructor path and used only to seed the inner
		/// save context that serializes objects for object streams.
		/// </summary>
		private Random random;
		/// <summary>
		/// Set only by the PdfDocumentFeatures constructor when features are given: the original
		/// startxref offset, negated when the file uses xref streams. Zero otherwise, which makes
		/// saved updates end with a classic trailer without /Prev.
		/// </summary>
		private long previousXrefOffset;
		private Component catalog;
		/// <summary>
		/// Numbered and written ahead of the catalog's objects on every save path.
		/// </summary>
		private PdfCosDictionaryContainer documentInfo;
		/// <summary>
		/// Filled from the encryption handler's ViewSymbol when saving with encryption; it is then
		/// written through a pass-through handler and referenced from the trailer.
		/// </summary>
		private PdfCosDictionaryContainer encryptDictionary;
		/// <summary>
		/// Used when objects are loaded on demand in GetCosObjectByNumber; the save methods take
		/// their handler as an argument instead.
		/// </summary>
		private PdfSecurityHandler securityHandler;
		private PdfFileParser parser;
		/// <summary>
		/// Raw bytes written right after the file header line.
		/// </summary>
		private byte[] headerBytes;
		/// <summary>
		/// Raw bytes written after the trailer and before the startxref keyword.
		/// </summary>
		private byte[] trailerBytes;

		#endregion

		/// <summary>
		/// Constructs a new PdfFile object from a steam that represents a PDF file.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		public PdfFile(System.IO.Stream stream)
			: this(stream, null)
		{

		}

		/// <summary>
		/// Constructs a new PdfFile object from a steam that represents an encrypted PDF file.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		/// <param name="password">User or owner password.</param>
		public PdfFile(System.IO.Stream stream, string password)
		{
			// Only the file structure, catalog, document info, form, optional content, page tree
			// root and page object numbers are read here; other objects are loaded later on
			// demand, for example by GetCosObjectByNumber. Exceptions from OpenFile reach the
			// caller unwrapped, unlike in the PdfDocumentFeatures constructor.
			OpenFile(stream, password);

			catalog = parser.Catalog;
			documentInfo = parser.DocumentInfo;
			securityHandler = parser.SecurityHandler;

			random = TestStream();
		}

		#region internal constructors

		/// <summary>
		/// Constructs a new PdfFile object.
		/// </summary>
		internal PdfFile()
		{
			// Builds an empty document: a /Pages node with /Count 0 attached to a new catalog. The
			// version is stored as a name with its leading slash, which WriteHeader strips, so a
			// save writes 1.4 in the header.
			var pages = new PdfCosDictionaryContainer();
			pages[PdfNames.Type] = PdfNames.Pages;
			pages[PdfNames.Count] = new PdfCosNumber(0);

			catalog = new Component();
			catalog[PdfNames.Type] = PdfNames.Catalog;
			catalog[PdfNames.Version] = new PdfCosName("/1.4");
			catalog[PdfNames.Pages] = pages;

			random = TestStream();
		}

		/// <summary>
		/// Constructs a new PdfFile object from a PDF file specified by a stream
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file</param>
		/// <param name="password">Password. If PDF document is not encrypted, the password should be null.</param>
		/// <param name="documentFeatures">Document features to be processed. If null, the full document is processed.</param>
		internal PdfFile(Stream stream, string password, PdfDocumentFeatures documentFeatures)
		{
			// Loading, exception wrapping and setup of the catalog, info, security handler and
			// random fields all happen in DeployMenuItem.
			DeployMenuItem(stream, password, documentFeatures);
		}

		#endregion

		#region public static PdfFile methods

		/// <summary>
		/// Returns an encryption algorithm for the specified PDF file.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		/// <param name="keySize">Key size in bits.</param>
		/// <returns>Encryption algorithm.</returns>
		public static PdfEncryptionAlgorithm GetPdfFileEncryptionAlgorithm(System.IO.Stream stream, out int keySize)
		{
			// Results for a file without a security handler: None and a key size of 0.
			var encryptionAlgorithm = PdfEncryptionAlgorithm.None;
			keySize = 0;

			// The start position is both the base for rebuilding the xref table and the position
			// restored before returning, so the caller's stream is left where it was.
			var foffset = stream.Position;
			var fileParser = new PdfFileParser(stream);
			var fileFound = fileParser.ReadFileStructure();
			if (!fileFound)
			{
				// When the xref structure can't be read, the table is rebuilt from the start
				// position; if that also fails, no password check is made.
				fileFound = fileParser.RebuildXrefTable(foffset);
			}

			if (fileFound)
			{
				var passwordValid = fileParser.CheckPassword("", 0);
			}

			stream.Position = foffset;

			// A pass-through handler counts as None, RC4 and AES report their KeySize, and any
			// other handler type gives Unknown.
			if (fileParser.SecurityHandler != null)
			{
				if (fileParser.SecurityHandler is PassThroughSecurityHandler)
				{
					encryptionAlgorithm = PdfEncryptionAlgorithm.None;
				}
				else if (fileParser.SecurityHandler is PdfRc4SecurityHandler)
				{
					encryptionAlgorithm = PdfEncryptionAlgorithm.RC4;
					keySize = (fileParser.SecurityHandler as PdfRc4SecurityHandler).KeySize;
				}
				else if (fileParser.SecurityHandler is PdfAesSecurityHandler)
				{
					encryptionAlgorithm = PdfEncryptionAlgorithm.AES;
					keySize = (fileParser.SecurityHandler as PdfAesSecurityHandler).KeySize;
				}
				else
				{
					encryptionAlgorithm = PdfEncryptionAlgorithm.Unknown;
				}
			}

			return encryptionAlgorithm;
		}

		/// <summary>
		/// Returns true if the specified PDF file is encrypted.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		/// <returns>True, the PDF file is encrypted.</returns>
		public static bool IsPdfFileEncrypted(System.IO.Stream stream)
		{
			// Unknown also counts as encrypted, since only None returns false.
			var keySize = 0;
			var alg = GetPdfFileEncryptionAlgorithm(stream, out keySize);

			return alg != PdfEncryptionAlgorithm.None;
		}

		/// <summary>
		/// Returns true if the specified user pasword can be used for document decryption.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		/// <param name="password">User password.</param>
		/// <returns>True, if the user password can be used.</returns>
		public static bool IsPdfFileUserPassword(System.IO.Stream stream, string password)
		{
			// Password type 1 stands for the user password and 2 for the owner password in the
			// private CheckPassword.
			return CheckPassword(stream, password, 1);
		}

		/// <summary>
		/// Returns true if the specified owner pasword can be used for document decryption.
		/// </summary>
		/// <param name="stream">Stream that represents the PDF file.</param>
		/// <param name="password">Owner password.</param>
		/// <returns>True, if the owner password can be used.</returns>
		public static bool IsPdfFileOwnerPassword(System.IO.Stream stream, string password)
		{
			return CheckPassword(stream, password, 2);
		}

		/// <summary>
		/// Opens its own parser on the stream and returns false when the file structure can't be
		/// found even after rebuilding the xref table. The stream position is restored in every
		/// case, so the stream can still be passed to a PdfFile constructor afterwards.
		/// </summary>
		private static bool CheckPassword(Stream stream, string password, int passwordType)
		{
			var passwordValid = false;
			var position = stream.Position;
			var fileParser = new PdfFileParser(stream);
			var fileFound = fileParser.ReadFileStructure();
			if (!fileFound)
			{
				fileFound = fileParser.RebuildXrefTable(position);
			}
			if (fileFound)
			{
				passwordValid = fileParser.CheckPassword(password, passwordType);
			}
			stream.Position = position;

			return passwordValid;
		}

		#endregion

		/// <summary>
		/// Returns a number of COS object in the cross reference table.
		/// </summary>
		public int GetCosObjectCount()
		{
			// Counts every slot of the xref table, so numbers from 0 to this value minus one are
			// the ones GetCosObjectByNumber can resolve.
			return parser.XrefTable.Length;
		}

		/// <summary>
		/// Returns a COS object by a specified number.
		/// </summary>
		/// <param name="objectNumber">Object number.</param>
		/// <param name="loadStreamContent">True, a stream will be decoded.</param>
		/// <returns>COS object, null if the specifed number if invalid.</returns>
		public PdfCosObject GetCosObjectByNumber(uint objectNumber, bool loadStreamContent = true)
		{
			// Loaded objects are cached in their xref entry. A later call returns the cached
			// object unless it is missing, or it is a PdfCosStream whose UpdateServer is true
			// while stream content is requested; then it is loaded again and the cache replaced. A
			// number at or past the table length, or one without an entry, gives null: with a
			// table of length 10, number 10 returns null.
			PdfCosObject cosObject = null;

			if (objectNumber < parser.XrefTable.Length)
			{
				var xrefEntry = parser.XrefTable[objectNumber];
				if (xrefEntry != null)
				{
					cosObject = xrefEntry.ReferencedObject;

					var streamNotLoaded = (cosObject as PdfCosStream)?.UpdateServer ?? false;
					var reloadObject = streamNotLoaded & loadStreamContent;

					if (cosObject == null | reloadObject)
					{
						// The reference always uses generation 0.
						var reference = new PdfCosIndirectReference((int)objectNumber, 0);

						cosObject = parser.LoadObject(reference, securityHandler, loadStreamContent, "");

						xrefEntry.ReferencedObject = cosObject;
					}
				}
			}

			return cosObject;
		}

		/// <summary>
		/// Extracts document information from the PDF file.
		/// </summary>
		/// <returns>Document information.</returns>
		public PdfDocumentInformation ExtractDocumentInformation()
		{
			PdfDocumentInformation docInfo = null;

			if (documentInfo != null)
			{
				docInfo = new PdfDocumentInformation(documentInfo);
			}

			return docInfo;
		}

		/// <summary>
		/// Extracts the XML metadata from the PDF file.
		/// </summary>
		/// <returns>XML metadata.</returns>
		public string ExtractXmpMetadata()
		{
			string metadata = null;

			// /Metadata may hold the stream directly or an indirect reference to it; the reference
			// is resolved through GetCosObjectByNumber, which also caches the loaded stream.
			var metadataStream = parser.Catalog[PdfNames.Metadata] as PdfCosStream;
			if (metadataStream == null)
			{
				var metadataReference = parser.Catalog[PdfNames.Metadata] as PdfCosIndirectReference;
				if (metadataReference != null)
				{
					metadataStream = GetCosObjectByNumber((uint)metadataReference.ObjectNumber) as PdfCosStream;
				}
			}

			if (metadataStream != null)
			{
				// The decoded bytes are read as UTF-8; without a metadata stream the result stays
				// null.
				var bytes = (metadataStream.DecodedStream as PdfBlockStream).ToArray();
				metadata = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			}

			return metadata;
		}

		/// <summary>
		/// Extracts a page contents for the specified page number.
		/// </summary>
		/// <param name="pageNumber">Zero-based page number.</param>
		/// <param name="includeAnnotations">True for including annotations in the contents.</param>
		/// <param name="includeFormFields">True for including form fields in the contents.</param>
		public PdfPageContent ExtractPageContent(int pageNumber, bool includeAnnotations = false, bool includeFormFields = false)
		{
			// A null clip rectangle leaves the page's crop box as loaded.
			return ExtractPageContent(pageNumber, null, includeAnnotations, includeFormFields);
		}

		/// <summary>
		/// Extracts a page contents for the specified page number clipping to a rectangle.
		/// </summary>
		/// <param name="pageNumber">Zero-based page number.</param>
		/// <param name="clipRectangle">Rectangle to clip contents to.</param>
		/// <param name="includeAnnotations">True for including annotations in the contents.</param>
		/// <param name="includeFormFields">True for including form fields in the contents.</param>
		/// <returns>Content of this page in the form of PdfPageContent instance.</returns>
		public PdfPageContent ExtractPageContent(int pageNumber, PdfVisualRectangle clipRectangle, bool includeAnnotations = false, bool includeFormFields = false)
		{
			// The returned page dictionary is edited in place below: its crop box, contents and
			// annotations all change.
			var cropBox = parser.LoadPageContentEntries(pageNumber);

			if (clipRectangle != null)
			{
				// The clip is measured against the crop box, or the media box when the page has
				// none; the four box numbers and the /Rotate value, with 0 passed as the second
				// argument, feed the conversion.
				var mediaBox = cropBox[PdfNames.CropBox] as PdfCosArray;
				if (mediaBox == null)
				{
					mediaBox = cropBox[PdfNames.MediaBox] as PdfCosArray;
				}
				var mx1 = mediaBox.GetElementAsNumber(0);
				var my1 = mediaBox.GetElementAsNumber(1);
				var mx2 = mediaBox.GetElementAsNumber(2);
				var my2 = mediaBox.GetElementAsNumber(3);
				var angle = cropBox.InsertDrive(PdfNames.Rotate, 0);

				// Both corners of the clip go through PageHelper.UpdateRegistry with the box and
				// rotation. A clip with Left 10, Top 20, Width 100 and Height 50 gives the corners
				// (10, 20) and (110, 70), and the converted pair becomes the new /CropBox.
				var leftTop = PageHelper.UpdateRegistry(new PdfPoint(clipRectangle.Left, clipRectangle.Top), mx1, my1, mx2, my2, angle);
				var rightBottom = PageHelper.UpdateRegistry(new PdfPoint(clipRectangle.Left + clipRectangle.Width, clipRectangle.Top + clipRectangle.Height), mx1, my1, mx2, my2, angle);

				var newCropBox = new PdfStandardRectangle(leftTop.X, leftTop.Y, rightBottom.X, rightBottom.Y);

				cropBox[PdfNames.CropBox] = newCropBox.Array;
			}

			if (includeAnnotations || includeFormFields)
			{
				PdfCosStream annotationsGraphicsStream = null;
				// Contents become an array: a single stream is wrapped, and an existing array is
				// copied into a new one that replaces it on the page, so later inserts don't
				// change the array the page was loaded with.
				var contents = cropBox[PdfNames.Contents] as PdfCosArray;
				if (contents == null)
				{
					contents = new PdfCosArray();
					if (cropBox[PdfNames.Contents] != null)
					{
						contents.Add(cropBox[PdfNames.Contents]);
					}
				}
				else
				{
					var newContents = new PdfCosArray();
					newContents.AddRange(contents);
					cropBox[PdfNames.Contents] = newContents;
					contents = newContents;
				}
				if (annotationsGraphicsStream == null)
				{
					// One stream collects the appearances of every annotation drawn below; it gets
					// the FlateWriter type key and value before any drawing.
					annotationsGraphicsStream = new PdfCosStream();
					annotationsGraphicsStream[Mivoza.Pdf.NetStandard.FlateWriter.xfsType] = Mivoza.Pdf.NetStandard.FlateWriter.formFieldsLayer;
					annotationsGraphicsStream.InternalStream = new PdfBlockStream();
				}

				var graphicsRendered = false;
				var index = 0;
				// Annotations are drawn in two passes: non-widget annotations when
				// includeAnnotations is set, then /Widget annotations when includeFormFields is
				// set.
				var annots = cropBox[PdfNames.Annots] as PdfCosArray;
				if (annots != null)
				{
					if (annots.Length > 0)
					{
						if (includeAnnotations)
						{
							while (index < annots.Length)
							{
								var annotation = annots[index] as PdfCosDictionary;
								if (annotation != null)
								{
									// Flag bit 2 (value 2, Hidden) and bit 6 (value 32, NoView)
									// keep an annotation from being drawn; flags 34 skip it, flags
									// 4 don't.
									var annotationFlags = annotation.InsertDrive(PdfNames.F, 0);
									if (annotation.GetKeyValueAsString(PdfNames.Subtype, "") != "/Widget" && (annotationFlags & 2) != 2 && (annotationFlags & 32) != 32)
									{
										// The annotation's /P entry is pointed at this page before
										// drawing.
										annotation[PdfNames.P] = cropBox;
										AcroFormHelper.DrawAppearance(null, annotation, annotationsGraphicsStream.InternalStream, false);
										graphicsRendered = true;
										// A drawn annotation is removed, which shifts the next
										// item into the current index, so the index advances only
										// when nothing was removed. With [A, B, C] and only B
										// drawn, the index goes 0, 1, stays at 1 for C, then 2.
										annots.Remove(annotation);
									}
									else
									{
										index++;
									}
								}
								else
								{
									index++;
								}
							}
						}

						if (includeFormFields)
						{
							// The form field pass restarts at 0 over the array the first pass
							// left, which by then holds only annotations that were not drawn.
							index = 0;
							while (index < annots.Length)
							{
								var annotation = annots[index] as PdfCosDictionary;
								if (annotation != null)
								{
									var annotationFlags = annotation.InsertDrive(PdfNames.F, 0);
									if (annotation.GetKeyValueAsString(PdfNames.Subtype, "") == "/Widget" && (annotationFlags & 2) != 2 && (annotationFlags & 32) != 32)
									{
										annotation[PdfNames.P] = cropBox;
										AcroFormHelper.DrawAppearance(null, annotation, annotationsGraphicsStream.InternalStream, false);
										graphicsRendered = true;
										annots.Remove(annotation);
									}
									else
									{
										index++;
									}
								}
								else
								{
									index++;
								}
							}
						}
					}
				}
				if (graphicsRendered)
				{
					// When anything was drawn, the original content is wrapped in q and Q so its
					// graphics state changes are undone before the annotation stream runs:
					// contents [C1, C2] become [q, C1, C2, Q, annotations].
					var stream = new PdfCosStream();
					stream.InternalStream = new PdfBlockStream();
					PdfTokenWriter.ConnectPage(stream.InternalStream, "q\r\n");
					contents.Insert(0, stream);
					var stream2 = new PdfCosStream();
					stream2.InternalStream = new PdfBlockStream();
					PdfTokenWriter.ConnectPage(stream2.InternalStream, " Q\r\n");
					contents.Add(stream2);

					contents.Add(annotationsGraphicsStream);
				}
				// When the page had one stream or none and nothing was drawn, the short array is
				// not stored and /Contents stays as it was.
				if (contents.Length > 1)
				{
					cropBox[PdfNames.Contents] = contents;
				}
			}

			// Strip annotations from page content
			cropBox[PdfNames.Annots] = null;

			var pageContent = new PdfPageContent(cropBox);

			// /SeparationInfo is optional; when present it is wrapped in PdfSeparationInfo
			// together with the parser.
			var cosSInfo = cropBox["/SeparationInfo"] as PdfCosDictionary;
			if (cosSInfo != null)
			{
				pageContent.SeparationInfo = new PdfSeparationInfo(cosSInfo, parser);
			}

			return pageContent;
		}

		/// <summary>
		/// Extracts a page contents for the specified pages.
		/// </summary>
		/// <param name="fromPage">First zero-based page number.</param>
		/// <param name="toPage">Last zero-based page number.</param>
		/// <param name="includeAnnotations">True for including annotations in the contents.</param>
		/// <param name="includeFormFields">True for including form fields in the contents.</param>
		public PdfPageContent[] ExtractPageContent(int fromPage, int toPage, bool includeAnnotations = false, bool includeFormFields = false)
		{
			// The range is inclusive and not checked here: fromPage 2 and toPage 4 give three
			// pages, and a fromPage greater than toPage gives an empty array.
			var pageContentsList = new List<PdfPageContent>();

			for (var i = fromPage; i <= toPage; i++)
			{
				var pageContent = ExtractPageContent(i, includeAnnotations, includeFormFields);
				pageContentsList.Add(pageContent);
			}

			return pageContentsList.ToArray();
		}

		/// <summary>
		/// Extracts all the names of Optional Content Groups for the specified page number.
		/// </summary>
		/// <param name="pageNumber">Zero-based page number.</param>
		/// <returns>Array of OCG names.</returns>
		public string[] ExtractPageOptionalContentGroupNames(int pageNumber)
		{
			// Page numbers are zero-based, so valid values run from 0 to PageCount - 1.
			if (pageNumber < 0 || pageNumber >= parser.PageCount)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			var cropBoxes = parser.LoadPages(new int[] { pageNumber }, true, false);

			var ocgNames = new List<string>();

			// Only the page's own /Resources are searched, through their /Properties dictionary.
			var resources = cropBoxes[0][PdfNames.Resources] as PdfCosDictionary;
			if (resources != null)
			{
				var properties = resources[PdfNames.Properties] as PdfCosDictionary;
				if (properties != null)
				{
					foreach (var key in properties.Keys)
					{
						var ocg = properties[key] as PdfCosDictionary;
						if (ocg != null)
						{
							// An entry counts only when its /Type is /OCG; its /Name is added as
							// read, so a repeated name appears more than once.
							if (ocg.GetKeyValueAsString(PdfNames.Type, "") == "/OCG")
							{
								var ocgName = ocg.GetKeyValueAsString(PdfNames.Name, "");
								ocgNames.Add(ocgName);
							}
						}
					}
				}
			}

			// No match returns null rather than an empty array.
			if (ocgNames.Count > 0)
			{
				return ocgNames.ToArray();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Extracts contents of an Optional Content Group for the specified page number.
		/// </summary>
		/// <param name="pageNumber">Zero-based page number.</param>
		/// <param name="ocgName">OCG name.</param>
		/// <returns>Optional Content Group.</returns>
		public PdfPageOptionalContent ExtractPageOptionalContentGroup(int pageNumber, string ocgName)
		{
			PdfPageOptionalContent conentOcg = null;

			var cropBox = parser.LoadPageContentEntries(pageNumber);

			// A single content stream is wrapped in an array so both forms go through the same
			// loop; with neither form the result is null.
			var contents = cropBox[PdfNames.Contents] as PdfCosArray;
			if (contents == null)
			{
				var contentStream = cropBox[PdfNames.Contents] as PdfCosStream;
				if (contentStream != null)
				{
					contents = new PdfCosArray();
					contents.Add(contentStream);
				}
			}
			if (contents != null)
			{
				// The extractor gets the OCG name through AllocateDialog and the page dictionary
				// as context, parses every content stream in page order, and HandleEndParsing is
				// called once after the last one.
				var contentProcessor = new OptionalContentExtractor((PdfContentStreamContainer)null);
				contentProcessor.AllocateDialog = ocgName;
				contentProcessor.Context = cropBox;

				var index = 0;
				while (index < contents.Length)
				{
					var contentStream = contents[index] as PdfCosStream;
					if (contentStream != null)
					{
						contentProcessor.ParseContent(contentStream.DecodedStream, false, false);
					}
					index++;
				}

				contentProcessor.HandleEndParsing();

				// Empty output returns null, the same as a page without content streams.
				if (contentProcessor.OutputStream.Length > 0)
				{
					// Store the Optional Content Group contents
					contentProcessor.OutputStream.Position = 0;

					var contentStream = new PdfCosStream();
					// The output is compressed through Filter.QuoteResource and marked
					// /FlateDecode; the new dictionary carries the page's boxes and rotation
					// together with the resources the extractor gathered.
					contentStream.InternalStream = Filter.QuoteResource(contentProcessor.OutputStream);
					contentStream[PdfNames.Filter] = PdfNames.FlateDecode;

					conentOcg = new PdfPageOptionalContent(new PdfCosDictionary() { [PdfNames.Contents] = contentStream, [PdfNames.Resources] = contentProcessor.Resources, [PdfNames.MediaBox] = cropBox[PdfNames.MediaBox], [PdfNames.CropBox] = cropBox[PdfNames.CropBox], [PdfNames.Rotate] = cropBox[PdfNames.Rotate] });
				}
			}

			return conentOcg;
		}

		/// <summary>
		/// Extracts a page by a specified number.
		/// </summary>
		/// <param name="pageNumber">Zero-based page number.</param>
		/// <returns>Page.</returns>
		public PdfPage ExtractPage(int pageNumber)
		{
			if (pageNumber < 0 || pageNumber >= parser.PageCount)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			// extractOption false is passed, the same as in ExtractPages.
			var newPages = PublishServer(new int[] { pageNumber }, false);

			return newPages[0];
		}

		/// <summary>
		/// Extracts a sequence of pages specifed by from and to page numbers.
		/// </summary>
		/// <param name="fromPage">Zero-based from page number.</param>
		/// <param name="toPage">Zero based to page number.</param>
		/// <returns>Array of pages.</returns>
		public PdfPage[] ExtractPages(int fromPage, int toPage)
		{
			if (fromPage < 0 || fromPage >= parser.PageCount)
			{
				throw new ArgumentOutOfRangeException("fromPage");
			}

			if (toPage < 0 || toPage >= parser.PageCount)
			{
				throw new ArgumentOutOfRangeException("toPage");
			}

			// Reversed bounds are swapped, so ExtractPages(5, 2) returns pages 2, 3, 4 and 5 in
			// ascending order.
			if (fromPage > toPage)
			{
				var t = fromPage;
				fromPage = toPage;
				toPage = t;
			}

			var pageNumbers = new int[toPage - fromPage + 1];
			for (var i = 0; i < pageNumbers.Length; i++)
			{
				pageNumbers[i] = fromPage + i;
			}

			return PublishServer(pageNumbers, false);
		}

		/// <summary>
		/// Extracts a page info for the specified page number.
		/// </summary>
		/// <param name="pageNumber">Page number, 0-based.</param>
		/// <returns>Page information.</returns>
		public PdfPageInfo ExtractPageInfo(int pageNumber)
		{
			if (pageNumber < 0 || pageNumber >= parser.PageCount)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			// Unlike ExtractPage, the page is loaded with false for both flags and no PdfPage is
			// built; only PdfPageInfo reads the dictionary.
			var cosPages = parser.LoadPages(new int[] { pageNumber }, false, false);
			var pageInfo = new PdfPageInfo(cosPages[0]);

			var cosSInfo = cosPages[0]["/SeparationInfo"] as PdfCosDictionary;
			if (cosSInfo != null)
			{
				pageInfo.SeparationInfo = new PdfSeparationInfo(cosSInfo, parser);
			}

			return pageInfo;
		}

		/// <summary>
		/// Loads the page dictionaries and builds one PdfPage per requested number, in the same
		/// order. A missing /CropBox falls back to the /MediaBox and a missing /Rotate becomes 0,
		/// the defaults the PDF format gives those entries, so both are filled before PdfPage is
		/// built. Link destinations are then rewritten to page indexes, and the file's form and
		/// optional content properties are handed to each page.
		/// </summary>
		internal PdfPage[] PublishServer(int[] pageNumbers, bool extractOption)
		{
			var cosPages = parser.LoadPages(pageNumbers, true, extractOption);

			PdfCosDictionary cropBox = null;
			var newPages = new PdfPage[pageNumbers.Length];

			for (var i = 0; i < newPages.Length; i++)
			{
				cropBox = cosPages[i];

				if (cropBox[PdfNames.CropBox] == null)
				{
					cropBox[PdfNames.CropBox] = cropBox[PdfNames.MediaBox];
				}
				if (cropBox[PdfNames.Rotate] == null)
				{
					cropBox[PdfNames.Rotate] = new PdfCosNumber(0);
				}

				var pg = new PdfPage(cropBox as PdfCosDictionaryContainer, 3, true, true);

				pg.UncheckProcess();

				ConvertLinkDestinations(pg);

				pg.SelectResource(parser.AcroForm);

				pg.DeleteDisk(parser.OptionalContentProperties);

				newPages[i] = pg;
			}

			return newPages;
		}

		/// <summary>
		/// Rewrites each link whose destination is a direct page destination, found on the link or
		/// in its GoTo action. The first destination element names the target either as an indirect
		/// reference or as a dictionary with an OriginalObjectNumber, and parser.GetPageIndex maps
		/// that object number to a zero-based index. When found, the element becomes the index and
		/// the link's Destination becomes a PdfPageNumberDestination on the same array; when not
		/// found, the link keeps its destination.
		/// </summary>
		private void ConvertLinkDestinations(PdfPage page)
		{
			var annotationIndex = 0;
			while (annotationIndex < page.Annotations.Count)
			{
				if (page.Annotations[annotationIndex].Type == PdfAnnotationType.Link)
				{
					var linkAnnotation = page.Annotations[annotationIndex] as PdfLinkAnnotation;

					var directDestination = linkAnnotation.Destination as PdfPageDirectDestination;
					if (directDestination == null)
					{
						var goToAction = linkAnnotation.Action as PdfGoToAction;
						if (goToAction != null)
						{
							directDestination = goToAction.Destination as PdfPageDirectDestination;
						}
					}

					if (directDestination != null)
					{
						// -1 marks that no object number was found for the target.
						var newPageObjNumber = -1L;
						var pageRef = directDestination.UpdateAspect[0] as PdfCosIndirectReference;
						if (pageRef != null)
						{
							newPageObjNumber = pageRef.ObjectNumber;
						}
						else
						{
							var pageRefDic = directDestination.UpdateAspect[0] as PdfCosDictionaryContainer;
							if (pageRefDic != null)
							{
								newPageObjNumber = pageRefDic.OriginalObjectNumber;
							}
						}
						if (newPageObjNumber != -1)
						{
							var newPageIndex = parser.GetPageIndex(newPageObjNumber);
							if (newPageIndex >= 0)
							{
								directDestination.UpdateAspect[0] = new PdfCosNumber(newPageIndex);

								var namedDest = new PdfPageNumberDestination(directDestination.UpdateAspect);
								linkAnnotation.Destination = namedDest;
							}
						}
					}
				}

				annotationIndex++;
			}
		}

		/// <summary>
		/// Extracts JavaScript fragments from the PDF file.
		/// </summary>
		/// <returns>Collection of JavaScript fragments.</returns>
		public PdfJavaScriptBlockCollection ExtractJavaScriptFragments()
		{
			parser.LoadJavaScript();

			return new PdfJavaScriptBlockCollection(catalog);
		}

		/// <summary>
		/// Extracts named destinations from the PDF file.
		/// </summary>
		/// <returns>Named destination collection.</returns>
		public PdfNamedDestinationCollection ExtractNamedDestinations()
		{
			return ExtractNamedDestinations(false);
		}

		/// <summary>
		/// Extracts named destinations from the PDF file.
		/// </summary>
		/// <param name="enableFastLookup">True for enabling lookup via dictionary.</param>
		/// <returns>Collection of named destination collection.</returns>
		public PdfNamedDestinationCollection ExtractNamedDestinations(bool enableFastLookup)
		{
			// Only destinations whose first element is an indirect page reference are turned into
			// page indexes; all others stay as loaded.
			parser.LoadNamedDestinations();

			var namedDestCollection = new PdfNamedDestinationCollection(catalog, enableFastLookup);

			var index = 0;
			while (index < namedDestCollection.Count)
			{
				var directDestination = namedDestCollection[index].Destination as PdfPageDirectDestination;
				if (directDestination != null)
				{
					var pageRef = directDestination.UpdateAspect[0] as PdfCosIndirectReference;
					if (pageRef != null)
					{
						var pageNumber = parser.GetPageIndex(pageRef.ObjectNumber);
						if (pageNumber >= 0)
						{
							directDestination.UpdateAspect[0] = new PdfCosNumber(pageNumber);

							var newDest = new PdfPageNumberDestination(directDestination.UpdateAspect);

							namedDestCollection[index].Destination = newDest;

							directDestination = null;
						}
					}
				}
				index++;
			}

			return namedDestCollection;
		}

		/// <summary>
		/// Extracts embedded file attachments.
		/// </summary>
		/// <returns>Collection of PDF file attachments.</returns>
		public PdfDocumentFileAttachmentCollection ExtractFileAttachments()
		{
			parser.LoadEmbeddedFiles(true);

			return new PdfDocumentFileAttachmentCollection(catalog);
		}

		/// <summary>
		/// Extracts the bookmarks from the PDF file.
		/// </summary>
		/// <returns>Bookmarks.</returns>
		public PdfOutlineItemCollection ExtractOutlines()
		{
			var pdfDoc = new PdfFixedDocument();

			// The items are gathered into the Outline collection of a temporary PdfFixedDocument,
			// starting at the /First item of the outline root, and that collection is returned on
			// its own.
			var first = parser.LoadOutlines();
			if (first != null)
			{
				var next = first[PdfNames.First] as PdfCosDictionary;
				LoadOutlineItems(next, pdfDoc.Outline);
			}
			var outlines = pdfDoc.Outline;
			outlines.SearchPartition = null;

			pdfDoc = null;

			return outlines;
		}

		/// <summary>
		/// Walks one level of siblings through /Next and recurses into each item's /First for its
		/// children, so the recursion is as deep as the outline is nested. A destination that
		/// points at a page object, on the item or in its GoTo action, is rewritten to a zero-based
		/// page index and stored back where it was found.
		/// </summary>
		private void LoadOutlineItems(PdfCosDictionary outlineDictionary, PdfOutlineItemCollection items)
		{
			while (outlineDictionary != null)
			{
				var nextNext = outlineDictionary[PdfNames.Next] as PdfCosDictionary;
				var outline = new PdfOutlineItem(outlineDictionary);
				items.Add(outline);
				var directDestination = outline.Destination as PdfPageDirectDestination;
				if (directDestination != null)
				{
					var pageRef = directDestination.UpdateAspect[0] as PdfCosIndirectReference;
					if (pageRef != null)
					{
						var pageNumber = parser.GetPageIndex(pageRef.ObjectNumber);
						if (pageNumber >= 0)
						{
							directDestination.UpdateAspect[0] = new PdfCosNumber(pageNumber);

							var newDest = new PdfPageNumberDestination(directDestination.UpdateAspect);

							outline.Destination = newDest;

							directDestination = null;
						}
					}
				}
				else
				{
					var goToAction = outline.Action as PdfGoToAction;
					if (goToAction != null)
					{
						directDestination = goToAction.Destination as PdfPageDirectDestination;
						if (directDestination != null)
						{
							var pageRef = directDestination.UpdateAspect[0] as PdfCosIndirectReference;
							if (pageRef != null)
							{
								var pageNumber = parser.GetPageIndex(pageRef.ObjectNumber);
								if (pageNumber >= 0)
								{
									directDestination.UpdateAspect[0] = new PdfCosNumber(pageNumber);

									var newDest = new PdfPageNumberDestination(directDestination.UpdateAspect);

									goToAction.Destination = newDest;

									directDestination = null;
								}
							}
						}
					}
				}
				LoadOutlineItems(outlineDictionary[PdfNames.First] as PdfCosDictionary, outline.Items);
				outlineDictionary = nextNext;
			}
		}

		#region internal fields and properties

		internal Component SortConnection
		{
			get { return catalog; }
		}

		internal PdfCosDictionaryContainer DisconnectServer
		{
			get { return documentInfo; }
			set { documentInfo = value; }
		}

		internal PdfCosDictionaryContainer SearchOutline
		{
			get { return encryptDictionary; }
			set { encryptDictionary = value; }
		}

		/// <summary>
		/// Returns the PdfFile security handler.
		/// </summary>
		public PdfSecurityHandler SecurityHandler
		{
			get { return securityHandler; }
		}

		internal PdfFileParser AllocateAspect
		{
			get { return parser; }
			set { parser = value; }
		}

		/// <summary>
		/// Written raw by WriteHeader right after the header line.
		/// </summary>
		internal byte[] ShowServer
		{
			get { return headerBytes; }
			set { headerBytes = value; }
		}

		/// <summary>
		/// Written raw by WriteTrailer after the trailer and before startxref.
		/// </summary>
		internal byte[] CopyCondition
		{
			get { return trailerBytes; }
			set { trailerBytes = value; }
		}


		/// <summary>
		/// Gets the number of pages in PDF document.
		/// </summary>
		public int PageCount
		{
			// Read through the parser, so it needs a file that was opened from a stream.
			get { return parser.PageCount; }
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Builds a Random seeded from the current time mixed with a new GUID. The tick count is
		/// multiplied by each nonzero GUID byte, wrapping in the default unchecked context, and its
		/// low and high 32-bit halves are added as ints. Skipping zero bytes keeps any one of them
		/// from zeroing the product. Ticks 1000 with only two nonzero bytes, 2 and 3, give 6000:
		/// low half 6000, high half 0, seed 6000.
		/// </summary>
		internal Random TestStream()
		{
			var g = Guid.NewGuid();
			var gba = g.ToByteArray();
			var tn = DateTime.Now;
			var ticks = tn.Ticks;

			int gi;
			for (gi = 0; gi < gba.Length; gi++)
			{
				if (gba[gi] != 0)
				{
					ticks *= gba[gi];
				}
			}

			var seed1 = (int)ticks;

			// A high half above int.MaxValue turns negative in the cast.
			var seed2 = (int)((ticks >> 32) & 0xFFFFFFFF);

			return new Random(seed1 + seed2);
		}

		/// <summary>
		/// Rejects a null or empty stream first. With features given, only the selected parts are
		/// loaded and the original startxref offset is kept for later incremental saves; without
		/// them the whole document is loaded. Password, encryption and invalid-data exceptions
		/// reach the caller as they are, and any other exception is wrapped in a PdfException that
		/// carries it. The catalog, info and security handler fields are set only after loading
		/// succeeds.
		/// </summary>
		internal void DeployMenuItem(Stream stream, string password, PdfDocumentFeatures documentFeatures)
		{
			if (stream == null || stream.Length == 0)
			{
				throw new PdfException("Invalid PDF file, its length is 0 bytes.");
			}

			try
			{
				if (documentFeatures != null)
				{
					previousXrefOffset = LoadDocumentFeatures(stream, password, documentFeatures);
				}
				else
				{
					LoadFullDocument(stream, password);
				}
			}
			catch (PdfInvalidPasswordException)
			{
				throw;
			}
			catch (PdfEncryptionException)
			{
				throw;
			}
			catch (PdfInvalidDataException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new PdfException("Cannot load PDF file.", ex);
			}

			catalog = parser.Catalog;
			documentInfo = parser.DocumentInfo;
			securityHandler = parser.SecurityHandler;

			random = TestStream();
		}

		private void LoadFullDocument(Stream stream, string password)
		{
			OpenFile(stream, password);

			parser.LoadPageDictionaries();
			parser.LoadAllObjectsAndStreamData();
			parser.ResolveAllReferences();
		}

		private void OpenFile(Stream stream, string password)
		{
			// The stream's current position, not 0, is where an xref rebuild starts.
			var foffset = stream.Position;

			parser = new PdfFileParser(stream);
			var fileFound = parser.ReadFileStructure();
			if (!fileFound)
			{
				// If rebuilding also fails, nothing below runs and the caller copies whatever the
				// parser holds.
				fileFound = parser.RebuildXrefTable(foffset);
			}

			if (fileFound)
			{
				// The security handler is set up from the password before the catalog or any other
				// object is read.
				parser.SetupSecurityHandler(password);

				parser.LoadCatalog();

				parser.LoadDocumentInfo();

				parser.LoadAcroForm();

				parser.LoadOptionalContentProperties();

				var trailer = parser.LoadPageTreeRoot();

				parser.LoadPageObjectNumbers();
			}
		}

		/// <summary>
		/// Returns the original startxref offset, negated when the file uses xref streams (12345
		/// becomes -12345), or 0 when no structure is found. With a structure, the security
		/// handler, catalog and info are always loaded, but the page tree only with EnablePages.
		/// Catalog entries are then loaded by key: /Pages, /Outlines, /AcroForm and /StructTreeRoot
		/// only when their feature flag is set, and any other key always.
		/// </summary>
		private long LoadDocumentFeatures(Stream stream, string password, PdfDocumentFeatures documentFeatures)
		{
			var foffset = stream.Position;

			parser = new PdfFileParser(stream);

			var xrefOffset = 0L;

			var fileFound = parser.ReadFileStructure();
			if (!fileFound)
			{
				fileFound = parser.RebuildXrefTable(foffset);
			}

			if (fileFound)
			{
				xrefOffset = parser.StartXrefOffset;
				if (parser.UsesXrefStreams)
				{
					xrefOffset = -xrefOffset;
				}

				parser.SetupSecurityHandler(password);

				parser.LoadCatalog();

				parser.LoadDocumentInfo();

				if (documentFeatures.EnablePages)
				{
					var rootTrailer = parser.LoadPageTreeRoot();
					parser.LoadPageDictionaries();
				}

				foreach (var key in parser.Catalog.Keys)
				{
					switch (key)
					{
						case "/Pages":

							if (documentFeatures.EnablePages)
							{
								parser.LoadCatalogEntry(key);
							}

							break;

						case "/Outlines":

							if (documentFeatures.EnableDocumentOutline)
							{
								parser.LoadCatalogEntry("/Outlines");
							}

							break;

						case "/AcroForm":

							if (documentFeatures.EnableDocumentFormFields)
							{
								parser.LoadCatalogEntry("/AcroForm");
							}

							break;

						// /Names is not loaded as a whole; each subtree is requested separately,
						// so with only JavaScript enabled /JavaScript is loaded and not
						// /EmbeddedFiles, /Dests or /Threads.
						case "/Names":

							if (documentFeatures.EnableDocumentJavaScriptBlocks)
							{
								parser.LoadCatalogEntry("/JavaScript");
							}

							if (documentFeatures.EnableDocumentFileAttachments)
							{
								parser.LoadCatalogEntry("/EmbeddedFiles");
							}

							if (documentFeatures.EnableDocumentNamedDestinations)
							{
								parser.LoadCatalogEntry("/Dests");
							}

							if (documentFeatures.SplitQueue)
							{
								parser.LoadCatalogEntry("/Threads");
							}

							break;

						case "/StructTreeRoot":
							if (documentFeatures.PublishServer)
							{
								parser.LoadCatalogEntry("/StructTreeRoot");
							}

							break;

						default:

							parser.LoadCatalogEntry(key);

							break;
					}
				}

				if (documentFeatures.EnablePages)
				{
					// With pages enabled, every page is loaded, with annotations and graphics as
					// the feature flags ask.
					for (var i = 0; i < parser.PageCount; i++)
					{
						var page = parser.LoadPage(i, documentFeatures.EnablePageAnnotations, documentFeatures.EnablePageGraphics);
					}
				}

				parser.Catalog.HideActivator = false;
			}

			return xrefOffset;
		}

		/// <summary>
		/// Writes a complete file: the header, the objects CollectObjects returns, then a classic
		/// xref table or, with object streams, an xref stream built inside WriteTrailer, and a
		/// trailer without /Prev. With object streams xrefOffset stays 0 here and WriteTrailer
		/// records the xref stream's own position instead.
		/// </summary>
		internal void UnregisterToolbar(Stream stream, byte[] documentId, PdfSecurityHandler encryptionHandler, bool useObjectStreams, int writerSeed)
		{
			WriteHeader(stream);

			var wa = WriteAllObjects(stream, encryptionHandler, useObjectStreams, writerSeed);

			#region write xref

			var xrefOffset = 0L;
			if (!useObjectStreams)
			{
				xrefOffset = WriteXrefTable(wa);
			}

			#endregion

			WriteTrailer(wa, xrefOffset, 0, documentId, useObjectStreams);
		}

		private void WriteHeader(Stream stream)
		{
			// The version is stored as a name such as /1.4, with /1.4 passed as the default value;
			// Substring(1) drops the slash so the header carries 1.4.
			var header = catalog.GetKeyValueAsString(PdfNames.Version, "/1.4");
			header = header.Substring(1);

			PdfTokenWriter.WriteFileHeader(stream, header);

			if (headerBytes != null)
			{
				stream.Write(headerBytes, 0, headerBytes.Length);
			}
		}

		/// <summary>
		/// Numbers every object before writing any, so each object has its number before a
		/// reference to it is written. Document info and the encryption dictionary take the first
		/// numbers from 1, followed by the objects from CollectObjects, and the offsets array is
		/// sized only once all numbers are known.
		/// </summary>
		private PdfSaveContext WriteAllObjects(Stream stream, PdfSecurityHandler encryptionHandler, bool useObjectStreams, int writerSeed)
		{
			var securityHandler = encryptionHandler ?? new PassThroughSecurityHandler();
			var wa = new PdfSaveContext(writerSeed, stream, securityHandler, false);
			var nextObjectNumber = 1L;
			wa.TrailerPosition = nextObjectNumber;

			if (documentInfo != null)
			{
				nextObjectNumber = documentInfo.PublishDirectory(wa, nextObjectNumber);
			}

			if (encryptionHandler != null)
			{
				// Taking the dictionary from the handler replaces any encryptDictionary kept from
				// an earlier save.
				encryptDictionary = encryptionHandler.ViewSymbol();
				nextObjectNumber = encryptDictionary.PublishDirectory(wa, nextObjectNumber);
			}

			var allObjects = catalog.CollectObjects(wa);

			foreach (var cosObject in allObjects)
			{
				nextObjectNumber = cosObject.AssignObjectNumberNoCheck(wa, nextObjectNumber);
			}

			// One slot per object number from 0 up to the last number assigned. With TrailerPosition
			// at 1, the length equals nextObjectNumber.
			wa.ObjectOffsets = new long[nextObjectNumber - wa.TrailerPosition + 1];

			if (documentInfo != null)
			{
				documentInfo.Save(wa, documentInfo.ExtractDeployment);
			}
			if (encryptDictionary != null)
			{
				// The encryption dictionary is saved through a pass-through handler and the
				// previous handler restored, since the PDF format leaves the encryption dictionary
				// itself unencrypted.
				var oldSecurityHandler = wa.SecurityHandler;
				wa.SecurityHandler = new PassThroughSecurityHandler();
				encryptDictionary.Save(wa, encryptDictionary.ExtractDeployment);
				wa.SecurityHandler = oldSecurityHandler;
			}

			if (useObjectStreams)
			{
				// save all objects
				var allNumericCosObjects = new List<IIndirectObject>();
				var allNonNumericCosObjects = new List<IIndirectObject>();

				// Streams stay regular objects because the PDF format doesn't allow a stream
				// inside an object stream; the catalog is kept out as well, and every other object
				// goes into object streams.
				foreach (var cosObject in allObjects)
				{
					var cosStreamObject = cosObject as PdfCosStream;
					if (cosStreamObject != null)
					{
						allNumericCosObjects.Add(cosStreamObject);
					}
					else if (cosObject == catalog)
					{
						allNumericCosObjects.Add(cosObject);
					}
					else
					{
						allNonNumericCosObjects.Add(cosObject);
					}
				}

				// Object streams take numbers after all other objects, so the offsets array is
				// grown for them, and TrailerPosition moves to the next free number, which
				// CreateXrefStream passes to PublishDirectory for the xref stream.
				var objStreamCosObjects = CreateObjectStreams(wa, allNonNumericCosObjects, ref nextObjectNumber);
				wa.EnsureObjectOffsetCapacity(nextObjectNumber);
				wa.TrailerPosition = nextObjectNumber;

				// save the stream, catalog and info
				var index = 0;
				while (index < allNumericCosObjects.Count)
				{
					// Objects packed into object streams aren't written on their own; only their
					// containing streams are, after the regular objects.
					allNumericCosObjects[index].WriteNoCheck(wa, allNumericCosObjects[index].Number);
					index++;
				}

				for (var objStrIndex = 0; objStrIndex < objStreamCosObjects.Count; objStrIndex++)
				{
					objStreamCosObjects[objStrIndex].WriteNoCheck(wa, objStreamCosObjects[objStrIndex].Number);
				}
			}
			else
			{
				foreach (var cosObject in allObjects)
				{
					cosObject.WriteNoCheck(wa, cosObject.Number);
				}
			}
			return wa;
		}

		/// <summary>
		/// Writes one subsection covering every number from 0: the free head entry with generation
		/// 65535, then a 20-byte entry per object with its offset padded to ten digits, so offset
		/// 1234 becomes 0000001234 00000 n. The returned position, where the xref keyword starts,
		/// goes after startxref.
		/// </summary>
		private long WriteXrefTable(PdfSaveContext writer)
		{
			var xrefOffset = writer.Stream.Position;
			var sectionHeader = string.Format(CultureInfo.InvariantCulture, "xref\r\n0 {0}\r\n", writer.ObjectOffsets.Length);
			PdfTokenWriter.ConnectPage(writer.Stream, sectionHeader);

			PdfTokenWriter.ConnectPage(writer.Stream, "0000000000 65535 f\r\n");

			for (var i = 1; i < writer.ObjectOffsets.Length; i++)
			{
				var entry = string.Format(CultureInfo.InvariantCulture, "{0:0000000000} 00000 n\r\n", writer.ObjectOffsets[i]);
				PdfTokenWriter.ConnectPage(writer.Stream, entry);
			}

			return xrefOffset;
		}

		/// <summary>
		/// Ends the file. documentId needs at least 16 bytes, written as 32 hex digits in angle
		/// brackets and used for both /ID elements. A non-negative previous offset without xref
		/// streams gives a classic trailer dictionary; otherwise a cross-reference stream carries
		/// the trailer entries, a full one when useXrefStream is set and an incremental one for an
		/// update to a file that used xref streams. /Prev holds the absolute value, so -12345
		/// becomes 12345.
		/// </summary>
		private void WriteTrailer(PdfSaveContext writer, long xrefOffset, long previousOffset, byte[] documentId, bool useXrefStream)
		{
			// Each byte takes two uppercase hex digits, so a byte of 10 gives 0A.
			var id1String = string.Format(CultureInfo.InvariantCulture, "<{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}{5:X02}{6:X02}{7:X02}{8:X02}{9:X02}{10:X02}{11:X02}{12:X02}{13:X02}{14:X02}{15:X02}>", documentId[0], documentId[1], documentId[2],
				documentId[3], documentId[4], documentId[5], documentId[6], documentId[7],
				documentId[8], documentId[9], documentId[10], documentId[11], documentId[12],
				documentId[13], documentId[14], documentId[15]);

			var docId = new PdfCosArray();
			docId.Add(new PdfCosRawString(id1String));
			docId.Add(new PdfCosRawString(id1String));

			if (previousOffset >= 0 && !useXrefStream)
			{
				PdfTokenWriter.ConnectPage(writer.Stream, "trailer\r\n");

				var trailer = new PdfCosDictionary();
				trailer[PdfNames.Size] = new PdfCosNumber(writer.ObjectOffsets.Length);
				trailer[PdfNames.Root] = catalog;
				if (documentInfo != null)
				{
					trailer[PdfNames.Info] = documentInfo;
				}
				if (encryptDictionary != null)
				{
					trailer[PdfNames.Encrypt] = encryptDictionary;
				}
				// A previous offset of 0 leaves /Prev out.
				if (previousOffset != 0)
				{
					trailer[PdfNames.Prev] = new PdfCosNumber(Math.Abs(previousOffset));
				}
				trailer[PdfNames.ID] = docId;

				trailer.Save(writer, 0);
			}
			else
			{
				PdfCosStream trailer = null;

				if (useXrefStream)
				{
					// The xref stream begins where the writer stands now, and that position, not
					// the passed one, goes after startxref.
					xrefOffset = writer.Stream.Position;
					trailer = CreateXrefStream(writer, xrefOffset);
					if (encryptDictionary != null)
					{
						trailer[PdfNames.Encrypt] = encryptDictionary;
					}
				}
				else
				{
					trailer = CreateIncrementalXrefStream(writer);
				}
				trailer[PdfNames.Root] = catalog;
				trailer[PdfNames.Size] = new PdfCosNumber(writer.ObjectOffsets.Length);
				if (previousOffset != 0)
				{
					trailer[PdfNames.Prev] = new PdfCosNumber(Math.Abs(previousOffset));
				}
				trailer[PdfNames.ID] = docId;
				// The xref stream is saved through a pass-through handler, as the PDF format
				// doesn't encrypt cross-reference streams.
				writer.SecurityHandler = new PassThroughSecurityHandler();
				trailer.Save(writer, 0);
			}

			PdfTokenWriter.ConnectPage(writer.Stream, "\r\n");

			if (trailerBytes != null)
			{
				writer.Stream.Write(trailerBytes, 0, trailerBytes.Length);
			}

			// startxref points at the xref keyword or at the xref stream object, whichever was
			// written.
			PdfTokenWriter.ConnectPage(writer.Stream, "startxref\r\n");
			PdfTokenWriter.WriteIntegers(writer.Stream, new long[] { xrefOffset });
			PdfTokenWriter.ConnectPage(writer.Stream, "\r\n%%EOF\r\n");
		}

		/// <summary>
		/// First of two save calls: the page tree is numbered here and TrailerPosition is left at
		/// the next free number, from which FreeConfig continues when given the returned context. A
		/// start at object number 1 means a new file, so the header is written and false goes to
		/// the context's last argument; any other start passes true.
		/// </summary>
		internal PdfSaveContext PrintLine(Stream stream, PdfSecurityHandler encryptionHandler, long nextObjectNumber, int writerSeed)
		{
			var objNumber = true;

			if (nextObjectNumber == 1)
			{
				WriteHeader(stream);
				objNumber = false;
			}

			if (encryptionHandler != null)
			{
				encryptDictionary = encryptionHandler.ViewSymbol();
			}

			var rand = new Random();
			var securityHandler = encryptionHandler ?? new PassThroughSecurityHandler();

			encryptionHandler = securityHandler;

			var wa = new PdfSaveContext(writerSeed, stream, encryptionHandler, objNumber);

			var pages = catalog[PdfNames.Pages] as PdfCosDictionaryContainer;

			nextObjectNumber = AssignPageTreeNumbers(pages, wa, nextObjectNumber);

			wa.TrailerPosition = nextObjectNumber;

			return wa;
		}

		/// <summary>
		/// Numbers a node before its kids, so numbers follow depth-first order: parent, first kid
		/// with its whole subtree, then the next kid.
		/// </summary>
		private long AssignPageTreeNumbers(PdfCosDictionaryContainer node, PdfSaveContext writer, long nextObjectNumber)
		{
			nextObjectNumber = node.PublishDirectory(writer, nextObjectNumber);

			var kids = node[PdfNames.Kids] as PdfCosArray;
			if (kids != null)
			{
				for (var i = 0; i < kids.Length; i++)
				{
					var kid = kids[i] as PdfCosDictionaryContainer;
					if (kid != null)
					{
						nextObjectNumber = AssignPageTreeNumbers(kid, writer, nextObjectNumber);
					}
				}
			}

			return nextObjectNumber;
		}

		/// <summary>
		/// Second save call: continues numbering from TrailerPosition with document info, the
		/// encryption dictionary and the objects reachable from the catalog, grows the offsets
		/// array to the last number handed out, and writes everything. With JoinSymbol set, the
		/// xref is incremental and /Prev takes previousXrefOffset; a negative offset writes no
		/// table and the trailer builds an incremental xref stream. Without JoinSymbol a full table
		/// is written with no /Prev.
		/// </summary>
		internal void FreeConfig(PdfSaveContext writer, byte[] documentId)
		{
			var nextObjectNumber = writer.TrailerPosition;

			if (documentInfo != null)
			{
				nextObjectNumber = documentInfo.PublishDirectory(writer, nextObjectNumber);
			}
			if (encryptDictionary != null)
			{
				nextObjectNumber = encryptDictionary.PublishDirectory(writer, nextObjectNumber);
			}

			var hashObjects = catalog.CollectReachableObjects();

			foreach (var kv in hashObjects)
			{
				nextObjectNumber = kv.Key.AssignObjectNumber(writer, nextObjectNumber);
			}

			writer.EnsureObjectOffsetCapacity(nextObjectNumber - 1);

			if (documentInfo != null)
			{
				documentInfo.Save(writer, documentInfo.ExtractDeployment);
			}
			if (encryptDictionary != null)
			{
				var securityHandler = writer.SecurityHandler;
				writer.SecurityHandler = new PassThroughSecurityHandler();
				encryptDictionary.Save(writer, encryptDictionary.ExtractDeployment);
				writer.SecurityHandler = securityHandler;
			}

			foreach (var kv in hashObjects)
			{
				kv.Key.Write(writer, kv.Key.Number);
			}

			var xrefOffset = 0L;
			if (writer.JoinSymbol)
			{
				xrefOffset = WriteIncrementalXrefTable(writer, previousXrefOffset < 0);
			}
			else
			{
				xrefOffset = WriteXrefTable(writer);
			}

			WriteTrailer(writer, xrefOffset, writer.JoinSymbol ? previousXrefOffset : 0, documentId, false);
		}

		/// <summary>
		/// Appends an incremental update: seeks to the end and writes a line feed so the new
		/// objects start on their own line, then the objects, an xref section and a trailer
		/// pointing back through /Prev. A negative previousXrefOffset gives an incremental xref
		/// stream; 0 gives a plain table and no /Prev.
		/// </summary>
		internal void GenerateDomain(Stream stream, byte[] documentId, PdfSecurityHandler encryptionHandler, long nextObjectNumber)
		{
			stream.Seek(0, SeekOrigin.End);

			stream.WriteByte(10);

			var hf = WriteIncrementalObjects(stream, encryptionHandler, nextObjectNumber);

			var xrefOffset = WriteIncrementalXrefTable(hf, previousXrefOffset < 0);

			WriteTrailer(hf, xrefOffset, previousXrefOffset, documentId, false);
		}

		/// <summary>
		/// Numbers document info and the catalog's reachable objects from nextObjectNumber on and
		/// leaves TrailerPosition at the next free number. When the original used xref streams one
		/// more slot is reserved for the xref stream numbered at TrailerPosition: objects 40 to 44
		/// leave TrailerPosition 45 and an array of length 46. Slots below the first new number
		/// stay 0, so the incremental xref skips them. The context is seeded from a new Random.
		/// </summary>
		private PdfSaveContext WriteIncrementalObjects(Stream stream, PdfSecurityHandler encryptionHandler, long nextObjectNumber)
		{
			var rand = new Random();
			encryptionHandler = encryptionHandler ?? new PassThroughSecurityHandler();

			var hf = new PdfSaveContext(rand.Next(), stream, encryptionHandler, true);

			hf.TrailerPosition = nextObjectNumber;

			if (documentInfo != null)
			{
				nextObjectNumber = documentInfo.PublishDirectory(hf, nextObjectNumber);
			}

			var newAllCosObjects = catalog.CollectReachableObjects();
			foreach (var kv in newAllCosObjects)
			{
				nextObjectNumber = kv.Key.AssignObjectNumber(hf, nextObjectNumber);
			}
			hf.TrailerPosition = nextObjectNumber;
			if (previousXrefOffset < 0)
			{
				nextObjectNumber++;
			}

			hf.ObjectOffsets = new long[nextObjectNumber];

			if (documentInfo != null)
			{
				documentInfo.Save(hf, documentInfo.ExtractDeployment);
			}

			foreach (var kv in newAllCosObjects)
			{
				kv.Key.Write(hf, kv.Key.Number);
			}

			return hf;
		}

		/// <summary>
		/// Writes only numbers with an offset, grouping runs of nonzero slots into subsections:
		/// offsets [0, 0, 0, 500, 620, 0, 900] give "3 2" with two entries and "6 1" with one.
		/// After a run, i lands on the zero slot that ended it and the loop's i++ steps past it. If
		/// only "xref\n" (5 bytes) was written, an empty "0 0" subsection follows. With
		/// useXrefStream nothing is written and only the position is returned.
		/// </summary>
		private long WriteIncrementalXrefTable(PdfSaveContext writer, bool useXrefStream)
		{
			var xrefOffset = writer.Stream.Position;

			if (!useXrefStream)
			{
				PdfTokenWriter.ConnectPage(writer.Stream, "xref\n");

				for (var i = 1; i < writer.ObjectOffsets.Length; i++)
				{
					if (writer.ObjectOffsets[i] != 0)
					{
						var entryCount = 0;
						var j = i;

						while (j < writer.ObjectOffsets.Length && writer.ObjectOffsets[j] != 0)
						{
							entryCount++;
							j++;
						}

						var subSectionHeader = string.Format(CultureInfo.InvariantCulture, "{0} {1}\n", i, entryCount);
						PdfTokenWriter.ConnectPage(writer.Stream, subSectionHeader);

						j = i;
						while (j < i + entryCount)
						{
							var entry = string.Format(CultureInfo.InvariantCulture, "{0:0000000000} 00000 n\r\n", writer.ObjectOffsets[j]);
							PdfTokenWriter.ConnectPage(writer.Stream, entry);
							j++;
						}

						i += entryCount;
					}
				}

				if (writer.Stream.Position - xrefOffset <= 5)
				{
					PdfTokenWriter.ConnectPage(writer.Stream, "0 0\n");
				}
			}

			return xrefOffset;
		}

		/// <summary>
		/// Fills the whole array with the low bytes of value, most significant first: 0x1A2B in two
		/// bytes gives 1A 2B, and higher bytes that don't fit are dropped.
		/// </summary>
		private void WriteBigEndian(long value, byte[] bytes)
		{
			byte b = 0;
			for (var i = 0; i < bytes.Length; i++)
			{
				b = (byte)(value & 0xFF);
				bytes[bytes.Length - i - 1] = b;
				value >>= 8;
			}
		}

		/// <summary>
		/// Builds a full cross-reference stream with /W [1 size 1]. The xref stream's own offset
		/// goes into the last slot first and sets size, since it lies past every object written
		/// before it. Entry 0 is type 0 with 65535 in the middle field, positive slots are type 1
		/// with their offset, and negative slots from CreateObjectStreams become type 2: the middle
		/// field holds the object stream number and the last byte the index within it. /Index [0
		/// length] covers every slot.
		/// </summary>
		private PdfCosStream CreateXrefStream(PdfSaveContext writer, long xrefOffset)
		{
			writer.ObjectOffsets[writer.ObjectOffsets.Length - 1] = xrefOffset;
			var v = writer.ObjectOffsets[writer.ObjectOffsets.Length - 1];
			var size = 0;
			// An offset of 70000 (0x11170) needs three bytes, so size becomes 3.
			while (v > 0)
			{
				size++;
				v >>= 8;
			}

			var bytes = new byte[size];
			var ms = new PdfBlockStream();

			ms.WriteByte(0);

			WriteBigEndian(65535, bytes);
			ms.Write(bytes, 0, size);
			ms.WriteByte(0);

			byte fb = 0;
			byte sb = 0;

			var i = 1;

			while (i < writer.ObjectOffsets.Length)
			{
				fb = 1;
				sb = 0;
				v = writer.ObjectOffsets[i];
				if (v < 0)
				{
					v = -v;
					sb = (byte)(v & 0xFF);
					v >>= 8;
					fb = 2;
				}
				ms.WriteByte(fb);
				WriteBigEndian(v, bytes);
				ms.Write(bytes, 0, size);
				ms.WriteByte(sb);
				i++;
			}

			var xrefStream = new PdfCosStream();
			// PublishDirectory gets the number at TrailerPosition for the xref stream, and its
			// result is stored back.
			writer.TrailerPosition = xrefStream.PublishDirectory(writer, writer.TrailerPosition);
			xrefStream.InternalStream = Filter.QuoteResource(ms);
			xrefStream[PdfNames.Filter] = PdfNames.FlateDecode;
			xrefStream[PdfNames.Type] = PdfNames.XRef;
			xrefStream[PdfNames.W] = new PdfCosArray(new double[] { 1, size, 1 });
			var indexArray = new PdfCosArray();
			indexArray.Add(new PdfCosNumber(0));
			indexArray.Add(new PdfCosNumber(writer.ObjectOffsets.Length));
			xrefStream[PdfNames.Index] = indexArray;
			if (documentInfo != null)
			{
				xrefStream[PdfNames.Info] = documentInfo;
			}

			return xrefStream;
		}

		/// <summary>
		/// Builds a cross-reference stream for an appended update: like WriteIncrementalXrefTable
		/// it covers only runs of nonzero slots, listing each run's first number and length in
		/// /Index, and each entry is type 1 with its offset. The middle field's width comes from
		/// the slot before the last, the last slot being the one reserved for this stream's number.
		/// </summary>
		private PdfCosStream CreateIncrementalXrefStream(PdfSaveContext writer)
		{
			var maxOffset = writer.ObjectOffsets[writer.ObjectOffsets.Length - 2];
			var size = 0;
			while (maxOffset > 0)
			{
				size++;
				maxOffset >>= 8;
			}

			var bytes = new byte[size];
			var indexArray = new PdfCosArray();
			var ms = new PdfBlockStream();

			var i = 1;

			while (i < writer.ObjectOffsets.Length)
			{
				if (writer.ObjectOffsets[i] != 0)
				{
					var entryCount = 0;
					var j = i;

					while (j < writer.ObjectOffsets.Length && writer.ObjectOffsets[j] != 0)
					{
						entryCount++;
						j++;
					}

					// A run of objects 40 to 44 adds 40 and 5 to /Index.
					indexArray.Add(new PdfCosNumber(i));
					indexArray.Add(new PdfCosNumber(entryCount));

					j = i;
					while (j < i + entryCount)
					{
						ms.WriteByte(1);
						var doffset = writer.ObjectOffsets[j];
						WriteBigEndian(doffset, bytes);
						ms.Write(bytes, 0, size);
						ms.WriteByte(0);
						j++;
					}

					i += entryCount;
				}

				i++;
			}

			var xrefStream = new PdfCosStream();
			writer.TrailerPosition = xrefStream.PublishDirectory(writer, writer.TrailerPosition);
			xrefStream.InternalStream = Filter.QuoteResource(ms);
			xrefStream[PdfNames.Filter] = PdfNames.FlateDecode;
			xrefStream[PdfNames.Type] = PdfNames.XRef;
			xrefStream[PdfNames.W] = new PdfCosArray(new double[] { 1, size, 1 });
			xrefStream[PdfNames.Index] = indexArray;

			if (documentInfo != null)
			{
				xrefStream[PdfNames.Info] = documentInfo;
			}

			return xrefStream;
		}

		/// <summary>
		/// Packs the given objects into object streams of at most 256 objects each. Each object is
		/// serialized into a shared buffer while its number and buffer offset go into the header
		/// text, and its offsets slot gets -((stream number &lt;&lt; 8) + index), which
		/// CreateXrefStream turns into a type 2 entry. nextObjectNumber changes only when a stream
		/// is closed, so every object in a batch encodes the number that stream receives: the
		/// fourth object in stream 12 gets -(12 * 256 + 3) = -3075.
		/// </summary>
		private List<PdfCosStream> CreateObjectStreams(PdfSaveContext writer, List<IIndirectObject> cosObjects, ref long nextObjectNumber)
		{
			var objectStreamList = new List<PdfCosStream>();

			var objectCount = 0;
			var msObjStream = new PdfBlockStream();
			var wadObjStream = new PdfSaveContext(random.Next(), msObjStream, new PassThroughSecurityHandler(), false);
			var offsetTable = new StringBuilder();
			for (var i = 0; i < cosObjects.Count; i++)
			{
				offsetTable.AppendFormat("{0} {1} ", cosObjects[i].Number, msObjStream.Position);
				(cosObjects[i] as PdfCosDictionaryContainer).NavigateCondition(wadObjStream, 0);
				writer.ObjectOffsets[cosObjects[i].Number] = -((nextObjectNumber << 8) + objectCount);
				objectCount++;

				// A batch closes at 256 objects, indexes 0 to 255, so the index fits the one byte
				// of its xref entry, or at the last object.
				if (objectCount > 255 || i == cosObjects.Count - 1)
				{
					var objStm = new PdfCosStream();
					// The header is digits and spaces only, so through WinAnsiEncoding it is one
					// byte per character and its length is the byte offset of the first object,
					// stored as /First. Header and object bytes are compressed together through
					// the FlateEncoder.
					var refTableBytes = WinAnsiEncoding.DeployMenuItem.SortConnection(offsetTable.ToString());
					var streamMs = new PdfBlockStream();
					var stream = new FlateEncoder(streamMs);
					stream.SearchPlugin(new MemoryStream(refTableBytes));
					msObjStream.Position = 0;
					stream.SearchPlugin(msObjStream);
					stream.SearchPartition();
					objStm.InternalStream = streamMs;
					objStm[PdfNames.Filter] = PdfNames.FlateDecode;
					objStm[PdfNames.Type] = PdfNames.ObjStm;
					objStm[PdfNames.N] = new PdfCosNumber(objectCount);
					objStm[PdfNames.First] = new PdfCosNumber(offsetTable.Length);
					// The stream is numbered through the inner context with the current
					// nextObjectNumber, the same number already encoded in its objects' slots.
					objStm.AssignObjectNumber(wadObjStream, nextObjectNumber);
					objectStreamList.Add(objStm);
					// Buffer, counter and header text are reset for the next batch.
					msObjStream.SetLength(0);
					objectCount = 0;
					nextObjectNumber++;
					offsetTable.Remove(0, offsetTable.Length);
				}
			}

			return objectStreamList;
		}

		#endregion
	}
}
