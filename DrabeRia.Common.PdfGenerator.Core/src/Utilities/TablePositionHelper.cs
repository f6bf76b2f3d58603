/*
 * Expands a table field into one field, position and value per cell, and works out the padded
 * content box of any field. GetTableFields makes a TableField for each column and row, with crop
 * rectangles built from GetRowHeights and GetColumnWidths. CreateTablePositions and GetTableValues
 * find cells in a dictionary keyed by (table field Id, column number, zero-based row), so that
 * dictionary must already hold every key they ask for, or the indexer throws KeyNotFoundException.
 * RowValue reads and writes cell data inside the Rows and Columns of its parent ValueDto.
 * GeneratePaddingValues turns a position's size, padding and display settings into a content box
 * plus four paddings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public class TablePositionHelper
    {

        /// <summary>
        /// Returns an empty list for a null or non-table field. Columns are the outer loop and rows
        /// the inner loop, so the output is grouped column by column. The hidden and transparent
        /// tests depend only on the column, so each column gives either all of its rows or none.
        /// </summary>
        internal static List<FieldPositionDto> CreateTablePositions(FieldPositionDto fpvm, FieldDto field, Dictionary<Tuple<Guid, int, int>, TableField> allTableFields)
        {
            var result = new List<FieldPositionDto>();

            if (field != null && field.Type == FieldType.Table)
            {
                // A row count on the position wins over the template's count. If both are null,
                // .Value throws InvalidOperationException.
                var numberOfRows = fpvm.NumberOfRows ?? field.RowCount.Value;
                // StartingRow is 1-based and maps onto zero-based row keys. For example,
                // StartingRow 3 with r 0 looks up row 2.
                var startingRow = fpvm.StartingRow ?? 1;

                // GetRowHeights falls back to the same row count as above, so rowHeights has one
                // entry per r and is indexed by r, not by actualRowNumber.
                var rowHeights = GetRowHeights(field, fpvm);
                var colWidths = GetColumnWidths(field, fpvm);

                var columns = field.Columns;

                for (var c = 0; c < columns.Count; c++)
                {
                    // This is the position's per-column override, matched by ColumnId. It is null
                    // when the position has no Columns or no entry for this column.
                    var rowPos = fpvm.Columns?.FirstOrDefault(x => x.ColumnId == columns[c].Id);

                    // '==' binds tighter than '??'. An override's Hidden value therefore wins when
                    // it is set; otherwise the column's Hidden flag hides the column when it
                    // equals 1.
                    if (rowPos?.Hidden ?? columns[c].Hidden == 1)
                        continue;

                    // y is the running vertical offset from the table's top. It advances by the
                    // full row height after each emitted cell.
                    var y = 0;
                    for (var r = 0; r < numberOfRows; r++)
                    {
                        var actualRowNumber = r + startingRow - 1;

                        // The ternary applies to the whole '&&' test. An override with
                        // SchemaVersion > 0 decides transparency; in every other case the template
                        // column decides.
                        if (rowPos != null && rowPos.SchemaVersion > 0 ? rowPos.Transparent != true : columns[c].Transparent != true)
                        {
                            // Each cell gets H = height - 1, while y moves by the full height,
                            // which leaves a one-unit gap between rows. Rows of 20 and 21 give
                            // cells at y 0 and 20 with H 19 and 20. W is 0 when the column width
                            // is null. FieldId comes from the dictionary lookup and throws if
                            // GetTableFields made no such cell.
                            var height = rowHeights[r];

                            //Create detail field position from table position

                            var template = new FieldPositionDto
                            {
                                X = fpvm.X + (rowPos != null ? rowPos.X : columns[c].X),
                                Y = fpvm.Y + y,
                                W = colWidths[c].HasValue ? colWidths[c].Value : 0,
                                H = height - 1,
                                FontSize = fpvm.FontSize,
                                FontName = fpvm.FontName,
                                FieldId = allTableFields[new Tuple<Guid, int, int>(field.Id, columns[c].ColumnNumber, actualRowNumber)].Id,
                                BackgroundColor = fpvm.BackgroundColor,
                                FocusColor = fpvm.FocusColor,
                                Color = fpvm.Color
                            };

                            // Formatting comes from the override when its SchemaVersion is above
                            // 0, otherwise from the template column. WrapText is only copied in
                            // the override branch.
                            if (rowPos != null && rowPos.SchemaVersion > 0)
                            {
                                // Padding falls back to the whole table position's padding when
                                // the column gives none.
                                template.Padding = rowPos.Padding ?? fpvm.Padding;
                                template.Align = rowPos.Align;
                                template.DisplayType = rowPos.DisplayType;
                                template.LineHeight = rowPos.LineHeight != null ? (double?)rowPos.LineHeight : null;
                                template.MaxSize = rowPos.MaxSize;
                                template.WrapText = rowPos.WrapText;
                            }
                            else
                            {
                                // Same fallback to the table position's padding as in the override
                                // branch.
                                template.Padding = columns[c].Padding ?? fpvm.Padding;
                                template.Align = columns[c].Align; 
                                template.DisplayType = columns[c].DisplayType; 
                                template.LineHeight = columns[c].LineHeight != null ? (double?)columns[c].LineHeight : null;
                                template.MaxSize = columns[c].MaxSize;
                            }

                            result.Add(template);
                            y += height;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one width per entry in field.Columns, in the same order, or an empty array when
        /// Columns is null. The loop runs right to left: each visible column reaches from its X to
        /// the left edge of the next visible column to its right, or to the table width, minus 1.
        /// Hidden columns get null and do not move that edge. For example, width 300 with visible
        /// columns at X 0, 100 and 200 gives 99, 99, 99.
        /// </summary>
        public static int?[] GetColumnWidths(FieldDto field, FieldPositionDto fieldPosition = null)
        {
            var result = new List<int?>();

            var columns = field.Columns;

            var w = 0;

            // The table width comes from the position only when the position has column overrides.
            // Otherwise it comes from the crop width, and it stays 0 when neither is set.
            if (fieldPosition != null && fieldPosition.Columns != null)
                w = fieldPosition.W;
            else if (field.BackgroundCropDimensions != null)
            {
                if (field.BackgroundCropDimensions.W != null)
                    w = field.BackgroundCropDimensions.W.Value;
            }

            if (columns != null)
            {
                for (var colIndex = columns.Count - 1; colIndex >= 0; colIndex--)
                {
                    int? colW = null;
                    var colPos = fieldPosition?.Columns?.FirstOrDefault(c => c.ColumnId == columns[colIndex].Id);

                    if (!(colPos?.Hidden ?? columns[colIndex].Hidden == 1))
                    {
                        // An override's X replaces the template column's X, matching how
                        // CreateTablePositions places the cell.
                        var currentX = columns[colIndex].X;

                        if (colPos != null)
                        {
                            currentX = colPos.X;
                        }

                        colW = w - currentX - 1;
                        w = currentX;
                    }

                    // Inserting at index 0 cancels out the reverse loop, so the result lines up
                    // with columns by index.
                    result.Insert(0, colW);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gives whole-number heights whose total is close to a fractional row height, by moving
        /// every Nth row up or down by 1. The row height and row count come from the position
        /// first, then from the field. A missing row height becomes 0, and a missing row count
        /// throws.
        /// </summary>
        public static int[] GetRowHeights(FieldDto field, FieldPositionDto fieldPosition = null)
        {
            var rowHeights = new List<int>();
            var rowHeight = fieldPosition?.RowHeight ?? field.RowHeight.GetValueOrDefault();
            var numberOfRows = fieldPosition?.NumberOfRows ?? field.RowCount.Value;

            // Math.Round uses banker's rounding by default. So 53.5 rounds to 54, diff is -0.5,
            // the interval is 2 and makeBigger is false, which gives 54, 53, 54, 53, an average of
            // 53.5.
            var roundedRowHeight = (int)Math.Round(rowHeight, 0);
            var diff = rowHeight - roundedRowHeight;

            // the stuff below roughly gets the correct interval at which rows need to be adjusted slightly to get the 
            // desired overall height, eg. if you want rowheight = 53.5 then interval will be 2
            var rowAdjustInterval = (int)Math.Abs(Math.Round(1 / diff, 0));
            var makeBigger = diff > 0;

            for (var r = 0; r < numberOfRows; r++)
            {
                rowHeights.Add(getRowHeight(field, fieldPosition, r, roundedRowHeight, rowAdjustInterval, makeBigger));
            }


            return rowHeights.ToArray();
        }

        /// <summary>
        /// Order of precedence: the position's row H, then the template row's H, then the rounded
        /// uniform height with its bump. When no row height is set anywhere, the result is 0. Rows
        /// are matched on the zero-based rowNumber. For example, 53.25 rounds to 53 with an
        /// interval of 4, so rows 3, 7, 11 and so on become 54.
        /// </summary>
        private static int getRowHeight(FieldDto field, FieldPositionDto fieldPosition, int rowNumber, int roundedRowHeight, int rowAdjustInterval, bool rowMakeBigger)
        {
            var row = field.Rows?.FirstOrDefault(x => x.RowNumber == rowNumber);
            var rowPos = fieldPosition?.Rows?.FirstOrDefault(x => x.RowNumber == rowNumber);

            var result = 0D;
            if (rowPos != null && rowPos.H != null)
            {
                result = rowPos.H.Value;
            }
            else if (row?.H != null)
            {
                result = row.H.Value;
            }
            else if (field.RowHeight != null || (fieldPosition != null && fieldPosition.RowHeight != null))
            {
                result = roundedRowHeight;

                // if this row lands on the bump interval, make it bigger or smaller
                if (rowAdjustInterval > 1 && (rowNumber + 1) % rowAdjustInterval == 0)
                {
                    if (rowMakeBigger)
                        result = roundedRowHeight + 1;
                    else
                        result = roundedRowHeight - 1;
                }
            }

            // The cast truncates explicit H values toward zero.
            return (int)result;
        }

        /// <summary>
        /// Coordinates are relative to the field's own top-left corner. The returned X, Y, W and H
        /// are the content box. The four paddings are chosen so that left + W + right equals fp.W
        /// and top + H + bottom equals fp.H.
        /// </summary>
        internal static PaddingValuesDef GeneratePaddingValues(FieldPositionDto fp, FieldDto field)
        {
            //rather than a rect - get a padding-oriented representation
            var pvd = new PaddingValuesDef
            {
                X = 0,
                Y = 0,
                W = fp.W,   //width and height refer to field width and height on template image
                H = fp.H
            };

            //special handling of padding
            var vpadding = 0f;
            // Horizontal padding applies to every field type. Vertical padding applies only to the
            // types listed below, and to GPS only when DisplayType is set and is not 1. For every
            // other type the height stays fp.H.
            var hpadding = 0f;

            //height of text box will be reduced by vertical padding
            float textBoxHeight = fp.H;

            //width of text box will be reduced by horizontal padding
            float textBoxTextWidth = fp.W;

            //padding padds down and instantly reduces size of text box
            if (fp.Padding != null)
            {
                hpadding = fp.Padding.Value;                                        //does not change (left padding)
                textBoxTextWidth = fp.W - (fp.Padding.Value * 2);                   //affect regular text, which does not use display type to render differently
                if (field.Type == FieldType.TextBox ||
                    field.Type == FieldType.TextArea ||
                    field.Type == FieldType.Image ||
                    (field.Type == FieldType.GPS && fp.DisplayType.HasValue && fp.DisplayType != 1) ||
                    field.Type == FieldType.Signature ||
                    field.Type == FieldType.TableImage ||
                    field.Type == FieldType.Spacer ||
                    field.Type == FieldType.DateTime ||
                    field.Type == FieldType.Date )
                {
                    vpadding = fp.Padding.Value;
                    textBoxHeight = fp.H - (fp.Padding.Value * 2);                  //affect regular text, which does not use display type to render differently
                }
            }

            // Images and signatures are clamped to MaxSize. Unless DisplayType is 4 or 5 they are
            // made square on the shorter side, then centred vertically and placed by Align. For
            // example, W 200, H 100, padding 10 and "center" give 180×80, then 80×80, with top 10
            // and left 60.
            if (field.Type == FieldType.Image || field.Type == FieldType.Signature)
            {
                if (fp.MaxSize != null)
                {
                    if (textBoxHeight > fp.MaxSize)
                        textBoxHeight = (float)fp.MaxSize;

                    if (textBoxTextWidth > fp.MaxSize)
                        textBoxTextWidth = (float)fp.MaxSize;
                }

                //if image is 'fit' or 'fill', then reduce dimensions to keep aspect ratio - normally not a problem because template was
                //authored in app for same device aka aspect ratio
                if (fp.DisplayType != 4 && fp.DisplayType != 5)
                {
                    if (textBoxHeight > textBoxTextWidth)
                        textBoxHeight = textBoxTextWidth;
                    else
                        textBoxTextWidth = textBoxHeight;
                }

                // This replaces the padding-based vertical offset with centring in the height left
                // over.
                if (fp.H > textBoxHeight)
                    vpadding = (fp.H - textBoxHeight) / 2;

                if (fp.W > textBoxTextWidth)
                {
                    // The match ignores case. Any other value, including null, keeps hpadding as
                    // the plain left padding.
                    switch (fp.Align?.ToLower())
                    {
                        case "center":
                            hpadding = (fp.W - textBoxTextWidth) / 2;
                            break;

                        case "right":
                            hpadding = fp.W - textBoxTextWidth;
                            break;
                    }
                }
            }

            pvd.X = hpadding;
            pvd.Y = vpadding;
            pvd.W = textBoxTextWidth;
            pvd.H = textBoxHeight;
            pvd.PaddingTop = vpadding;
            // Right and bottom are whatever is left of the field's size after the offset and the
            // box.
            pvd.PaddingRight = fp.W - (hpadding + textBoxTextWidth);
            pvd.PaddingBottom = fp.H - (vpadding + textBoxHeight);
            pvd.PaddingLeft = hpadding;
            return pvd;
        }

        /// <summary>
        /// Returns an empty list for a field that is not a table. There is one TableField per
        /// column and row, including hidden columns. Ids come from Guid.NewGuid, so two calls give
        /// different Ids for the same cell.
        /// </summary>
        internal static List<TableField> GetTableFields(FieldDto field)
        {
            var result = new List<TableField>();

            if (field.Type == FieldType.Table)
            {
                // Sizes come from the template alone, with no position: the crop width and the
                // field's row height and count.
                var rowHeights = GetRowHeights(field);
                var colWidths = GetColumnWidths(field);

                if (field.Columns != null)
                {
                    var columns = field.Columns;

                    for (var colIndex = 0; colIndex < columns.Count; colIndex++)
                    {

                        // A null RowCount yields no rows here, whereas CreateTablePositions throws
                        // on it.
                        for (var rowIndex = 0; rowIndex < field.RowCount.GetValueOrDefault(); rowIndex++)
                        {

                            // Names use 1-based numbers. ColumnNumber 1 at rowIndex 2 gives
                            // "<table name> 2 3".
                            var detailField = new TableField
                            {
                                Id = Guid.NewGuid(),
                                Name = field.Name + " " + (columns[colIndex].ColumnNumber + 1) + " " + (rowIndex + 1),
                                Formatting = columns[colIndex].Formatting,
                                Type = (FieldType) columns[colIndex].Type,
                                Parent = field,
                                Row = rowIndex,
                                Column = columns[colIndex].ColumnNumber,
                                Items = columns[colIndex].Items,
                                ItemCollectionTemplateId = columns[colIndex].ItemCollectionTemplateId,
                                Color = columns[colIndex].Color,
                                DateStamp = columns[colIndex].DateStamp,
                                FontName = columns[colIndex].FontName,
                                FontSize = columns[colIndex].FontSize
                            };

                            // Cell crop Y is the sum of the heights of the rows above plus the
                            // table's Y. Heights [20, 21, 20] put row 2 at 41 plus the table Y. W
                            // is null for hidden columns, and the page defaults to 1 when the
                            // table has no crop.
                            detailField.BackgroundCropDimensions = new BackgroundCropDimension
                            {
                                X = columns[colIndex].X + (field.BackgroundCropDimensions?.X ?? 0),
                                Y = rowHeights.Take(rowIndex).Sum() + (field.BackgroundCropDimensions?.Y ?? 0),
                                H = rowHeights[rowIndex],
                                W = colWidths[colIndex],
                                PageNumber = field.BackgroundCropDimensions != null
                                    ? field.BackgroundCropDimensions.PageNumber
                                    : 1
                            };

                            result.Add(detailField);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one RowValue per column and row, each tied to the table's ValueDto so that reads
        /// and writes go into its Rows. A null RowCount makes the lifted comparison false, so no
        /// rows are produced.
        /// </summary>
        internal static List<ValueDto> GetTableValues(ValueDto value, FieldDto field, Dictionary<Tuple<Guid, int, int>, TableField> allTableFields)
        {
            var result = new List<ValueDto>();

            for (var colIndex = 0; colIndex < field.Columns.Count; colIndex++)
            {
                for (var rowIndex = 0; rowIndex < field.RowCount; rowIndex++)
                {
                    var detailField = new RowValue();
                    // Throws KeyNotFoundException when the dictionary has no TableField for this
                    // column and row.
                    var tf = allTableFields[new Tuple<Guid, int, int>(field.Id, field.Columns[colIndex].ColumnNumber, rowIndex)];
                    detailField.Row = tf.Row;
                    detailField.Column = tf.Column;
                    detailField.Parent = value;
                    detailField.FieldId = tf.Id;
                    result.Add(detailField);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Output of GeneratePaddingValues. X, Y, W and H are the content box inside the field, and the
    /// Padding* fields are the four gaps around it.
    /// </summary>
    internal class PaddingValuesDef
    {
        public float X;
        public float Y;
        public float W;
        public float H;
        public float PaddingTop;
        public float PaddingRight;
        public float PaddingBottom;
        public float PaddingLeft;
    }

    /// <summary>
    /// A per-cell field: Parent is the table field, Row is zero-based and Column holds the column's
    /// ColumnNumber.
    /// </summary>
    internal class TableField : FieldDto
    {
        public FieldDto Parent { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public int X { get; set; }
    }

    /// <summary>
    /// Exposes one cell of Parent's Rows and Columns as a ValueDto. Getters never create rows or
    /// cells and return null when they are missing. The Value setter creates them only for a
    /// non-null value, so assigning null to a missing cell does nothing. The other setters always
    /// create them. Parent must be non-null before any access.
    /// </summary>
    public class RowValue : ValueDto
    {
        public ValueDto Parent { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public override string Value
        {
            get
            {
                return GetColumnValue(true)?.Value;
            }

            set
            {
                // A null value must not create an empty row or cell just to hold null.
                var columnValue = GetColumnValue(value == null);
                if (columnValue != null)
                {
                    columnValue.Value = value;
                }
            }
        }

        public override double? Latitude
        {
            get
            {
                return GetColumnValue(true)?.Latitude;
            }

            set
            {
                GetColumnValue(false).Latitude = value;
            }
        }

        public override double? Longitude
        {
            get
            {
                return GetColumnValue(true)?.Longitude;
            }

            set
            {
                GetColumnValue(false).Longitude = value;
            }
        }

        public override string TimeValue
        {
            get
            {
                return GetColumnValue(true)?.TimeValue;
            }

            set
            {
                GetColumnValue(false).TimeValue = value;
            }
        }

        public override string DateTimeValue
        {
            get
            {
                return GetColumnValue(true)?.DateTimeValue;
            }

            set
            {
                GetColumnValue(false).DateTimeValue = value;
            }
        }

        /// <summary>
        /// Walks Parent.Rows to the row whose RowNumber equals Row, then to the cell whose
        /// ColumnNumber equals Column. Any missing list, row or cell is created unless dontCreate
        /// is true, in which case null is returned at the first gap. With duplicates, the first
        /// match is used.
        /// </summary>
        private ColumnDto GetColumnValue(bool dontCreate)
        {
            if (Parent.Rows == null)
            {
                if (dontCreate)
                    return null;

                Parent.Rows = new List<RowDto>();
            }

            var row = Parent.Rows.FirstOrDefault(x => x.RowNumber == Row);

            if (row == null)
            {
                if (dontCreate)
                    return null;

                row = new RowDto
                {
                    RowNumber = Row,
                    Columns =  new List<ColumnDto>()
                };
                Parent.Rows.Add(row);
                Parent.Rows.OrderBy(x => x.RowNumber);
            }

            var cell = row.Columns.FirstOrDefault(x => x.ColumnNumber == Column);

            if (cell == null)
            {
                if (dontCreate)
                    return null;

                cell = new ColumnDto
                {
                    ColumnNumber = Column
                };
                row.Columns.Add(cell);
                row.Columns.OrderBy(x => x.ColumnNumber);
            }

            return cell;
        }

    }
}
