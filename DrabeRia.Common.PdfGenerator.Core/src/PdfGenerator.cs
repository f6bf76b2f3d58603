/*
 * Renders a filled-in form to PDF from a template, its field values and optional item collections,
 * either over the template's own page PDFs or as a flowing list view when the template has no
 * pages. GeneratePDF flattens table fields into per-cell fields and values, runs the template's
 * calculations, and picks the pages to print. It then loads each page background and hands them to
 * the injected form factory, and draws every field position on its page according to the field
 * type. Both public GeneratePdf overloads share that pipeline and differ only in whether the
 * finished form is written to a stream or returned as bytes. DrawImage, GetPagesToPrint and
 * ShouldIncludePage are helpers used along the way, and DrawElements lays out list-view elements
 * top to bottom, starting new pages as they fill.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;
using DrabeRia.Common.PdfGenerator.Core.ListView;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Common.PdfGenerator.Core
{
    /// <summary>
    /// Holds the form factory and debug settings given at construction, so one instance can render
    /// any number of forms with the same settings.
    /// </summary>
    public class PdfGenerator
    {
        /// <summary>
        /// Supplies the concrete PDF form built from the background streams; every drawing call
        /// below goes through the form and page objects it returns.
        /// </summary>
        private IPdfGeneratorFormFactory pdfGeneratorFormFactory { get; set; }
        /// <summary>
        /// When set, each field's target rectangle and each text box's debug outline are drawn as
        /// well as the content.
        /// </summary>
        private bool drawDebugElements { get; set; }
        /// <summary>
        /// A positive value draws a background grid with this spacing on every template page; zero
        /// or less draws none.
        /// </summary>
        private int debugGridSize { get; set; }

        public PdfGenerator(IPdfGeneratorFormFactory pdfGeneratorFormFactory, bool drawDebugElements = false, int debugGridSize = 0)
        {
            this.pdfGeneratorFormFactory = pdfGeneratorFormFactory;
            this.drawDebugElements = drawDebugElements;
            this.debugGridSize = debugGridSize;
        }

        /// <summary>
        /// Writes the rendered PDF into the caller's stream and disposes the form afterwards, even
        /// if saving throws.
        /// </summary>
        public async Task GeneratePdf(IFileStreamGetter fileManager, FormDto formViewModel, TemplateDto template, IEnumerable<ItemCollectionDto> itemCollections, Stream destinationPDFStream, string metadata, string selectedPagesString, ILogger logger)
        {
            using (var form = await GeneratePDF(fileManager, formViewModel, template, itemCollections, metadata, selectedPagesString, logger))
            {
                form.Save(destinationPDFStream);
            }
        }

        /// <summary>
        /// Returns the rendered PDF as a byte array; the form is disposed once the bytes have been
        /// taken.
        /// </summary>
        public async Task<byte[]> GeneratePdf(IFileStreamGetter fileManager, FormDto formViewModel, TemplateDto template, IEnumerable<ItemCollectionDto> itemCollections, string metadata, string selectedPagesString, ILogger logger)
        {
            using (var form = await GeneratePDF(fileManager, formViewModel, template, itemCollections, metadata, selectedPagesString, logger))
            {
                return form.ToByteArray();
            }
        }

        /// <summary>
        /// Returns an undisposed form that the caller owns. The steps run in a fixed order: the
        /// lookups must exist before calculations and page selection, and pages must be chosen
        /// before their backgrounds are loaded.
        /// </summary>
        private async Task<IPdfGeneratorForm> GeneratePDF(IFileStreamGetter fileManager, FormDto formViewModel, TemplateDto template, IEnumerable<ItemCollectionDto> itemCollections, string metadata, string selectedPagesString, ILogger logger)
        {
            // Turns the page selection text into page numbers; an empty result means no filter, as
            // handled in ShouldIncludePage.
            List<int> selectedPages = PDFUtils.ExpandPageRange(selectedPagesString, logger);

            // XMP packet template that stores the metadata as the formId inside a JSON element;
            // the doubled braces are literal braces for string.Format, and {0} is the only
            // placeholder.
            const string xmpFormat = "<?xpacket begin=\"\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?><x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" xmlns:draberia=\"http://ns.draberia.com/1.0\"><draberia:json>{{\"formId\":\"{0}\"}}</draberia:json></rdf:Description></rdf:RDF></x:xmpmeta><?xpacket end=\"w\"?>";
            // Null, empty or whitespace metadata gives an empty string, so no packet is built.
            string metadataXML = string.IsNullOrWhiteSpace(metadata) ? "" : string.Format(xmpFormat, metadata);

            // Keyed by (table field id, column, row) so that table cell positions and values can
            // be matched to their cell definitions.
            Dictionary<Tuple<Guid, int, int>, TableField> allTableFields = new Dictionary<Tuple<Guid, int, int>, TableField>();
            Dictionary<Guid, FieldDto> allFields = new Dictionary<Guid, FieldDto>();
            foreach (var field in template.Fields)
            {
                // A table contributes its cells as separate fields, so later lookups by FieldId
                // find cells as well as ordinary fields.
                if (field.Type == Contracts.Template.Enums.FieldType.Table)
                {
                    //Populate allTableFields, whilst also updating allFields
                    foreach (var tableField in TablePositionHelper.GetTableFields(field))
                    {
                        // Add throws if a table yields two cells with the same column and row,
                        // which aborts the whole render.
                        allTableFields.Add(new Tuple<Guid, int, int>(field.Id, tableField.Column, tableField.Row), tableField);
                        allFields[tableField.Id] = tableField;
                    }
                }
                // The table itself is stored after its cells, so it wins if a cell shares its id;
                // repeated template ids keep the last definition.
                allFields[field.Id] = field;
            }

            // Values are keyed by FieldId; a later value for the same field replaces an earlier
            // one, and values for fields unknown to the template are kept but never drawn.
            Dictionary<Guid, ValueDto> allValues = new Dictionary<Guid, ValueDto>();
            foreach (var value in formViewModel.Values)
            {
                allValues[value.FieldId] = value;
                // A table's single stored value is split into one value per cell, overwriting any
                // direct value already stored for those cell ids.
                if (allFields.ContainsKey(value.FieldId) && allFields[value.FieldId].Type == Contracts.Template.Enums.FieldType.Table)
                {
                    foreach (var newValue in TablePositionHelper.GetTableValues(value, allFields[value.FieldId], allTableFields))
                    {
                        allValues[newValue.FieldId] = newValue;
                    }
                }
            }

            var calculationRunner = new CalculationRunner(formViewModel, template);

            // Calculations must finish before page selection and drawing, which both ask the
            // runner for visibility and colours.
            await calculationRunner.RunCalculations(template.PdfExportUseVisible);

            var pagesToPrint = GetPagesToPrint(template, selectedPages, allValues, calculationRunner);
            // Pages selected away or hidden while the template has pages is treated as bad input;
            // a template with no pages falls through to the list view instead.
            if (template.Pages != null && template.Pages.Count > 0 && pagesToPrint.Count == 0)
            {
                throw new ArgumentException("Invalid pages value provided");
            }

            // One background stream per printed page, in print order, so page index N of the form
            // corresponds to pagesToPrint[N].
            var pageStreams = new List<Stream>();
            foreach (var page in pagesToPrint)
            {
                pageStreams.Add(await GetPdfPageBackground(fileManager, page));
            }

            IPdfGeneratorForm form;
            // The streams are disposed whether CreateForm succeeds or throws, so the factory must
            // read what it needs before returning; the null-conditional call allows a page with no
            // background stream.
            try
            {
                form = pdfGeneratorFormFactory.CreateForm(pageStreams.ToArray(), metadataXML, logger);
            }
            finally
            {
                foreach (var ps in pageStreams)
                {
                    ps?.Dispose();
                }
            }
            // Counts form pages in step with pagesToPrint, relying on the factory creating exactly
            // one page per stream in the same order.
            int index = 0;
            foreach (var pageDto in pagesToPrint)
            {
                // Each page object is disposed once its fields are drawn.
                using (var pdfPage = form.GetPage(index++))
                {
                    if (debugGridSize > 0)
                    {
                        pdfPage.DrawBackgroundGrid(debugGridSize);
                    }

                    // The scale converts template units to page units using the template page
                    // width; every position, size, font size and line height below is multiplied
                    // by it.
                    float scale = pdfPage.GetScale(pageDto.Width);

                    // Ordinary positions are kept as they are, while each table position is
                    // expanded into one position per cell. The query is lazy, so the table
                    // expansion runs during the drawing loop, and cell positions come after the
                    // ordinary ones and are drawn over them.
                    var FieldPositionsList = (pageDto.FieldPositions ?? new List<FieldPositionDto>())
                        .Where(x => allFields.ContainsKey(x.FieldId) && allFields[x.FieldId].Type != Contracts.Template.Enums.FieldType.Table);
                    var tableFieldPositions = (pageDto.FieldPositions ?? new List<FieldPositionDto>())
                        .Where(x => allFields.ContainsKey(x.FieldId) && allFields[x.FieldId].Type == Contracts.Template.Enums.FieldType.Table);
                    FieldPositionsList = FieldPositionsList.Concat(tableFieldPositions
                        .SelectMany(x => TablePositionHelper.CreateTablePositions(x, allFields[x.FieldId], allTableFields)));

                    var xOffset = pdfPage.Offset.X;
                    var yOffset = pdfPage.Offset.Y;

                    // Positions whose field is not in the template are skipped, which also filters
                    // any generated cell position without a matching field.
                    foreach (var fieldPosition in FieldPositionsList.Where(x => allFields.ContainsKey(x.FieldId)))
                    {
                        // Visibility from calculations is honoured only when the template asks for
                        // it; otherwise hidden fields print too.
                        if (template.PdfExportUseVisible && !calculationRunner.IsFieldPositionVisible(fieldPosition))
                        {
                            continue;
                        }

                        // A position with no stored value gets an empty string and is skipped
                        // below, unless it is a file attachment.
                        var textValue = allValues.ContainsKey(fieldPosition.FieldId) ? allValues[fieldPosition.FieldId].Value : "";

                        bool hasContent = !String.IsNullOrEmpty(textValue);
                        
                        // Attachment collections always show their count, even without a value
                        if (allFields[fieldPosition.FieldId].Type == Contracts.Template.Enums.FieldType.FileAttachment)
                        {
                            hasContent = true;
                        }

                        if (hasContent)
                        {
                            // Only X, Y, W and H of the padded result are used here: X and Y are
                            // added to the position's own coordinates, and W and H replace the
                            // size outright.
                            var paddedFieldPosition = TablePositionHelper.GeneratePaddingValues(fieldPosition, allFields[fieldPosition.FieldId]);

                            // Example: offset 0, padding X 2, position X 100 and scale 0.75 give
                            // newX = (2 + 100) * 0.75 = 76.5.
                            var newX = xOffset + (paddedFieldPosition.X + fieldPosition.X) * scale;
                            var newY = yOffset + (paddedFieldPosition.Y + fieldPosition.Y) * scale;
                            var newHeight = paddedFieldPosition.H * scale;
                            var newWidth = paddedFieldPosition.W * scale;
                            // A zero or negative size after padding means there is no room to
                            // draw, so the position is skipped.
                            if (newHeight <= 0 || newWidth <= 0) continue;

                            var convertedRect = pdfPage.ConvertRectangle(new RectF(newX, newY, newWidth, newHeight));
                            // The font size defaults to 10, and the unscaled size is used to work
                            // out the default line height.
                            int fontSize = fieldPosition.FontSize ?? 10;
                            float fontSizeNew = fontSize * scale;
                            // Without an explicit line height, the default is the larger of
                            // ceil(1.1 * size) and size + 2, so the +2 wins below size 20 and the
                            // 10% wins above it. For example, size 10 gives max(11, 12) = 12, and
                            // size 30 gives max(33, 32) = 33.
                            var lineHeight = (float?)fieldPosition.LineHeight ?? (float)Math.Max(Math.Ceiling(fontSize * 1.1), fontSize + 2);
                            float lineHeightNew = lineHeight * scale;
                            // The colour comes from the calculation runner, so conditional
                            // colouring applies, and is then converted from hex.
                            var color = ColorUtils.HexToRGBA(calculationRunner.GetFieldPositionColor(fieldPosition));
                            var fontName = fieldPosition.FontName ?? "Verdana";
                            // Display text is formatted for the field type and may draw on item
                            // collections for choice labels; a missing value or a null result
                            // gives an empty string.
                            var displayText = allValues.ContainsKey(fieldPosition.FieldId) ? TextFieldHelper.GetDisplayText(allValues[fieldPosition.FieldId], allFields[fieldPosition.FieldId], itemCollections) ?? "" : "";

                            var alignment = TemplateHelper.ConvertAlignment(fieldPosition.Align);

                            logger.Log(LogLevel.Debug, $"{newX} {newY} {newHeight} {newWidth} {allFields[fieldPosition.FieldId].Name}");

                            // The debug rectangle is drawn before the content so the content sits
                            // on top of it.
                            if (drawDebugElements)
                            {
                                pdfPage.DrawBox(convertedRect, Constants.COLOR_DEBUG_LIGHT);
                            }

                            // Each field type has its own drawing rule; types without a case, such
                            // as a table itself, draw nothing but the optional debug box.
                            switch (allFields[fieldPosition.FieldId].Type)
                            {
                                case Contracts.Template.Enums.FieldType.Number:
                                case Contracts.Template.Enums.FieldType.Date:
                                case Contracts.Template.Enums.FieldType.Time:
                                case Contracts.Template.Enums.FieldType.DateTime:
                                case Contracts.Template.Enums.FieldType.Rating:
                                case Contracts.Template.Enums.FieldType.YesNo:
                                case Contracts.Template.Enums.FieldType.RadioGroup:
                                    // Blank display text, for example a formatter returning
                                    // whitespace, draws nothing even though the raw value was
                                    // non-empty.
                                    if (!string.IsNullOrWhiteSpace(displayText))
                                    {
                                        pdfPage.DrawTextBox(convertedRect, color, alignment, displayText, fontSizeNew, fontName, false, drawDebugElements);
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.TextBox:
                                case Contracts.Template.Enums.FieldType.DropDown:
                                    if (!string.IsNullOrWhiteSpace(displayText))
                                    {
                                        // A text box or drop-down wraps over several lines only
                                        // when the position enables it, and uses the scaled line
                                        // height to do so.
                                        if (fieldPosition.WrapText ?? false)
                                        {
                                            pdfPage.DrawTextArea(convertedRect, color, alignment, displayText, fontSizeNew, fontName, false, lineHeightNew, drawDebugElements);
                                        }
                                        else
                                        {
                                            pdfPage.DrawTextBox(convertedRect, color, alignment, displayText, fontSizeNew, fontName, false, drawDebugElements);
                                        }
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.TextArea:
                                    if (!string.IsNullOrWhiteSpace(displayText))
                                    {
                                        pdfPage.DrawTextArea(convertedRect, color, alignment, displayText, fontSizeNew, fontName, false, lineHeightNew, drawDebugElements);
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.CheckBox:
                                case Contracts.Template.Enums.FieldType.CheckBoxGroup:
                                    // Indexing allValues directly cannot miss here, because
                                    // reaching this branch needs a non-empty value, which only
                                    // comes from an entry in allValues. ItemId picks the option
                                    // within a checkbox group.
                                    if (CheckboxHelper.IsChecked(allValues[fieldPosition.FieldId], allFields[fieldPosition.FieldId], fieldPosition.ItemId))
                                    {

                                        // DisplayType picks the mark drawn for a checked item;
                                        // null counts as 0.
                                        switch (fieldPosition.DisplayType ?? 0)
                                        {
                                            // A tick is three points as fractions of the box: left
                                            // edge at 4/7 height, bottom at 3/7 width, and top
                                            // right at 1/6 height. A 14 x 14 box gives (0, 8), (6,
                                            // 14) and (14, 2.33) from its top-left.
                                            case 1:
                                                pdfPage.DrawLine(
                                                    new List<PointF>
                                                    {
                                                        pdfPage.ConvertPoint(new PointF(newX, newY + newHeight / 7 * 4)),
                                                        pdfPage.ConvertPoint(new PointF(newX + newWidth / 7 * 3, newY + newHeight)),
                                                        pdfPage.ConvertPoint(new PointF(newX + newWidth, newY + newHeight / 6))
                                                    }, color, 1);
                                                break;
                                            // Types 3 and 4 both draw an outlined oval filling the
                                            // rectangle.
                                            case 3:
                                            case 4:
                                                pdfPage.DrawOval(convertedRect, color);
                                                break;
                                            case 5:
                                                pdfPage.DrawFilledOval(convertedRect, color, color);
                                                break;
                                            // Type 0, 2 and any type without its own case fall
                                            // back to the cross drawn from corner to corner.
                                            default:
                                                // Draws an X
                                                pdfPage.DrawLine(new List<PointF> { pdfPage.ConvertPoint(new PointF(newX, newY)), pdfPage.ConvertPoint(new PointF(newX + newWidth, newY + newHeight)) }, color, 1);
                                                pdfPage.DrawLine(new List<PointF> { pdfPage.ConvertPoint(new PointF(newX, newY + newHeight)), pdfPage.ConvertPoint(new PointF(newX + newWidth, newY)) }, color, 1);

                                                break;
                                        }
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.Signature:
                                case Contracts.Template.Enums.FieldType.eSignatureInitials:
                                case Contracts.Template.Enums.FieldType.eSignature:
                                    // A value starting with "{" is taken as a JSON signature
                                    // record pointing to a stored image; anything else is read as
                                    // stroke segments.
                                    if (!string.IsNullOrEmpty(textValue) && textValue.IndexOf("{") == 0)
                                    {
                                        //We will have a Json value of Signature name, file id, draw file id etc, so we need to load the Autograph and not the signature image
                                        var signatureJson = SignatureHelper.GetSignatureValue(allValues[fieldPosition.FieldId].Value);
                                        // A record without a FileId draws nothing; the image is
                                        // loaded as PNG.
                                        if (signatureJson?.FileId != null)
                                        {
                                            await DrawImage(fileManager, signatureJson.FileId.ToString(), null, pdfPage, convertedRect, alignment, logger, FileExtension.Png);
                                        }
                                    }
                                    else
                                    {
                                        // Segment coordinates are scaled and then placed relative
                                        // to the field's top-left corner, ignoring the field's
                                        // width and height.
                                        var segments = SignatureHelper.ValueToDrawingSegments(textValue);
                                        var fp = new List<PointF>();
                                        foreach (var segment in segments)
                                        {
                                            var s1X = segment.X1 * scale;
                                            var s1Y = segment.Y1 * scale;
                                            var s2X = segment.X2 * scale;
                                            var s2Y = segment.Y2 * scale;
                                            // Points collect into one polyline, which is drawn and
                                            // restarted whenever a segment does not continue from
                                            // the last stored point.
                                            if (fp.Count == 0)
                                            {
                                                fp.Add(pdfPage.ConvertPoint(new PointF(newX + s1X, newY + s1Y)));
                                                fp.Add(pdfPage.ConvertPoint(new PointF(newX + s2X, newY + s2Y)));
                                            }
                                            else
                                            {
                                                var last = fp.Last();
                                                if (last.X == s1X && last.Y == s1Y)
                                                {
                                                    fp.Add(pdfPage.ConvertPoint(new PointF(newX + s2X, newY + s2Y)));
                                                }
                                                else
                                                {
                                                    pdfPage.DrawLine(fp, color, 1);
                                                    fp = new List<PointF>();
                                                    fp.Add(pdfPage.ConvertPoint(new PointF(newX + s1X, newY + s1Y)));
                                                    fp.Add(pdfPage.ConvertPoint(new PointF(newX + s2X, newY + s2Y)));
                                                }
                                            }
                                        }

                                        // The last open polyline is only drawn here, after the
                                        // loop.
                                        if (fp.Count > 0)
                                        {
                                            pdfPage.DrawLine(fp, color, 1);
                                        }
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.Image:
                                    if (!string.IsNullOrEmpty(textValue))
                                    {
                                        // Inline data URIs are not drawn; continue moves on to the
                                        // next field position, not just out of the switch.
                                        if (textValue.StartsWith("data:"))
                                        {
                                            logger.Log(LogLevel.Error, "Tried to draw a data image");
                                            continue;
                                        }
                                        var imageValue = ImageHelper.GetImageValue(textValue);
                                        // Either a FileId or an AttachmentId is required; if both
                                        // exist, DrawImage uses FileId.
                                        if (string.IsNullOrWhiteSpace(imageValue?.FileId) && string.IsNullOrWhiteSpace(imageValue?.AttachmentId))
                                        {
                                            continue;
                                        }
                                        // Only image fields pass the page scale on to DrawImage;
                                        // every other image call uses the default of 1.
                                        await DrawImage(fileManager, imageValue.FileId, imageValue.AttachmentId, pdfPage, convertedRect, alignment, logger, FileExtension.Jpeg, scale);
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.GPS:
                                    // DisplayType 0 draws the stored map image, always
                                    // left-aligned; null or any other type prints the formatted
                                    // text instead.
                                    switch (fieldPosition.DisplayType)
                                    {
                                        case 0:
                                            var gpsValue = GPSHelper.GetGPSValue(allValues[fieldPosition.FieldId].Value);
                                            if (gpsValue != null && !(string.IsNullOrEmpty(gpsValue.FileId) && string.IsNullOrEmpty(gpsValue.AttachmentId)))
                                            {
                                                await DrawImage(fileManager, gpsValue.FileId, gpsValue.AttachmentId, pdfPage, convertedRect, FieldAlignment.Left, logger);
                                            }
                                            break;
                                        default:
                                            pdfPage.DrawTextBox(convertedRect, color, alignment, displayText, fontSizeNew, fontName, false, drawDebugElements);
                                            break;
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.Sketch:
                                    // Two layers are drawn in order: the background image first,
                                    // then the PNG drawing, so the strokes end up on top.
                                    var sketchPaths = SketchHelper.GetSketchValue(allValues[fieldPosition.FieldId].Value);
                                    if (!string.IsNullOrWhiteSpace(sketchPaths.FileId) || !string.IsNullOrWhiteSpace(sketchPaths.AttachmentId))
                                    {
                                        // This should draw the background image
                                        await DrawImage(fileManager, sketchPaths.FileId, sketchPaths.AttachmentId, pdfPage, convertedRect, alignment, logger);
                                    }
                                    if (!string.IsNullOrWhiteSpace(sketchPaths.DrawFileId) || !string.IsNullOrWhiteSpace(sketchPaths.DrawAttachmentId))
                                    {
                                        // This should draw the sketch over the background
                                        await DrawImage(fileManager, sketchPaths.DrawFileId, sketchPaths.DrawAttachmentId, pdfPage, convertedRect, alignment, logger, FileExtension.Png);
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.FileAttachment:
                                    // Attachments are counted from the raw value; with no value
                                    // this still prints a count, as set earlier.
                                    var attachments = FileAttachmentHelper.GetFileAttachmentValue(textValue);
                                    int count = attachments.Count;
                                    // Gives "1 Attachment", but "0 Attachments" or "3 Attachments"
                                    // for other counts.
                                    var displayAttachmentText = count.ToString() + " Attachment" + (count != 1 ? "s" : "");
                                    if (!string.IsNullOrWhiteSpace(displayAttachmentText))
                                    {
                                        pdfPage.DrawTextBox(convertedRect, color, alignment, displayAttachmentText, fontSizeNew, fontName, false, drawDebugElements);
                                    }
                                    break;
                                case Contracts.Template.Enums.FieldType.Audio:
                                    var audio = FileAttachmentHelper.GetAudioValue(textValue);
                                    // An unreadable audio value skips this position entirely.
                                    if (audio == null) continue;
                                    // The caption is the formatted length, a dash, then the
                                    // recording name.
                                    var displayCaptionText = FileAttachmentHelper.FormatAudioLength(audio.Length) + " - " + audio.Name;
                                    if (!string.IsNullOrWhiteSpace(displayCaptionText))
                                    {
                                        pdfPage.DrawTextBox(convertedRect, color, alignment, displayCaptionText, fontSizeNew, fontName, false, drawDebugElements);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // A template without pages has no backgrounds to draw over, so its content is laid out
            // as a generated list instead, on pages the form creates itself.
            if (template.Pages == null || template.Pages.Count == 0)
            {
                var builder = new ListViewBuilder(fileManager, itemCollections, template, allValues, calculationRunner);
                var elements = builder.GetListViewElements();

                await DrawElements(form, elements);
            }

            return form;
        }

        /// <summary>
        /// Lays elements out in a flow: currentY tracks the vertical position below the top margin,
        /// and currentX tracks the position within a horizontal row. A new page starts whenever the
        /// next element would cross the bottom margin.
        /// </summary>
        private async Task DrawElements(IPdfGeneratorForm form, List<BaseElement> elements)
        {
            // Page margins and indents in page units; nesting shifts an element right by 10 per
            // level.
            int marginTop = 40;
            int marginSide = 46;
            int marginBottom = 40;
            int nestedIndent = 10;
            int leftBorderThickness = 4;
            int leftBorderSpacing = 4;

            // The list view starts on a fresh page created from the form.
            CorePdfGeneratorPage pdfPage = form.CreatePage();

            float currentY = 0.0f;
            float currentX = 0.0f;

            bool previousElementHadLeftBorder = false;

            foreach (var elementToPrint in elements)
            {
                // A reset element returns the layout to the left edge, ending any horizontal row;
                // the vertical position is left as it is.
                if (elementToPrint is ResetLayoutElement)
                {
                    currentX = 0;
                }

                // Begin runs before measuring, so it can prepare the element on the current page;
                // if a page break follows, DrawElement and End get the new page instead.
                await elementToPrint.Begin(pdfPage);

                // The very first element gets no top margin; later ones use their own MarginTop.
                var topMargin = (currentY > 0) ? elementToPrint.MarginTop : 0;
                var x = (elementToPrint.NestedLevel * nestedIndent) + marginSide + currentX;
                var y = currentY + topMargin;
                // The nesting indent is taken off both sides. For example, width 595, level 1 and
                // currentX 0 give x = 10 + 46 = 56 and printable width 595 - 46 - 56 - 10 = 483,
                // or 475 with a left border.
                var printableWidth = pdfPage.Width - marginSide - x - (elementToPrint.NestedLevel * nestedIndent);

                if (elementToPrint.LeftBorder)
                {
                    printableWidth -= leftBorderThickness + leftBorderSpacing;
                }

                var size = elementToPrint.GetSize(pdfPage, (int)printableWidth);

                var pdfPrintY = marginTop + y;

                // Only one break is taken per element, so an element taller than the usable height
                // is still drawn once, from the top margin of the new page.
                if ((pdfPrintY + size.H) > pdfPage.MediaBox.H - marginBottom)
                {
                    pdfPage = form.CreatePage();
                    // On the new page the element sits at the top margin without its own top
                    // margin. currentY is then set from this y, so the next element does get its
                    // margin.
                    y = 0;
                    pdfPrintY = marginTop;
                }

                if (elementToPrint.LeftBorder)
                {
                    var lineY1 = pdfPrintY - topMargin;
                    var lineX1 = x;
                    var lineHeight = size.H + topMargin;

                    // When the previous element also had a border, the line starts topMargin
                    // higher to bridge the gap, so stacked bordered elements form one continuous
                    // bar.
                    if (previousElementHadLeftBorder == false)
                    {
                        lineY1 += topMargin;
                    }

                    // The line is centred in the border strip: integer 4 / 2 puts it 2 units right
                    // of x, with a stroke 4 wide.
                    pdfPage.DrawLine(new List<PointF> { pdfPage.ConvertPoint(new PointF(lineX1 + (leftBorderThickness / 2), lineY1)), pdfPage.ConvertPoint(new PointF(lineX1 + (leftBorderThickness / 2), lineY1 + lineHeight)) }, ColorUtils.HexToRGBA("#eee"), leftBorderThickness);

                    // The element itself is drawn to the right of the border strip and its
                    // spacing.
                    x += leftBorderThickness + leftBorderSpacing;
                }

                elementToPrint.DrawElement(pdfPage, new RectF(x, pdfPrintY, size.W, size.H));

                // A vertical element moves the next one below it. A horizontal one keeps the row's
                // starting height, minus the margin just added so the next element can add its
                // own, and moves right by its width.
                if (elementToPrint.LayoutDirection == Direction.Vertical)
                {
                    currentY = y + size.H;
                }
                else if (elementToPrint.LayoutDirection == Direction.Horizontal)
                {
                    currentY = y - topMargin;
                    currentX += size.W;
                }

                elementToPrint.End(pdfPage);

                previousElementHadLeftBorder = elementToPrint.LeftBorder;
            }
        }

        /// <summary>
        /// Any failure, including a malformed or missing id that makes the Guid constructor throw,
        /// is logged and leaves that area blank rather than stopping the render.
        /// </summary>
        private async Task DrawImage(IFileStreamGetter fileStreamGetter, string fileId, string attachmentId, CorePdfGeneratorPage page, RectF rect, FieldAlignment alignment, ILogger logger, FileExtension fileExtension = FileExtension.Jpeg, float scale = 1)
        {
            try
            {
                // fileId takes priority; attachmentId is only used when fileId is null or empty.
                using (var input = !string.IsNullOrEmpty(fileId) ? await fileStreamGetter.GetImageStreamForFile(new Guid(fileId), fileExtension) : await fileStreamGetter.GetImageStreamForAttachment(new Guid(attachmentId), fileExtension))
                {
                    // A null stream from the file getter draws nothing and is not treated as an
                    // error.
                    if (input != null)
                    {
                        var image = page.LoadImage(input, fileExtension);

                        page.DrawImage(image, rect, alignment, scale);
                    }
                }
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "Error drawing image"); // Even if the image doesn't draw, I'd rather have a valid PDF with an error than no file at all
            }
        }

        /// <summary>
        /// Fetches the template page's original PDF as its background; the result may be null,
        /// which the caller's dispose loop allows.
        /// </summary>
        private async Task<Stream> GetPdfPageBackground(IFileStreamGetter fileStreamGetter, PageDto page)
        {
            return await fileStreamGetter.GetStreamForFile(page.OriginalPdfFileId);
        }

        /// <summary>
        /// Pages are taken in ascending Number order, which fixes both the page order in the output
        /// and the index pairing with the background streams; a null page list gives an empty
        /// result.
        /// </summary>
        private static List<PageDto> GetPagesToPrint(TemplateDto template, List<int> selectedPages, Dictionary<Guid, ValueDto> allValues, CalculationRunner calculationRunner)
        {
            var pagesToPrint = new List<PageDto>();

            if (template.Pages != null)
            {
                foreach (var page in template.Pages.OrderBy(x => x.Number))
                {
                    // Pages hidden by calculations are dropped only when the template says to
                    // export by visibility.
                    if (template.PdfExportUseVisible && !calculationRunner.IsPageVisible(page))
                    {
                        continue;
                    }

                    if (ShouldIncludePage(selectedPages, page, allValues))
                    {
                        pagesToPrint.Add(page);
                    }
                }
            }

            return pagesToPrint;
        }

        /// <summary>
        /// A page must be in the selection, where a null or empty selection means every page, and
        /// must also meet its minimum count of filled fields if it sets one.
        /// </summary>
        private static bool ShouldIncludePage(List<int> selectedPages, PageDto page, Dictionary<Guid, ValueDto> allValues)
        {
            if (selectedPages == null || selectedPages.Count == 0 || selectedPages.Contains(page.Number))
            {
                // A minimum with no field positions can never be met, so the page is left out.
                if (page.MinimumValues != null)
                {
                    if (page.FieldPositions == null)
                    {
                        return false;
                    }
                    // Counts positions, not distinct fields, whose value is non-null and
                    // non-empty; a field placed twice counts twice. For example, a minimum of 2
                    // with positions filled, empty, filled gives 2, so the page is included.
                    return page.MinimumValues.Value <= page.FieldPositions.Select(x => allValues.ContainsKey(x.FieldId) && allValues[x.FieldId].Value != null && allValues[x.FieldId].Value.Length > 0).Where(x => x).Count();
                }
                return true;
            }
            return false;
        }
    }
}
