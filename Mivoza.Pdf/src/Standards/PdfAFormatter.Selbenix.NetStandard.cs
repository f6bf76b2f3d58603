/*
 * Checks a fixed PDF document's object tree against PDF/A rules and collects every violation as a
 * PdfAException. When none are found, it stamps the XMP metadata with the target format and writes
 * the document. The static Save methods build a formatter, run ValidateDocument on the catalog,
 * and throw one PdfAAggregateException if the error list is not empty; otherwise they call
 * ApplyMetadata and save. ValidateDocument runs the catalog-level checks first, then
 * ReadOutputIntents, then walks the page tree, so the page, annotation, color space and shading
 * checks can read the hasRgbProfile and hasCmykProfile flags. Resource checks recurse through
 * XObjects and tiling patterns, and visitedXObjects keeps a shared XObject from being checked
 * twice in one run.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Represents a PDF/A formatter. The class, while being called, verifies and formats the document to conform to the specified PDF/A standard.
    /// </summary>
    public class PdfAFormatter : PdfStandardFormatter
    {
        /// <summary>
        /// Keyed by XObject stream instance; only presence is tested, the stored bool is never
        /// read. ValidateXObjects fills it and ValidateDocument empties it at the start of each
        /// run.
        /// </summary>
        private Dictionary<PdfCosDictionary, bool> visitedXObjects;
		private PdfAFormat pdfAFormat;
		/// <summary>
		/// Family name put into error messages, set once by the constructor. The conformance letter
		/// is not part of it, so PdfA2a, PdfA2b and PdfA2u all produce "PDF/A-2" in their messages.
		/// </summary>
		private string pdfAName;
		/// <summary>
		/// Shared accumulator appended to by every validation method; nothing here throws per rule.
		/// PrepareDocument clears it before a run, and the static Save uses a fresh formatter, so
		/// each run reports only its own document.
		/// </summary>
		private List<PdfAException> errors;
        /// <summary>
        /// Both profile flags describe the document currently being validated and start false.
        /// ReadOutputIntents sets them, and the page content, annotation color, color space and
        /// shading checks read them, so those checks are only meaningful after ReadOutputIntents
        /// has run.
        /// </summary>
        private bool hasRgbProfile;
        private bool hasCmykProfile;

		/// <summary>
		/// Private parameterless constructor disables the use of the default constructor for the PdfAFormatter class.
		/// </summary>
		private PdfAFormatter()
		{
			// The list is created here so the public constructor, which chains to this one with
			// this(), always starts with an empty error list.
			errors = new List<PdfAException>();
		}

        /// <summary>
        /// Initializes a new instance of PdfAFormatter class with the specified PDF/A standard.
        /// </summary>
        /// <param name="format">The PDF/A standard to which the document should be formatted.</param>
		public PdfAFormatter(PdfAFormat format) : this()
        {
            pdfAFormat = format;

            // Maps the enum to the family name used in messages. For example, PdfA3u gives
            // "PDF/A-3"; any value not listed falls to the generic "PDF/A".
            switch (format)
            {
                case PdfAFormat.PdfA1b:
                    pdfAName = "PDF/A-1";
                    break;
                case PdfAFormat.PdfA2a:
                case PdfAFormat.PdfA2b:
                case PdfAFormat.PdfA2u:
                    pdfAName = "PDF/A-2";
                    break;
                case PdfAFormat.PdfA3a:
                case PdfAFormat.PdfA3b:
                case PdfAFormat.PdfA3u:
                    pdfAName = "PDF/A-3";
                    break;
                default:
                    pdfAName = "PDF/A";
                    break;
            }

            visitedXObjects = new Dictionary<PdfCosDictionary, bool>();
        }

        /// <summary>
        /// Saves the specified document in the specified file as PDF/A file conforming to the PDF/A standard.
        /// </summary>
        /// <param name="document">The document to save.</param>
        /// <param name="fileName">The file name of the file into which the document should be saved.</param>
        /// <param name="format">The PDF/A standard to which the document should be formatted.</param>
        public static void Save(PdfFixedDocument document, string fileName, PdfAFormat format)
        {
            // FileMode.Create creates or truncates the file before validation runs, so the file
            // already exists if Save throws. The using block still disposes the stream when that
            // exception propagates.
            using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
            {
                Save(document, fileStream, format);
                fileStream.Flush();
                fileStream.Close();
            }
        }

        /// <summary>
        /// Saves the specified document in the specified stream as PDF/A file conforming to the PDF/A standard.
        /// </summary>
        /// <param name="document">The document to save.</param>
        /// <param name="stream">The stream into which the document should be saved.</param>
        /// <param name="format">The PDF/A standard to which the document should be formatted.</param>
        public static void Save(PdfFixedDocument document, System.IO.Stream stream, PdfAFormat format)
        {
            // The value obtained here is handed to SplitStore before validation and assigned to
            // ToggleSelection just before writing. Keep that order when changing this method.
            var value = document.ExtractDeployment.TestStream().Next();
            var formatter = new PdfAFormatter(format);

            document.SplitStore(value);

            // This path always passes true for checkFontEmbedding, so TrueType and CIDFontType2
            // fonts without an embedded FontFile2 are always reported here.
            formatter.ValidateDocument(document.CosDictionary, true);

			// The exception carries the whole list of collected errors. Throwing here skips
			// ApplyMetadata and document.Save, so nothing is written to the stream for a document
			// that fails.
			if (formatter.errors.Count > 0)
			{
				throw new PdfAAggregateException(PdfAError.InvalidPdfADocument, "One or more errors have occured.", formatter.errors);
			}

			// Metadata is stamped only after validation succeeds, so ValidateMetadata sees the
			// catalog's /Metadata entry as it was before this call.
			formatter.ApplyMetadata(document);

            document.ToggleSelection = value;
            document.Save(stream);
        }

        /// <summary>
        /// Validates without stamping metadata or writing. Errors are cleared first so a reused
        /// instance does not repeat the previous document's errors, and the caller decides whether
        /// TrueType embedding is enforced.
        /// </summary>
        internal override void PrepareDocument(PdfFixedDocument document, bool checkFontEmbedding)
        {
            errors.Clear();
            ValidateDocument(document.CosDictionary, checkFontEmbedding);
            if (errors.Count > 0)
            {
                throw new PdfAAggregateException(PdfAError.InvalidPdfADocument, "One or more errors have occured.", errors);
            }
        }

        internal override void ApplyMetadata(PdfFixedDocument document)
        {
            // PublishServer is set for every format. The switch below then sets ChangePlugin to
            // the part number and JoinSymbol to the letter; for example, PdfA2u gives "2" and "U".
            document.XmpMetadata.PublishServer = true;

            // A format value with no case here leaves ChangePlugin and JoinSymbol as they were,
            // while PublishServer is still set above.
            switch (this.pdfAFormat)
            {
                case PdfAFormat.PdfA1b:
                    document.XmpMetadata.ChangePlugin = "1";
                    document.XmpMetadata.JoinSymbol = "B";
                    break;
                case PdfAFormat.PdfA2a:
                    document.XmpMetadata.ChangePlugin = "2";
                    document.XmpMetadata.JoinSymbol = "A";
                    break;
                case PdfAFormat.PdfA2b:
                    document.XmpMetadata.ChangePlugin = "2";
                    document.XmpMetadata.JoinSymbol = "B";
                    break;
                case PdfAFormat.PdfA2u:
                    document.XmpMetadata.ChangePlugin = "2";
                    document.XmpMetadata.JoinSymbol = "U";
                    break;
                case PdfAFormat.PdfA3a:
                    document.XmpMetadata.ChangePlugin = "3";
                    document.XmpMetadata.JoinSymbol = "A";
                    break;
                case PdfAFormat.PdfA3b:
                    document.XmpMetadata.ChangePlugin = "3";
                    document.XmpMetadata.JoinSymbol = "B";
                    break;
                case PdfAFormat.PdfA3u:
                    document.XmpMetadata.ChangePlugin = "3";
                    document.XmpMetadata.JoinSymbol = "U";
                    break;
            }
        }

        private void ValidateDocument(PdfCosDictionary catalog, bool checkFontEmbedding)
        {
            // The visited set is emptied before each run, so a formatter reused through PrepareDocument
            // checks every XObject again instead of skipping ones seen in an earlier document.
            this.visitedXObjects.Clear();

            // Attachments and optional content are checked only for PdfA1b; the PDF/A-2 and
            // PDF/A-3 formats skip both checks.
            if (this.pdfAFormat == PdfAFormat.PdfA1b)
            {
                ValidateAttachments(catalog, pdfAName);
            }

            if (this.pdfAFormat == PdfAFormat.PdfA1b)
            {
                ValidateOptionalContent(catalog, pdfAName);
            }

            // The action, metadata and AcroForm checks run for every format, and each appends to
            // the error list without stopping the run.
            ValidateDocumentActions(catalog, pdfAName);

            ValidateMetadata(catalog, pdfAName);

            ValidateAcroForm(catalog, pdfAName);

            // This must stay before ValidatePages, because the page, annotation, color space and
            // shading checks read the profile flags it sets.
            ReadOutputIntents(catalog);

            ValidatePages(catalog, checkFontEmbedding, this.pdfAFormat, pdfAName);
        }

        private void ValidateAttachments(PdfCosDictionary catalog, string formatName)
        {
            // Only an /EmbeddedFiles entry that is a dictionary inside a /Names dictionary is
            // reported; an /EmbeddedFiles entry of any other type is not flagged.
            var names = catalog[PdfNames.Names] as PdfCosDictionary;

            if (names != null)
            {
                if (names[PdfNames.EmbeddedFiles] is PdfCosDictionary)
                {
                    errors.Add(new PdfAException(PdfAError.DocumentAttachmentsAreNotAllowed, "Document: File attachments are not allowed in a " + formatName + " document."));
                }
            }
        }

        private void ValidateOptionalContent(PdfCosDictionary catalog, string formatName)
        {
            if (catalog[PdfNames.OCProperties] is PdfCosDictionary)
            {
                errors.Add(new PdfAException(PdfAError.OptionalContentIsNotAllowed, "Document: Optional content is not allowed in a " + formatName + " document."));
            }
        }

        private void ValidateDocumentActions(PdfCosDictionary catalog, string formatName)
        {
            // Any additional-actions dictionary on the catalog is an error, whatever it contains.
            if (catalog[PdfNames.AA] is PdfCosDictionary)
            {
                errors.Add(new PdfAException(PdfAError.DocumentAdditionalActionsAreNotAllowed, "Document: Document additional actions are not allowed in a " + formatName + " document."));
            }

            // The open action is inspected only when it is a dictionary, so an array destination
            // passes. For example, /S /JavaScript is reported, while /S /GoTo passes.
            var openAction = catalog[PdfNames.OpenAction] as PdfCosDictionary;

            if (openAction != null)
            {
                var type = openAction.SelectSolution("/S", "");

                if (IsForbiddenAction(type))
                {
                    errors.Add(new PdfAException(PdfAError.DocumentOpenActionTypeIsNotAllowed, "Document: The type of the document's open action is not allowed in a " + formatName + " document."));
                }
            }
        }

        private void ValidateMetadata(PdfCosDictionary catalog, string formatName)
        {
            // Metadata must be a stream. A missing entry, or one of any other type, adds the
            // error.
            if (!(catalog[PdfNames.Metadata] is PdfCosStream))
            {
                errors.Add(new PdfAException(PdfAError.DocumentMetadataIsMissing, "Document: Document metadata is mandatory in a " + formatName + " document."));
            }
        }

        private void ValidateAcroForm(PdfCosDictionary catalog, string formatName)
        {
            var acroForm = catalog[PdfNames.AcroForm] as PdfCosDictionary;

            if (acroForm != null)
            {
                // ExitClient is called with false as its second argument, and an error is added
                // only when it returns true.
                var value = acroForm.ExitClient("/NeedAppearances", false);

                if (value)
                {
                    errors.Add(new PdfAException(PdfAError.DocumentAcroFormNeedAppearancesKeyIsNotAllowed, "Document: The /NeedAppearances key in document's AcroForm cannot be set to true in a " + formatName + " document."));
                }
            }
        }

        private void ReadOutputIntents(PdfCosDictionary catalog)
        {
            // The flags are reset so a formatter reused for another document does not keep
            // profiles found earlier.
            hasRgbProfile = false;
            hasCmykProfile = false;

            var outputIntents = catalog[PdfNames.OutputIntents] as PdfCosArray;

            if (outputIntents != null)
            {
                for (var index = 0; index < outputIntents.Length; index++)
                {
                    var outputIntent = outputIntents[index] as PdfCosDictionary;
                    if (outputIntent != null)
                    {
                        // Only intents whose /S is /GTS_PDFA1 are counted, for every PDF/A format.
                        // Intents of other kinds, or entries that are not dictionaries, are
                        // skipped.
                        if (outputIntent.SelectSolution("/S", "") == "/GTS_PDFA1")
                        {
                            var stream = outputIntent[PdfNames.DestOutputProfile] as PdfCosStream;

                            if (stream != null)
                            {
                                // /N is the component count of the ICC profile: 3 marks RGB and 4
                                // marks CMYK, while 1 or a missing value sets neither flag. With
                                // two intents, one of each, both flags end up true.
                                var colorComponents = stream.InsertDrive("/N", 0);

                                if (colorComponents == 3)
                                {
                                    hasRgbProfile = true;
                                }

                                if (colorComponents == 4)
                                {
                                    hasCmykProfile = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ValidatePages(PdfCosDictionary catalog, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            // A missing /Pages or /Kids entry means no page is checked and no error is added.
            var pages = catalog[PdfNames.Pages] as PdfCosDictionary;

            if (pages != null)
            {
                // n counts every entry in /Kids, including entries that are not dictionaries, so
                // page numbers in messages keep their position in the array. Intermediate page
                // tree nodes are walked down to their pages and are not counted themselves.
                int n = 0;

                var kids = pages[PdfNames.Kids] as PdfCosArray;

                if (kids != null)
                {
                    ValidatePageKids(kids, ref n, checkFontEmbedding, format, formatName);
                }
            }
        }

        /// <summary>
        /// Worked example: with Kids [page A, node with Kids [B, C], page D], A is page 0, B is 1,
        /// C is 2 and D is 3. The node's own slot is not counted because of the continue.
        /// </summary>
        private void ValidatePageKids(PdfCosArray kids, ref int n, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            for (int i = 0; i < kids.Length; i++)
            {
                var kid = kids[i] as PdfCosDictionary;

                if (kid != null)
                {
                    var childKids = kid[PdfNames.Kids] as PdfCosArray;

                    // A kid that has its own /Kids array is treated as an intermediate node and
                    // descended into, with the shared counter passed by reference.
                    if (childKids != null)
                    {
                        ValidatePageKids(childKids, ref n, checkFontEmbedding, format, formatName);
                        continue;
                    }

                    // Page indexes in messages are zero-based, so the first page is reported as
                    // "Page 0".
                    ValidatePage(kid, n, checkFontEmbedding, format, formatName);
                }

                n++;
            }
        }

        private void ValidatePage(PdfCosDictionary page, int pageIndex, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            // Annotations, content streams and resources are checked in that order. Every failure
            // is collected, and none stops the later checks.
            ValidateAnnotations(page, pageIndex, checkFontEmbedding, format, formatName);

            ValidatePageContent(page, pageIndex, formatName);

            var resources = page[PdfNames.Resources] as PdfCosDictionary;

            // The location string, such as "Page 3", prefixes every resource message.
            // ValidateResources returns at once when /Resources is missing or is not a dictionary.
            ValidateResources(resources, "Page " + pageIndex.ToString(), checkFontEmbedding, format, formatName);
        }

        private void ValidatePageContent(PdfCosDictionary page, int pageIndex, string formatName)
        {
            // /Contents may be an array or a single stream. A single stream is wrapped in a
            // temporary array so one loop handles both cases; when /Contents is missing, the array
            // stays empty and nothing is parsed.
            var contents = page[PdfNames.Contents] as PdfCosArray;

            if (contents == null)
            {
                contents = new PdfCosArray();

                var contentStream = page[PdfNames.Contents] as PdfCosStream;

                if (contentStream != null)
                {
                    contents.Add(contentStream);
                }
            }

            var usesRgb = false;
            var usesCmyk = false;
            var usesGray = false;

            // One parser serves all streams of the page, with the page as its context. The color
            // flags are ORed after each stream, so a color operator in any stream counts for the
            // whole page.
            var parser = new ColorUsageParser(null);
            parser.Context = page;

            for (int i = 0; i < contents.Length; i++)
            {
                var item = contents[i] as PdfCosStream;

                if (item != null)
                {
                    parser.ParseContent(item.DecodedStream, false, false);
                }

                usesRgb = usesRgb || parser.HasRgbOps;
                usesCmyk = usesCmyk || parser.HasCmykOps;
                usesGray = usesGray || parser.HasGrayOps;
            }

            // HandleEndParsing is called once, after the last stream, not once per stream.
            parser.HandleEndParsing();

            // The error is raised only when the document has no RGB and no CMYK profile at all.
            // For example, RGB operators with only a CMYK profile pass this check, and gray usage
            // is not part of the condition.
            if ((usesRgb || usesCmyk) && !this.hasRgbProfile && !hasCmykProfile)
            {
                errors.Add(new PdfAException(PdfAError.RgbCmykMixIsNotAllowed, "Page " + pageIndex.ToString() + ": RGB and/or CMYK colors cannot be used if the document does not include an output profile."));
            }
        }


        private void ValidateAnnotations(PdfCosDictionary page, int pageIndex, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            // ListCommand is called with null as its second argument. When it returns null, no
            // annotation on this page is checked.
            var annots = page.ListCommand("/Annots", null);

            if (annots != null)
            {
                for (int i = 0; i < annots.Length; i++)
                {
                    var annot = annots[i] as PdfCosDictionary;
                    // The index i used in messages is the annotation's position in /Annots,
                    // counted from 0.
                    var subtype = annot.SelectSolution("/Subtype", "");

                    ValidateAnnotation(annot, pageIndex, i, checkFontEmbedding, format, formatName);

                    // Widgets get both the general annotation checks and the widget-specific
                    // checks, so one widget can add errors from both.
                    if (subtype == "/Widget")
                    {
                        ValidateWidget(annot, pageIndex, i, format, formatName);
                    }
                }
            }
        }

        private void ValidateAnnotation(PdfCosDictionary annotation, int pageIndex, int annotationIndex, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            var subtype = annotation.SelectSolution("/Subtype", "");

            // Allow-list of annotation subtypes. Anything else, including an empty result when
            // /Subtype is absent, is reported with the value quoted in the message.
            if (
            subtype != "/Text" &&
            subtype != "/Link" &&
            subtype != "/FreeText" &&
            subtype != "/Line" &&
            subtype != "/Square" &&
            subtype != "/Circle" &&
            subtype != "/Highlight" &&
            subtype != "/Underline" &&
            subtype != "/Squiggly" &&
            subtype != "/StrikeOut" &&
            subtype != "/Stamp" &&
            subtype != "/Ink" &&
            subtype != "/Popup" &&
            subtype != "/Widget" &&
            subtype != "/PrinterMark" &&
            subtype != "/TrapNet")
            {
                this.errors.Add(new PdfAException(PdfAError.AnnotationTypeIsNotAllowed, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation type \"" + subtype + "\" is not allowed in a " + formatName + " document."));
            }

            // Any additional-actions dictionary on an annotation is reported, whatever it
            // contains.
            if (annotation[PdfNames.AA] is PdfCosDictionary)
            {
                this.errors.Add(new PdfAException(PdfAError.AnnotationAdditionalActionsAreNotAllowed, ""));
            }

            var value = annotation[PdfNames.A] as PdfCosDictionary;
            string type;
            
            if (value != null)
            {
                type = value.SelectSolution("/S", "");

                // The annotation's /A action uses the same forbidden list as the document's open
                // action.
                if (IsForbiddenAction(type))
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationActionTypeIsNotAllowed, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation action type \"" + type + "\" is not allowed in a " + formatName + " document."));
                }
            }

            if (format == PdfAFormat.PdfA1b)
            {
                // For PdfA1b only, a stroking opacity below 1 is reported; for example, 0.5 fails,
                // while 1, the value passed as the second argument, passes.
                var transparency = annotation.DeployNode("/CA", 1d);

                if (transparency < 1d)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationOpacityIsNotAllowed, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation opacity cannot be less than 1 in a " + formatName + " document."));
                }
            }

            // /F must be present. A present value of 0 still fails below, because the print bit is
            // then clear.
            if (annotation[PdfNames.F] == null)
            {
                this.errors.Add(new PdfAException(PdfAError.AnnotationFKeyIsMissing, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation F (Flags) key is mandatory in a " + formatName + " document."));
            }
            else
            {
                // Bits tested: 1 Invisible, 2 Hidden, 4 Print, 8 NoZoom, 16 NoRotate. F = 4
                // passes, F = 6 fails as hidden, and F = 0 fails as unprintable. A /Text
                // annotation needs 28 (4+8+16) to pass every check.
                var flags = annotation.InsertDrive("/F", 0);

                if ((flags & 1) == 1)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationIsNotVisible, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Invisible annotation is not allowed in a " + formatName + " document."));
                }

                if ((flags & 2) == 2)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationIsHidden, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation cannot be hidden in a " + formatName + " document."));
                }

                if ((flags & 4) == 0)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationIsNotPrintable, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Unprintable annotation is not allowed in a " + formatName + " document."));
                }

                if (subtype == "/Text")
                {
                    if ((flags & 8) == 0)
                    {
                        this.errors.Add(new PdfAException(PdfAError.TextAnnotationCanBeZoomed, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Text annotation with NoZoom flag set to false is not allowed in a " + formatName + " document."));
                    }

                    if ((flags & 16) == 0)
                    {
                        this.errors.Add(new PdfAException(PdfAError.TextAnnotationCanBeRotated, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Text annotation with NoRotate flag set to false is not allowed in a " + formatName + " document."));
                    }
                }
            }

            // A /C array must have exactly 3 entries, and the document must have an RGB profile.
            // For example, [0 0 1] with only a CMYK profile fails, and a 4-entry array always
            // fails. A /C value that is not an array leaves isValidColor true.
            if (annotation[PdfNames.C] != null)
            {
                bool isValidColor = true;

                var color = annotation[PdfNames.C] as PdfCosArray;

                if (color != null)
                {
                    if (color.Length != 3 || (color.Length == 3 && !this.hasRgbProfile))
                    {
                        isValidColor = false;
                    }
                }

                if (!isValidColor)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationColorIsNotRgb, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation color must be RGB and document Output Profile must be RGB in a " + formatName + " document."));
                }
            }

            // The interior color /IC follows the same rule as /C: 3 entries plus an RGB output
            // profile.
            if (annotation[PdfNames.IC] != null)
            {
                bool isValidColor = true;

                var color = annotation[PdfNames.IC] as PdfCosArray;

                if (color != null)
                {
                    if (color.Length != 3 || (color.Length == 3 && !this.hasRgbProfile))
                    {
                        isValidColor = false;
                    }
                }

                if (!isValidColor)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationInteriorColorIsNotRgb, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation interior color must be RGB and document Output Profile must be RGB in a " + formatName + " document."));
                }
            }

            // An annotation without /AP skips these appearance checks; only widgets are required
            // to have an appearance, in ValidateWidget.
            var annotAppearance = annotation[PdfNames.AP] as PdfCosDictionary;
            if (annotAppearance != null)
            {
                // With no normal appearance, the method reports the error and returns, so the
                // resource checks below are skipped.
                if (annotAppearance[PdfNames.N] == null)
                {
                    this.errors.Add(new PdfAException(PdfAError.AnnotationNormalAppearanceIsMissing, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation normal appearance is mandatory in a " + formatName + " document."));
                    return;
                }
                else
                {
                    // Any entry besides /N, such as /D or /R, makes the count greater than 1 and
                    // is reported as a down or rollover appearance.
                    if (annotAppearance.Count != 1)
                    {
                        this.errors.Add(new PdfAException(PdfAError.AnnotationAppearancesAreNotAllowed, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation down and rollover appearances are not allowed in a " + formatName + " document."));
                    }

                    var normalAppearance = annotAppearance[PdfNames.N] as PdfCosDictionary;

                    // If /N is not a dictionary, the method reports it and stops here.
                    if (normalAppearance == null)
                    {
                        this.errors.Add(new PdfAException(PdfAError.AnnotationNormalAppearanceIsMissing, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation normal appearance is mandatory in a " + formatName + " document."));
                        return;
                    }

                    // A /BBox on /N is taken to mean /N is itself a form XObject, so only its
                    // resources are validated. Otherwise /N is read as a set of appearance states,
                    // each of which must be a stream with its resources validated.
                    if (normalAppearance[PdfNames.BBox] != null)
                    {
                        var appearanceResources = normalAppearance[PdfNames.Resources] as PdfCosDictionary;
                        ValidateResources(appearanceResources, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString(), checkFontEmbedding, format, formatName);
                        return;
                    }
                    else
                    {
                        foreach (var key in normalAppearance.Keys)
                        {
                            var item = normalAppearance[key] as PdfCosStream;

                            if (item == null)
                            {
                                this.errors.Add(new PdfAException(PdfAError.AnnotationAppearanceIsInvalid, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString() + ": Annotation normal appearance must be a form XObject in a " + formatName + " document."));
                            }
                            else
                            {
                                var itemResources = item[PdfNames.Resources] as PdfCosDictionary;
                                ValidateResources(itemResources, "Page " + pageIndex.ToString() + " Annotation " + annotationIndex.ToString(), checkFontEmbedding, format, formatName);
                            }
                        }
                    }
                }
            }
        }

        private void ValidateWidget(PdfCosDictionary widget, int pageIndex, int annotationIndex, PdfAFormat format, string formatName)
        {
            // Any /A dictionary on a widget is reported, whatever its action type. This is
            // stricter than the IsForbiddenAction list applied in ValidateAnnotation.
            if (widget[PdfNames.A] is PdfCosDictionary)
            {
                this.errors.Add(new PdfAException(PdfAError.FieldWidgetActionIsNotAllowed, "Page " + pageIndex.ToString() + " Widget annotation " + annotationIndex.ToString() + ": Widget action is not allowed in a " + formatName + " document."));
            }

            var appearance = widget[PdfNames.AP] as PdfCosDictionary;

            // An appearance dictionary that is missing or empty counts as a missing normal
            // appearance.
            if (appearance == null || appearance.Count == 0)
            {
                this.errors.Add(new PdfAException(PdfAError.FieldWidgetAppearanceIsMissing, "Page " + pageIndex.ToString() + " Widget annotation " + annotationIndex.ToString() + ": Widget normal appearance is mandatory in a " + formatName + " document."));
            }

            var parent = widget[PdfNames.Parent] as PdfCosDictionary;

            // Walks up the /Parent chain to the root field. Each ancestor with an /AA dictionary
            // adds its own error, so a two-level chain with /AA on both adds two errors.
            while (parent != null)
            {
                if (parent[PdfNames.AA] is PdfCosDictionary)
                {
                    this.errors.Add(new PdfAException(PdfAError.FieldAdditionalActionsAreNotAllowed, "Page " + pageIndex.ToString() + " Widget annotation " + annotationIndex.ToString() + ": Widget additional actions are not allowed in a " + formatName + " document."));
                }

                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }
        }

        /// <summary>
        /// Shared resource dispatcher, called for pages, annotation appearances, XObject resources
        /// and tiling patterns. Each category present is checked in turn, and XObjects and patterns
        /// can recurse back into this method.
        /// </summary>
        private void ValidateResources(PdfCosDictionary resources, string location, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            if (resources == null)
            {
                return;
            }

            var xObjects = resources[PdfNames.XObject] as PdfCosDictionary;

            if (xObjects != null)
            {
                // XObjects are checked first. This also marks them visited, so later categories
                // and pages that share them do not revisit them.
                ValidateXObjects(xObjects, location, checkFontEmbedding, format, formatName);
            }

            var value = resources[PdfNames.Font] as PdfCosDictionary;

            if (value != null)
            {
                ValidateFonts(value, location, checkFontEmbedding, formatName);
            }

            var value1 = resources[PdfNames.ExtGState] as PdfCosDictionary;

            if (value1 != null)
            {
                ValidateExtGStates(value1, location, format, formatName);
            }

            var colorSpaces = resources[PdfNames.ColorSpace] as PdfCosDictionary;

            if (colorSpaces != null)
            {
                ValidateColorSpaces(colorSpaces, location, formatName);
            }

            var patterns = resources[PdfNames.Pattern] as PdfCosDictionary;

            if (patterns != null)
            {
                ValidatePatterns(patterns, location, checkFontEmbedding, format, formatName);
            }

            var shadings = resources[PdfNames.Shading] as PdfCosDictionary;

            if (shadings != null)
            {
                ValidateShadings(shadings, location);
            }
        }

        private void ValidateXObjects(PdfCosDictionary xObjects, string location, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            // Each XObject's location is the current location plus its key, for example "Page 0
            // /Im1".
            foreach (var key in xObjects.Keys)
            {
                var value = xObjects[key] as PdfCosStream;

                // Visited state persists across pages within one run, so an image shared by ten
                // pages is checked and reported once.
                if (!this.visitedXObjects.ContainsKey(value))
                {
                    if (format == PdfAFormat.PdfA1b)
                    {
                        // Soft masks and transparency groups on XObjects are checked only for
                        // PdfA1b.
                        ValidateXObjectTransparency(value, location + " " + key, formatName);
                    }

                    var subtype = value.SelectSolution("/Subtype", "");

                    if (subtype == "/Image")
                    {
                        ValidateImage(value, location + " " + key, formatName);
                    }

                    if (subtype == "/Form")
                    {
                        ValidateForm(value, location + " " + key, formatName);
                    }

                    if (subtype == "/PS")
                    {
                        this.errors.Add(new PdfAException(PdfAError.PostScriptFormXObjectIsNotAllowed, location + " " + key + " XObject resource: PostScript form XObject is not allowed in a " + formatName + " document."));
                    }

                    // The XObject is marked visited before its own resources are walked, so a form
                    // whose resources lead back to itself stops instead of recursing without end.
                    this.visitedXObjects[value] = true;

                    var xObjectResources = value[PdfNames.Resources] as PdfCosDictionary;

                    if (xObjectResources != null)
                    {
                        // Nested resources are reported under the outer location, without this
                        // XObject's key appended.
                        ValidateResources(xObjectResources, location, checkFontEmbedding, format, formatName);
                    }
                }
            }
        }

        private void ValidateXObjectTransparency(PdfCosStream xObject, string location, string formatName)
        {
            // A soft mask is reported when SelectSolution returns anything other than /None, the
            // same name passed as its second argument.
            if (xObject.SelectSolution("/SMask", "/None") != "/None")
            {
                errors.Add(new PdfAException(PdfAError.XObjectSoftMaskIsNotAllowed, location + " XObject Resource: XObject softmask is not allowed in a " + formatName + " document."));
            }

            var group = xObject[PdfNames.Group] as PdfCosDictionary;

            if (group != null)
            {
                // A /Group whose /S is anything other than /Transparency passes.
                if (group.SelectSolution("/S", "") == "/Transparency")
                {
                    errors.Add(new PdfAException(PdfAError.XObjectTransparencyGroupIsNotAllowed, location + " XObject Resource: XObject transparency group is not allowed in a " + formatName + " document."));
                }
            }
        }

        private void ValidateImage(PdfCosStream image, string location, string formatName)
        {
            // /Alternates and /OPI are rejected when present, whatever their values.
            if (image[PdfNames.Alternates] != null)
            {
                errors.Add(new PdfAException(PdfAError.ImageAlternatesKeyIsNotAllowed, location + " XObject Resource: /Alternates key in image XObject is not allowed in a " + formatName + " document."));
            }

            if (image[PdfNames.OPI] != null)
            {
                errors.Add(new PdfAException(PdfAError.ImageOPIKeyIsNotAllowed, location + " XObject Resource: /OPI key in image XObject is not allowed in a " + formatName + " document."));
            }

            // Only an /Interpolate value of true is reported; false passes.
            var interpolate = image.ExitClient("/Interpolate", false);

            if (interpolate)
            {
                errors.Add(new PdfAException(PdfAError.ImageInterpolateKeyIsNotAllowed, location + " XObject Resource: /Interpolate key in image XObject is not allowed in a " + formatName + " document."));
            }

            // Only the four standard intents are accepted. /RelativeColorimetric, the second
            // argument, is one of them.
            var intent = image.SelectSolution("/Intent", "/RelativeColorimetric");

            if (intent != "/RelativeColorimetric" &&
            intent != "/AbsoluteColorimetric" &&
            intent != "/Perceptual" &&
            intent != "/Saturation")
            {
                errors.Add(new PdfAException(PdfAError.ImageRenderingIntentIsNotAllowed, location + " XObject Resource: /Intent key in image XObject has a value that is not allowed in a " + formatName + " document."));
            }
        }

        private void ValidateForm(PdfCosStream form, string location, string formatName)
        {
            // Each of these four keys is reported when present, whatever its value.
            if (form[PdfNames.OPI] != null)
            {
                errors.Add(new PdfAException(PdfAError.XObjectOPIKeyIsNotAllowed, location + " XObject Resource: /OPI key in form XObject is not allowed in a " + formatName + " document."));
            }

            if (form[PdfNames.Subtype2] != null)
            {
                errors.Add(new PdfAException(PdfAError.XObjectSubtype2KeyIsNotAllowed, location + " XObject Resource: /Subtype2 key in form XObject is not allowed in a " + formatName + " document."));
            }

            if (form[PdfNames.PS] != null)
            {
                errors.Add(new PdfAException(PdfAError.XObjectPSKeyIsNotAllowed, location + " XObject Resource: /PS key in form XObject is not allowed in a " + formatName + " document."));
            }

            if (form[PdfNames.Ref] != null)
            {
                errors.Add(new PdfAException(PdfAError.XObjectRefKeyIsNotAllowed, location + " XObject Resource: /Ref key in form XObject is not allowed in a " + formatName + " document."));
            }
        }

        private void ValidateFonts(PdfCosDictionary fonts, string location, bool checkFontEmbedding, string formatName)
        {
            foreach (var key in fonts.Keys)
            {
                var font = fonts[key] as PdfCosDictionary; ;

                ValidateFont(font, location + " " + key, checkFontEmbedding, formatName);
            }
        }

        private void ValidateFont(PdfCosDictionary font, string location, bool checkFontEmbedding, string formatName)
        {
            // Simple fonts carry /FontDescriptor directly, while Type0 composite fonts carry it on
            // their first descendant. font is reassigned to that descendant, so the subtype read
            // below is the descendant's, such as /CIDFontType2, not /Type0.
            var fontDescriptor = font[PdfNames.FontDescriptor] as PdfCosDictionary;

            if (fontDescriptor == null)
            {
                var value = font[PdfNames.DescendantFonts] as PdfCosArray;

                if (value != null)
                {
                    font = value[0] as PdfCosDictionary;

                    if (font != null)
                    {
                        fontDescriptor = font[PdfNames.FontDescriptor] as PdfCosDictionary;
                    }
                }
            }

            // A font with no descriptor, either directly or on its descendant, is reported as a
            // standard base 14 font. The return skips the embedding checks.
            if (fontDescriptor == null)
            {
                errors.Add(new PdfAException(PdfAError.StandardPdfFontIsNotAllowed, location + " Font Resource: Standard base 14 PDF fonts are not allowed in a " + formatName + " document."));
                return;
            }

            var hasFontFile = fontDescriptor[PdfNames.FontFile] is PdfCosStream;
            var hasFontFile2 = fontDescriptor[PdfNames.FontFile2] is PdfCosStream;
            var hasFontFile3 = fontDescriptor[PdfNames.FontFile3] is PdfCosStream;

            var subtype = font.SelectSolution("/Subtype", "");

            // Type1 fonts are accepted when embedded as either /FontFile or /FontFile3.
            if (subtype == "/Type1" && !hasFontFile3 && !hasFontFile)
            {
                errors.Add(new PdfAException(PdfAError.Type1FontIsNotEmbedded, location + " Font Resource: Type1 font must be embedded in a " + formatName + " document."));
            }

            // TrueType and CIDFontType2 fonts need /FontFile2, but only when checkFontEmbedding is
            // true. PrepareDocument callers can turn this check off.
            if ((subtype == "/TrueType" || subtype == "/CIDFontType2") && !hasFontFile2 && checkFontEmbedding)
            {
                errors.Add(new PdfAException(PdfAError.TrueTypeFontIsNotEmbedded, location + " Font Resource: TrueType font must be embedded in a " + formatName + " document."));
            }

            // CIDFontType0 fonts need /FontFile3. Subtypes not named in these three checks, such
            // as /Type3, get no embedding check here.
            if (subtype == "/CIDFontType0" && !hasFontFile3)
            {
                errors.Add(new PdfAException(PdfAError.Type0FontIsNotEmbedded, location + " Font Resource: Type0 font must be embedded in a " + formatName + " document."));
            }
        }

        private void ValidateExtGStates(PdfCosDictionary extGStates, string location, PdfAFormat format, string formatName)
        {
            foreach (var key in extGStates.Keys)
            {
                var extGState = extGStates[key] as PdfCosDictionary;

                ValidateExtGState(extGState, location + " " + key, format, formatName);
            }
        }

        private void ValidateExtGState(PdfCosDictionary extGState, string location, PdfAFormat format, string formatName)
        {

            // A /TR key is reported whenever it is present.
            if (extGState[PdfNames.TR] != null)
            {
                this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateTRKeyIsNotAllowed, location + " Extended Graphic State Resource: /TR key is not allowed in an extended graphic state in a " + formatName + " document."));
            }

            // /TR2 passes only as /Default, which is also the second argument passed to
            // SelectSolution.
            if (extGState.SelectSolution("/TR2", "/Default") != "/Default")
            {
                this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateTR2KeyIsNotAllowed, location + " Extended Graphic State Resource: /TR2 key with a value other than \"Default\" is not allowed in an extended graphic state in a " + formatName + " document."));
            }

            // The rendering intent uses the same four-value allow-list as image /Intent.
            var renderingIntent = extGState.SelectSolution("/RI", "/RelativeColorimetric");

            if (renderingIntent != "/RelativeColorimetric" &&
            renderingIntent != "/AbsoluteColorimetric" &&
            renderingIntent != "/Perceptual" &&
            renderingIntent != "/Saturation")
            {
                this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateRenderingIntentIsNotAllowed, location + " Extended Graphic State Resource: Rendering intent \"" + renderingIntent + "\" is not allowed in an extended graphic state in a " + formatName + " document."));
            }

            // Soft mask, blend mode and alpha checks on graphics states apply only to PdfA1b.
            if (format == PdfAFormat.PdfA1b)
            {
                if (extGState.SelectSolution("/SMask", "/None") != "/None")
                {
                    this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateSoftMaskIsNotAllowed, location + " Extended Graphic State Resource: Softmask is not allowed in an extended graphic state in a " + formatName + " document."));
                }

                var blendMode = extGState.SelectSolution("/BM", "/Normal");
                // Only /Normal and /Compatible pass; for example, /Multiply is reported with its
                // name quoted in the message.
                if (blendMode != "/Normal" && blendMode != "/Compatible")
                {
                    this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateBlendModeIsNotAllowed, location + " Extended Graphic State Resource: Blend mode \"" + blendMode + "\" is not allowed in an extended graphic state in a " + formatName + " document."));
                }

                // The stroking alpha must equal exactly 1, so values such as 0.5 or 1.2 are both
                // reported. The second argument, 1, passes.
                var alpha = extGState.DeployNode("/CA", 1d);

                if (alpha < 1d || alpha > 1d)
                {
                    this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateAlphaChannelIsNotAllowed, location + " Extended Graphic State Resource: Stroke alpha with a value less than 1 is not allowed in an extended graphic state in a " + formatName + " document."));
                }

                // The fill alpha /ca follows the same exact-1 rule.
                alpha = extGState.DeployNode("/ca", 1d);

                if (alpha < 1d || alpha > 1d)
                {
                    this.errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateAlphaChannelIsNotAllowed, location + " Extended Graphic State Resource: Fill alpha with a value less than 1 is not allowed in an extended graphic state in a " + formatName + " document."));
                }
            }
        }


        private void ValidateColorSpaces(PdfCosDictionary colorSpaces, string location, string formatName)
        {
            // The flags cover only this one resource dictionary, so an RGB and CMYK mix is
            // detected only when both appear in the same /ColorSpace dictionary.
            var usesRgb = false;
            var usesCmyk = false;
            var usesUnknown = false;

            foreach (var key in colorSpaces.Keys)
            {
                // Entries for which ListCommand returns null are skipped.
                var colorSpace = colorSpaces.ListCommand(key, null);

                if (colorSpace != null)
                {
                    // Only /Separation and /DeviceN spaces are inspected, using the alternate
                    // space at index 2. For example, [/Separation /Gold /DeviceCMYK fn] sets
                    // usesCmyk. An alternate given as an array rather than a name is ignored.
                    var type = colorSpace[0] as PdfCosName;

                    if (type != null)
                    {
                        if (type.Value == "/Separation")
                        {
                            var alternateColorspace = colorSpace[2] as PdfCosName;

                            if (alternateColorspace != null)
                            {
                                if (alternateColorspace.Value == "/DeviceRGB")
                                {
                                    usesRgb = true;
                                }

                                if (alternateColorspace.Value == "/DeviceCMYK")
                                {
                                    usesCmyk = true;
                                }
                            }
                        }

                        if (type.Value == "/DeviceN")
                        {
                            var alternateColorspace = colorSpace[2] as PdfCosName;

                            if (alternateColorspace != null)
                            {
                                if (alternateColorspace.Value == "/DeviceRGB")
                                {
                                    usesRgb = true;
                                }

                                if (alternateColorspace.Value == "/DeviceCMYK")
                                {
                                    usesCmyk = true;
                                }
                            }
                        }
                    }
                }
            }

            // A mix of RGB and CMYK alternates within one dictionary is reported, separately from
            // any profile mismatch.
            if (usesRgb && usesCmyk)
            {
                errors.Add(new PdfAException(PdfAError.RgbCmykMixIsNotAllowed, location + " ColorSpace Resource: RGB and CMYK colors cannot be used in the same time in a " + formatName + " document."));
            }

            // An RGB alternate with no RGB output profile is reported.
            if (usesUnknown || usesRgb && !hasRgbProfile)
            {
                errors.Add(new PdfAException(PdfAError.RgbOutputProfileDoesNotMatchDocumentContent, location + " ColorSpace Resource: ColorSpace uses RGB colors but the document Output Profile is not set to RGB."));
            }

            // A CMYK alternate with no CMYK output profile is reported. One dictionary can add all
            // three errors.
            if (usesUnknown || usesCmyk && !hasCmykProfile)
            {
                errors.Add(new PdfAException(PdfAError.CmykOutputProfileDoesNotMatchDocumentContent, location + " ColorSpace Resource: ColorSpace uses CMYK colors but the document Output Profile is not set to CMYK."));
            }
        }

        private void ValidatePatterns(PdfCosDictionary patterns, string location, bool checkFontEmbedding, PdfAFormat format, string formatName)
        {
            foreach (var key in patterns.Keys)
            {
                // The key is mapped through GetMatchingName before lookup, and the original key is
                // still used in location strings.
                var patternName = PdfNames.GetMatchingName(key);
                var pattern = patterns[patternName] as PdfCosDictionary;

                // 1 is passed as the second argument. PatternType 1 (tiling) has its own resources
                // validated, 2 (shading) has its graphics state and shading checked, and any other
                // value is ignored.
                var patternType = pattern.InsertDrive("/PatternType", 1);

                switch(patternType)
                {
                    case 1:
                        var patternDictionary = pattern[PdfNames.Resources] as PdfCosDictionary;
                        if (patternDictionary != null)
                        {
                            // Tiling pattern resources go through the full resource check, with "
                            // Pattern Resource" appended to the location.
                            ValidateResources(patternDictionary, location + " " + key + " Pattern Resource", checkFontEmbedding, format, formatName);
                        }
                        break;
                    case 2:
                        var extGState = pattern[PdfNames.ExtGState] as PdfCosDictionary;
                        if (extGState != null)
                        {
                            // A shading pattern's /ExtGState gets the same checks as an entry in a
                            // resource /ExtGState dictionary.
                            ValidateExtGState(extGState, location + " " + key, format, formatName);
                        }

                        var shading = pattern[PdfNames.Shading] as PdfCosDictionary;
                        if (shading != null)
                        {
                            ValidateShading(shading, location + " " + key);
                        }
                        break;
                }
            }
        }

        private void ValidateShadings(PdfCosDictionary shadings, string location)
        {
            foreach (var key in shadings.Keys)
            {
                var shading = shadings[key] as PdfCosDictionary;

                ValidateShading(shading, location + " " + key);
            }
        }

        private void ValidateShading(PdfCosDictionary shading, string location)
        {
            // The /ColorSpace name is read as a string, and only three device names are acted on
            // below.
            var colorSpace = shading.GetKeyValueAsString(PdfNames.ColorSpace, "");

            // /DeviceGray triggers both checks, so a gray shading needs both an RGB and a CMYK
            // profile. For example, with only an RGB profile it adds the CMYK error, and with no
            // profile at all it adds two errors. Other values, including an empty one, pass both
            // checks.
            if (colorSpace == "/DeviceGray" || colorSpace == "/DeviceRGB")
            {
                if (!hasRgbProfile)
                {
                    errors.Add(new PdfAException(PdfAError.RgbOutputProfileDoesNotMatchDocumentContent, location + " Shading Resource: Shading content uses RGB colors but the document Output Profile is not set to RGB."));
                }
            }

            if (colorSpace == "/DeviceGray" || colorSpace == "/DeviceCMYK")
            {
                if (!hasCmykProfile)
                {
                    errors.Add(new PdfAException(PdfAError.CmykOutputProfileDoesNotMatchDocumentContent, location + " Shading Resource: Shading content uses CMYK colors but the document Output Profile is not set to CMYK."));
                }
            }
        }

        /// <summary>
        /// Only these six action types are forbidden. An empty or missing /S, or any other name
        /// such as /GoTo or /URI, returns false.
        /// </summary>
        private bool IsForbiddenAction(string actionType)
        {
            switch (actionType)
            {
                case "/Launch":
                case "/Sound":
                case "/Movie":
                case "/ResetForm":
                case "/ImportData":
                case "/JavaScript":
                    return true;
                default:
                    return false;
            }
        }
    }
}
