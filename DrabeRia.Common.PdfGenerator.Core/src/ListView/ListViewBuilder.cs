/*
 * Flattens a template's first data layout into an ordered list of drawable list-view elements for
 * the PDF. GetListViewElements walks tabs, sections and positions in SortNumber order, keeping
 * only those the CalculationRunner reports visible, and emits a tab header, section header, field
 * header and then the field's value elements. Values come from allValues by field Id. Table fields
 * expand into one block per row up to the last non-empty row, with a column header and value
 * elements per column. GetListViewElementsForField maps a field type and raw value string to the
 * concrete elements.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.PdfGenerator.Core.ListView;
using DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class ListViewBuilder
    {
        private IFileStreamGetter fileStreamGetter;
        /// <summary>
        /// Searched by Id when a field or column names an item collection, whose items then replace
        /// the field's own items.
        /// </summary>
        private IEnumerable<ItemCollectionDto> itemCollections;
        private TemplateDto template;
        /// <summary>
        /// Saved values keyed by field Id; a field with no entry is rendered as if its value were
        /// empty.
        /// </summary>
        private Dictionary<Guid, ValueDto> allValues;
        /// <summary>
        /// Decides visibility of tabs, sections and positions; a hidden one contributes no
        /// elements, nor do any of its children.
        /// </summary>
        private CalculationRunner calculationRunner;

        public ListViewBuilder(IFileStreamGetter fileStreamGetter, IEnumerable<ItemCollectionDto> itemCollections, 
            TemplateDto template, Dictionary<Guid, ValueDto> allValues, CalculationRunner calculationRunner)
        {
            this.fileStreamGetter = fileStreamGetter;
            this.itemCollections = itemCollections;
            this.template = template;
            this.allValues = allValues;
            this.calculationRunner = calculationRunner;
        }

        /// <summary>
        /// Returns the value elements for one field or table cell, chosen by fieldType. The list
        /// can be empty (for example an eSignature with no file id, or unparsable Audio), leaving
        /// only the header. Both callers pass "" rather than null for a missing value. displayText
        /// is used only by the text fallbacks.
        /// </summary>
        private List<BaseElement> GetListViewElementsForField(FieldType fieldType, string value, 
            string displayText, string align,
            BackgroundCropDimension backgroundCropDimensions,
            bool? requireMapImage,
            IList<ItemDto> items,
            Guid? itemCollectionId,
            IList<CheckBoxGroupItem> checkBoxGroupItems)
        {
            var elements = new List<BaseElement>();

            switch (fieldType)
            {
                case FieldType.GPS:
                    // A null requireMapImage counts as false, so the GPS field falls back to its
                    // display text.
                    if (requireMapImage ?? default)
                    {
                        var gpsValue = GPSHelper.GetGPSValue(value);
                        elements.Add(new ImageElement(this.fileStreamGetter, gpsValue?.FileId, FileExtension.Jpeg));
                    }
                    else
                    {
                        elements.Add(new TextElement(displayText));
                    }
                    break;
                case FieldType.CheckBox:
                    var boolValue = false;
                    // TryParse is case-insensitive and leaves false on failure, so an empty or
                    // unrecognised value draws an unchecked box.
                    bool.TryParse(value, out boolValue);
                    elements.Add(new CheckBoxElement(boolValue));
                    break;
                case FieldType.CheckBoxGroup:
                    // Starts from the field's own items; a set itemCollectionId replaces them with
                    // that collection's items, or with null if no collection has that Id, which
                    // yields no checked items.
                    var filteredCheckBoxItems = items;
                    if (itemCollectionId != null)
                    {
                        filteredCheckBoxItems = this.itemCollections.FirstOrDefault(x => x.Id == itemCollectionId.Value)?.Items;
                    }
                    // Maps each selected ItemId to its ItemDto in the order of checkBoxGroupItems,
                    // dropping ids with no matching item; e.g. selections [B, X, A] over items {A,
                    // B} give [B, A]. Table cells pass null selections, so they always get an
                    // empty list and only value is forwarded.
                    var checkedItems = filteredCheckBoxItems != null && checkBoxGroupItems != null
                        ? checkBoxGroupItems.Where(x => filteredCheckBoxItems.Any(item => item.Id == x.ItemId)).Select(x => filteredCheckBoxItems.First(item => item.Id == x.ItemId)).ToList() 
                        : new List<ItemDto>();
                    elements.Add(new CheckBoxGroupElement(checkedItems, value));
                    break;
                case FieldType.Signature:
                    // A value starting with "{" is parsed for a stored file id and drawn as a PNG
                    // image, or adds nothing if no id is found; any other value, including an
                    // empty one, is treated as stroke data.
                    if (!string.IsNullOrEmpty(value) && value.IndexOf("{") == 0)
                    {
                        var signatureValue = SignatureHelper.GetSignatureValue(value);
                        if (signatureValue?.FileId != null)
                        {
                            elements.Add(new ImageElement(fileStreamGetter, signatureValue.FileId.ToString(), 
                                FileExtension.Png, true));
                        }
                    }
                    else
                    {
                        var segments = SignatureHelper.ValueToDrawingSegments(value);
                        elements.Add(new SignatureElement(segments.ToList(), backgroundCropDimensions));
                    }
                    break;
                case FieldType.eSignatureInitials:
                case FieldType.eSignature:
                    // Both kinds render only when a file id is found; otherwise the field gets no
                    // value element.
                    var signatureValue1 = SignatureHelper.GetSignatureValue(value);
                    if (signatureValue1?.FileId != null)
                    {
                        elements.Add(new ImageElement(fileStreamGetter, signatureValue1.FileId.ToString(), 
                            FileExtension.Png, true));
                    }
                    break;
                case FieldType.Sketch:
                    // The element is added even when parsing yields null, in which case both ids
                    // passed are null.
                    var sketchValue = SketchHelper.GetSketchValue(value);
                    elements.Add(new SketchElement(fileStreamGetter, sketchValue?.DrawFileId, sketchValue?.FileId, 
                        TemplateHelper.ConvertAlignment(align)));
                    break;
                case FieldType.Image:
                    var imageValue = ImageHelper.GetImageValue(value);
                    elements.Add(new ImageElement(fileStreamGetter, imageValue?.FileId, FileExtension.Jpeg));
                    break;
                case FieldType.FileAttachment:
                    // Each attachment adds two elements: its name as text, then its formatted size
                    // as a SubTextElement.
                    var fileAttachmentValue = FileAttachmentHelper.GetFileAttachmentValue(value);
                    foreach (var fileAttachment in fileAttachmentValue)
                    {
                        elements.Add(new TextElement(fileAttachment.Name));
                        elements.Add(
                            new SubTextElement(
                                FileAttachmentHelper.FormatFileSize(fileAttachment.Size)
                            )
                        );
                    }
                    break;
                case FieldType.Audio:
                    // Rendered as one line "<formatted length> - <name>" when parsed; a null
                    // result adds nothing.
                    var audio = FileAttachmentHelper.GetAudioValue(value);
                    if (audio != null)
                    {
                        elements.Add(new TextElement(
                            $"{FileAttachmentHelper.FormatAudioLength(audio.Length)} - {audio.Name}"
                        ));
                    }
                    break;
                default:
                    // Any type not handled above draws the precomputed display text.
                    elements.Add(new TextElement(displayText));
                    break;
            }

            return elements;
        }

        /// <summary>
        /// Builds the whole list in reading order. Each visible tab gives a TabElement and each
        /// visible section a SectionElement. Each visible position whose FieldId matches a template
        /// field then gives a FieldHeaderElement followed by value elements. Only DataLayouts[0] is
        /// read; with no layouts the result is empty. Positions pointing at unknown fields are
        /// skipped.
        /// </summary>
        public List<BaseElement> GetListViewElements()
        {
            var elements = new List<BaseElement>();

            // Check if template has data layouts
            if (this.template.DataLayouts != null && this.template.DataLayouts.Count > 0)
            {
                // Loop through all the tabs
                foreach (var tab in this.template.DataLayouts[0].DataLayoutTabs.OrderBy(x => x.SortNumber))
                {
                    // Check if tab is visible
                    if (this.calculationRunner.IsTabVisible(tab))
                    {
                        // Add tab element
                        elements.Add(new TabElement(tab.Name));

                        // Check if tab has sections
                        if (tab.Sections != null)
                        {
                            // Loop throgugh all the sections
                            foreach (var section in tab.Sections.OrderBy(x => x.SortNumber))
                            {
                                // Check if section is visible
                                if (this.calculationRunner.IsSectionVisible(section))
                                {
                                    // Add section element
                                    elements.Add(new SectionElement(section.Name));

                                    // Check if section has positions
                                    if (section.Positions != null)
                                    {
                                        // Loop through all the positions
                                        foreach (var position in section.Positions.OrderBy(x => x.SortNumber))
                                        {
                                            // Check if position is visible
                                            if (this.calculationRunner.IsPositionVisible(position))
                                            {
                                                // Find the field
                                                var fieldDto = this.template.Fields.FirstOrDefault(x => x.Id == position.FieldId);

                                                // Check if field is found
                                                if (fieldDto != null)
                                                {
                                                    // Find the value
                                                    var value = this.allValues.ContainsKey(fieldDto.Id) ? this.allValues[fieldDto.Id] : null;

                                                    // Check if table
                                                    if (fieldDto.Type == FieldType.Table)
                                                    {
                                                        // Add the table name
                                                        elements.Add(new FieldHeaderElement(fieldDto.Name));

                                                        // Number of rows to render: the highest zero-based
                                                        // RowNumber plus one among rows with at least one
                                                        // non-empty cell. E.g. non-empty rows 0 and 2 give
                                                        // 3, so empty row 1 is still drawn with blank cells,
                                                        // while trailing empty rows are dropped.
                                                        int maxRow;

                                                        // Max over an empty sequence throws
                                                        // InvalidOperationException, which happens when
                                                        // every row is empty; a null value or Rows reaches
                                                        // ?? 0 without throwing.
                                                        try
                                                        {
                                                            maxRow = value?.Rows?
                                                            .Where(rowValue => rowValue.Columns != null && rowValue.Columns.Any(cellValue => !string.IsNullOrEmpty(cellValue.Value)))
                                                            .Max(x => x.RowNumber + 1) ?? 0;
                                                        }
                                                        catch (System.InvalidOperationException)
                                                        {
                                                            // When there are no values in this collection.
                                                            maxRow = 0;
                                                        }

                                                        // Loop over table rows
                                                        for (var rowNumber = 1; rowNumber <= maxRow; rowNumber++)
                                                        {
                                                            // The loop counts from 1 for display while stored
                                                            // RowNumber is zero-based; a missing row gives null
                                                            // and blank cells.
                                                            var row = value?.Rows?.FirstOrDefault(x => x.RowNumber == rowNumber - 1);

                                                            // Every header in this table receives the same
                                                            // maxRow, so they are all sized alike.
                                                            elements.Add(new RowHeaderElement(rowNumber, maxRow));

                                                            // Loop through columns
                                                            foreach (var column in fieldDto.Columns.OrderBy(x => x.SortOrder))
                                                            {
                                                                // The column header is repeated for every row and
                                                                // flagged with LeftBorder like the cell's value
                                                                // elements.
                                                                elements.Add(new ColumnHeaderElement(column.Name) { LeftBorder = true});

                                                                // Empty string when the row, the column entry or its
                                                                // Value is missing, so type-specific parsing always
                                                                // gets a non-null string.
                                                                var columnValue = row?.Columns?.FirstOrDefault(x => x.ColumnNumber == column.ColumnNumber)?.Value ?? "";

                                                                // The column's stored type is cast to FieldType, and
                                                                // display text is resolved against the column's own
                                                                // items or item collection, defaulting to "".
                                                                var columnDisplayText =
                                                                    TextFieldHelper.GetDisplayText((FieldType) column.Type, columnValue,
                                                                        column.Items, column.ItemCollectionTemplateId,
                                                                        this.itemCollections) ?? "";

                                                                // Table cells carry no crop dimensions, so signature
                                                                // strokes in a cell are given a null crop.
                                                                BackgroundCropDimension backgroundCropDimension = null;

                                                                var elementsForField = GetListViewElementsForField((FieldType) column.Type, columnValue, columnDisplayText,
                                                                    column.Align, backgroundCropDimension, column.RequireMapImage, column.Items, column.ItemCollectionTemplateId, null);

                                                                // Flags every value element of the cell with
                                                                // LeftBorder, matching its column header.
                                                                foreach (var element in elementsForField)
                                                                {
                                                                    element.LeftBorder = true;
                                                                }

                                                                elements.AddRange(elementsForField);
                                                            }

                                                            // Appended after each row's cells, following the
                                                            // horizontally laid-out RowHeaderElement; it draws
                                                            // nothing and measures zero.
                                                            elements.Add(new ResetLayoutElement());
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Add the field name
                                                        elements.Add(new FieldHeaderElement(fieldDto.Name));

                                                        // value may be null here; a null display text
                                                        // becomes "".
                                                        var displayText = TextFieldHelper.GetDisplayText(value, fieldDto, itemCollections) ?? "";
                                                        // A missing entry and a null Value both become ""
                                                        // before type-specific parsing.
                                                        var valueValue = value != null ? value.Value : "";
                                                        if (valueValue == null) valueValue = "";
                                                        // Unlike table cells, top-level fields pass their
                                                        // crop dimensions and the position's check-box
                                                        // selections.
                                                        elements.AddRange(GetListViewElementsForField(fieldDto.Type, valueValue,
                                                            displayText, fieldDto.Align, fieldDto.BackgroundCropDimensions, fieldDto.RequireMapImage, fieldDto.Items, fieldDto.ItemCollectionTemplateId, position.CheckBoxGroupItems));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return elements;
        }
    }
}
