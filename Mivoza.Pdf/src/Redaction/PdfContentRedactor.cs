/*
 * PdfContentRedactor removes content inside given rectangles from one page's content streams and
 * can paint a colored box over each area. Without BeginRedaction, each RedactArea call clears the
 * lists and applies only its own area at once. After BeginRedaction, areas pile up in four
 * parallel lists until ApplyRedaction runs them together and ends the batch. The annotation
 * methods take rectangles from redaction annotations, redact them with no boxes, then draw each
 * annotation's overlay appearance. RedactContent feeds the areas, content types and
 * partial-character flags to a ContentStreamRedactor, writes the rewritten streams back into
 * /Contents, then appends the colored rectangles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Redaction
{
    /// <summary>
    /// The class contains methods used to perform content redaction.
    /// </summary>
    public class PdfContentRedactor
    {
        PdfPage page;
        /// <summary>
        /// These four lists are parallel: entry i of each one describes the same area.
        /// </summary>
        List<PdfStandardRectangle> redactionAreas;
        List<PdfColor> redactionColors;
        List<PdfContentRedactType> contentRedactTypes;
        List<bool> includePartialCharacters;

        /// <summary>
        /// When true, RedactArea queues areas instead of applying them.
        /// </summary>
        bool redactionStarted = false;

        /// <summary>
        /// Initializes a new instance of the PdfContentRedactor class.
        /// </summary>
        /// <param name="page">A page on which content redaction will be performed.</param>
        public PdfContentRedactor(PdfPage page)
        {
            this.page = page;
            redactionStarted = false;
            redactionAreas = new List<PdfStandardRectangle>();
            redactionColors = new List<PdfColor>();
            contentRedactTypes = new List<PdfContentRedactType>();
            includePartialCharacters = new List<bool>();
        }

        #region Methods

        /// <summary>
        /// Begins redaction process.
        /// </summary>
        public void BeginRedaction()
        {
            // Only sets the flag; the lists are not cleared here.
            redactionStarted = true;
        }

        /// <summary>
        /// Applies redaction.
        /// </summary>
        public void ApplyRedaction()
        {
            // Throws unless a batch was started and at least one area was queued.
            if(!redactionStarted || redactionAreas.Count == 0)
            {
                throw new InvalidOperationException("Redaction has not been initialized or no redaction areas have been created.");
            }

            this.RedactContent(redactionAreas, redactionColors, contentRedactTypes, includePartialCharacters);
            // Resetting the flag makes later RedactArea calls apply at once and clear the lists
            // first.
            redactionStarted = false;
        }

        /// <summary>
        /// Redacts area.
        /// </summary>
        /// <param name="redactionArea">An area to redact.</param>
        public void RedactArea(PdfVisualRectangle redactionArea)
        {
            // A null color draws no box; both text and images are redacted.
            RedactArea(redactionArea, (PdfColor)null);
        }

        /// <summary>
        /// Redacts area.
        /// </summary>
        /// <param name="redactionArea">An area to be hidden.</param>
        /// <param name="redactionColor">A color of the redaction rectangle. If the value is null, no rectangle is drawn.</param>
        public void RedactArea(PdfVisualRectangle redactionArea, PdfColor redactionColor)
        {
            RedactArea(redactionArea, redactionColor, PdfContentRedactType.Text | PdfContentRedactType.Image);
        }

        /// <summary>
        /// Redacts area.
        /// </summary>
        /// <param name="redactionArea">An area to be hidden.</param>
        /// <param name="redactionColor">A color of the redaction rectangle. If the value is null, no rectangle is drawn.</param>
        /// <param name="contentRedactType">Specifies the type of content for redaction.</param>
        public void RedactArea(PdfVisualRectangle redactionArea, PdfColor redactionColor, PdfContentRedactType contentRedactType)
        {
            // IncludePartialCharacters is left at the options type's default.
            var redactionOptions = new PdfContentRedactionOptions();
            redactionOptions.RedactionColor = redactionColor;
            redactionOptions.ContentRedactType = contentRedactType;

            RedactArea(redactionArea, redactionOptions);
        }

        /// <summary>
        /// Redacts area.
        /// </summary>
        /// <param name="redactionArea">An area to be redacted.</param>
        /// <param name="redactionOptions">Redaction options.</param>
        public void RedactArea(PdfVisualRectangle redactionArea, PdfContentRedactionOptions redactionOptions)
        {
            if(redactionOptions == null)
            {
                throw new ArgumentNullException("redactionOptions cannot be null.");
            }

            // In immediate mode, earlier areas are dropped so only this one is applied.
            if(!redactionStarted)
            {
                redactionAreas.Clear();
                redactionColors.Clear();
                contentRedactTypes.Clear();
                includePartialCharacters.Clear();
            }

            // PageHelper.SearchPlugin converts the visual rectangle, for this page, into the
            // PdfStandardRectangle form the lists hold.
            var standardArea = PageHelper.SearchPlugin(redactionArea, this.page);

            redactionAreas.Add(standardArea);
            redactionColors.Add(redactionOptions.RedactionColor);
            contentRedactTypes.Add(redactionOptions.ContentRedactType);
            includePartialCharacters.Add(redactionOptions.IncludePartialCharacters);

            // Immediate mode applies right away; a batch waits for ApplyRedaction.
            if(!redactionStarted)
            {
                RedactContent(redactionAreas, redactionColors, contentRedactTypes, includePartialCharacters);
            }
        }
        
        /// <summary>
        /// Redacts all redaction annotations for the current page.
        /// </summary>
        public void RedactAnnotations()
        {
            var areas = new List<PdfStandardRectangle>();
            var colors = new List<PdfColor>();
            var contentRedactTypes = new List<PdfContentRedactType>();
            var partialCharacters = new List<bool>();
            var redactionAnnotations = new List<PdfRedactionAnnotation>();

            // Each redaction annotation adds its HideServer rectangle with no box color, text and
            // image redaction, and partial characters included.
            for(var i = 0; i < this.page.Annotations.Count; i++)
            {
                var redactionAnnotation = this.page.Annotations[i] as PdfRedactionAnnotation;
                
                if(redactionAnnotation != null)
                {
                    areas.Add(redactionAnnotation.HideServer);
                    colors.Add(null);
                    contentRedactTypes.Add(PdfContentRedactType.Text | PdfContentRedactType.Image);
                    partialCharacters.Add(true);
                    redactionAnnotations.Add(redactionAnnotation);
                }
            }

            // Runs even when no redaction annotation was found, in which case the lists are empty.
            RedactContent(areas, colors, contentRedactTypes, partialCharacters);

            // Overlays are drawn after the content pass, so they are added to the page after
            // redaction has run.
            for (int i = 0; i < redactionAnnotations.Count; i++)
            {
                var redactionAnnotationFormXObject = new PdfFormXObject(redactionAnnotations[i].CreateOverlayAppearanceStream());
                var visualRectangle = redactionAnnotations[i].VisualRectangle;

                this.page.Graphics.DrawFormXObject(redactionAnnotationFormXObject, visualRectangle.Left, visualRectangle.Top, visualRectangle.Width, visualRectangle.Height);
            }
        }

        /// <summary>
        /// Redacts redaction annotation.
        /// </summary>
        /// <param name="redactionAnnotation">Redaction annotation.</param>
        public void RedactAnnotation(PdfRedactionAnnotation redactionAnnotation)
        {
            if (redactionAnnotation == null)
            {
                throw new ArgumentNullException("redactionAnnotation");
            }

            // Checked by reference, so only an annotation whose Page is this exact instance is
            // accepted.
            if(ReferenceEquals(redactionAnnotation.Page, this.page) == false)
            {
                throw new ArgumentException("The redaction annotation does not belong to current page.");
            }

            var areas = new List<PdfStandardRectangle>();
            areas.Add(redactionAnnotation.HideServer);

            var colors = new List<PdfColor>();
            colors.Add(null);

            var contentRedactTypes = new List<PdfContentRedactType>();
            contentRedactTypes.Add(PdfContentRedactType.Text | PdfContentRedactType.Image);

            var partialCharacters = new List<bool>();
            partialCharacters.Add(true);

            RedactContent(areas, colors, contentRedactTypes, partialCharacters);

            var redactionAnnotationFormXObject = new PdfFormXObject(redactionAnnotation.CreateOverlayAppearanceStream());
            var visualRectangle = redactionAnnotation.VisualRectangle;

            // The overlay is drawn after redaction, at the annotation's own position and size.
            this.page.Graphics.DrawFormXObject(redactionAnnotationFormXObject, visualRectangle.Left, visualRectangle.Top, visualRectangle.Width, visualRectangle.Height);         
        }

        /// <summary>
        /// Removes graphical portion of specified areas from original content stream and saves it in new content stream.
        /// </summary>
        /// <param name="areas">A collection of areas.</param>
        /// <param name="colors">Colors to be used for redaction rectangles.</param>
        /// <param name="redactTypes">Content redaction types.</param>
        /// <param name="partialCharacters">Whether partial characters are included.</param>
        void RedactContent(List<PdfStandardRectangle> areas, List<PdfColor> colors, List<PdfContentRedactType> redactTypes, List<bool> partialCharacters)
        {
            // Only an array /Contents is rewritten; any other value skips straight to drawing the
            // rectangles.
            var contentStreams = this.page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (contentStreams != null)
            {
                // Colors are not given to the parser; they are only used when the boxes are drawn
                // at the end.
                ContentStreamRedactor contentStreamParser = new ContentStreamRedactor((PdfContentStreamContainer)this.page);
                RedactionContext contentRedactor = new RedactionContext(this.page.ContentStreamContainer);
                contentRedactor.SplitQueue.AddRange(areas);
                contentRedactor.PublishServer.AddRange(redactTypes);
                contentRedactor.ChangePlugin.AddRange(partialCharacters);
                contentStreamParser.Context = contentRedactor;
                
                // copyStream gathers the decoded bytes of consecutive streams whose CopyPath is
                // false. copyStreamStreamIndex marks where the first of them sits, and
                // streamsScanned counts them.
                var copyStream = new PdfBlockStream();
                int streamIndex = 0;
                int copyStreamStreamIndex = -1;
                int streamsScanned = 0;

                // The gathered partial streams are parsed together and replaced by one compressed
                // stream at the index of the first.
                void ReplaceGatheredStreams()
                {
                    // Parses the gathered bytes as one stream and puts the result back as a single
                    // /FlateDecode stream at the first gathered index.
                    copyStream.Position = 0;

                    contentStreamParser.OutputStream = new PdfBlockStream();
                    contentStreamParser.ParseContent(copyStream, true, true);
                    contentStreamParser.OutputStream.Position = 0;

                    var stream = new PdfCosStream();
                    stream[PdfNames.Filter] = PdfNames.FlateDecode;
                    stream.InternalStream = Filter.QuoteResource(contentStreamParser.OutputStream);

                    // Each RemoveAt at the same index shifts the later entries down, so gathered
                    // streams 2, 3 and 4 are removed by three calls at index 2 before the new
                    // stream is inserted there.
                    for(; streamsScanned > 0; streamsScanned--)
                    {
                        contentStreams.RemoveAt(copyStreamStreamIndex);
                    }

                    contentStreams.Insert(copyStreamStreamIndex, stream);
                    copyStreamStreamIndex = -1;
                    // Resets the gathering state so a later run of gathered streams starts fresh.
                    copyStream.SetLength(0);
                }

                do
                {
                    var stream = contentStreams[streamIndex] as PdfCosStream;

                    if (stream != null)
                    {
                        // Streams with CopyPath false are gathered for joint parsing instead of
                        // being parsed alone.
                        if (!stream.CopyPath)
                        {
                            if(copyStreamStreamIndex == -1)
                            {
                                copyStreamStreamIndex = streamIndex;
                            }

                            stream.DecodedStream.WriteTo(copyStream);
                            // The space keeps the last token of one stream from running into the
                            // first token of the next.
                            copyStream.WriteByte((byte)' ');
                            streamsScanned++;
                        }
                        else if (copyStream.Position > 0)
                        {
                            ReplaceGatheredStreams();
                        }
                        else
                        {
                            // A stream parsed alone has its data replaced in place; the parser
                            // output is passed through Filter.QuoteResource only when the stream
                            // already had a /Filter, otherwise it is stored raw.
                            contentStreamParser.OutputStream = new PdfBlockStream();
                            contentStreamParser.ParseContent(stream.DecodedStream, true, true);
                            contentStreamParser.OutputStream.Position = 0;
                            
                            if (stream[PdfNames.Filter] != null)
                            {
                                stream.InternalStream = Filter.QuoteResource(contentStreamParser.OutputStream);
                            }
                            else
                            {
                                stream.InternalStream = contentStreamParser.OutputStream;
                            }
                        }
                    }
                    
                    streamIndex++;
                }
                while(streamIndex < contentStreams.Length);

                // Flushes a group of gathered streams that reaches the end of the array.
                if (copyStream.Position > 0)
                {
                    ReplaceGatheredStreams();
                }
            }

            var brush = new PdfBrush();

            // The graphics stream is positioned at its end and given a separating space, so the
            // rectangles are appended after the existing drawing commands.
            this.page.Graphics.SearchPlugin.InternalStream.Seek(0, SeekOrigin.End);
            this.page.Graphics.SearchPlugin.InternalStream.WriteByte((byte)' ');

            for (var i = 0; i < areas.Count; i++)
            {
                // A null color means no box for that area.
                if (colors[i] != null)
                {
                    // PageHelper.BuildBuilder turns the stored rectangle back into visual
                    // coordinates for DrawRectangle.
                    var visualArea = PageHelper.BuildBuilder(areas[i], this.page);

                    brush.Color = colors[i];
                    this.page.Graphics.DrawRectangle(brush, visualArea.Left, visualArea.Top, visualArea.Width, visualArea.Height);
                }
            }
        }

        #endregion
    }
}
