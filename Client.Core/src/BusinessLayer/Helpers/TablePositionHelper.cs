/*
 * Computes column widths, row heights and the crop rectangle of one table cell. A per-page field
 * position can override the template field's definitions, and each helper prefers the position's
 * values when they exist. The cell lookup searches the field's positions across pages and falls
 * back on the other two methods when a size is not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Helpers
{
    public class TablePositionHelper
    {
        /// <summary>
        /// Walks the columns right to left. Each visible column spans from its X to one less than
        /// the current right edge, and the edge then moves to its X. Hidden columns get null and
        /// leave the edge alone, and Insert(0) restores column order. Example: width 300 with X 0,
        /// 100 and 200 gives 99 for each column.
        /// </summary>
        public static int?[] GetColumnWidths(FieldDef field, FieldPositionDef? fieldPosition = null)
        {
            List<int?> columnWidths = new();
            List<TableColumnDef> columns = field.Columns;

            int width = 0;
            // The starting right edge is the position's W when it has column data, else the
            // field's crop width, else 0.
            if (fieldPosition != null && fieldPosition.Columns != null)
            {
                width = fieldPosition.W;
            }
            else if (field.BackgroundCropDimensions != null)
            {
                width = field.BackgroundCropDimensions.W.Value;
            }

            if (columns != null)
            {
                for (int i = columns.Count - 1; i >= 0; i--)
                {
                    int? colWidth = null;
                    
                    var fieldPositionColumnDef = fieldPosition?.Columns?.FirstOrDefault(c => c.ColumnId == columns[i].Id);
                    // The position's Hidden flag and X override the template column's values; the
                    // template column counts Hidden == 1 as hidden.
                    var isHidden = fieldPositionColumnDef?.Hidden ?? columns[i].Hidden == 1;
                    if (!isHidden)
                    {
                        int x = fieldPositionColumnDef?.X ?? columns[i].X;
                        colWidth = width - x - 1;
                        width = x;
                    }
                    
                    columnWidths.Insert(0, colWidth);
                }
            }

            return columnWidths.ToArray();
        }

        /// <summary>
        /// Spreads a fractional row height over integer rows. The height is rounded half-to-even,
        /// and every Nth row is made one larger or smaller, where N is the rounded reciprocal of
        /// the remainder. Example: 20.25 gives 20 with every 4th row 21, and 19.75 gives 20 with
        /// every 4th row 19.
        /// </summary>
        public static int[] GetRowHeights(FieldDef field, FieldPositionDef fieldPosition)
        {
            List<int> rowHeights = new();

            double height = fieldPosition?.RowHeight ?? field.RowHeight.GetValueOrDefault();
            int nRows = fieldPosition?.NumberOfRows ?? field.RowCount.Value;

            var roundedRowHeight =  (int)Math.Round(height, 0, MidpointRounding.ToEven);
            
            double rowHeightPartial = height - roundedRowHeight;
            
            int rowAdjustInterval = (int)Math.Abs(Math.Round(1 / rowHeightPartial, 0, MidpointRounding.ToEven));
            bool rowIncludesFraction = rowHeightPartial > 0;
            
            for (int i = 0; i < nRows; i++)
            {
                rowHeights.Add(getRowHeight(field, fieldPosition, i, roundedRowHeight, rowAdjustInterval, rowIncludesFraction));
            }
            
            return rowHeights.ToArray();
        }

        /// <summary>
        /// Height priority is the position's row H, then the template row's H, then the spread
        /// height when either RowHeight is set, else 0; the result is truncated to int.
        /// </summary>
        private static int getRowHeight(FieldDef field, FieldPositionDef? fieldPosition, int rowNumber, int roundedRowHeight, int rowAdjustInterval, bool rowMakeBigger)
        {
            RowPropsDef? templateRowDef = field.Rows?.FirstOrDefault(x => x.RowNumber == rowNumber);
            RowPropsDef? fieldPositionRowDef = fieldPosition?.Rows?.FirstOrDefault(x => x.RowNumber == rowNumber);

            double h = 0;
            if (fieldPositionRowDef?.H != null)
            {
                h =  fieldPositionRowDef.H.Value;
            }
            else if (templateRowDef?.H != null)
            {
                h = templateRowDef.H.Value;
            }
            else if (field.RowHeight != null || fieldPosition?.RowHeight != null)
            {
                h = roundedRowHeight;
                if (rowAdjustInterval > 1)
                {
                    if ((rowNumber + 1) % rowAdjustInterval == 0)
                    {
                        if (rowMakeBigger)
                        {
                            h = roundedRowHeight + 1;
                        }
                        else
                        {
                            h = roundedRowHeight - 1;
                        }
                    }
                }
            }

            return (int)h;
        }

        /// <summary>
        /// Returns null unless some position of the field has a Rows entry for the cell's row.
        /// Positions are visited by page number, then by Y, and a later match overwrites an earlier
        /// one.
        /// </summary>
        public static BackgroundCropDimensionDef? GetTableCellBackgroundCropDimensions(
            TemplateDef template, FieldDef field, TableColumnDef column, int rowNumber)
        {
            BackgroundCropDimensionDef? backOut = null;
            
            // We have to search all fields over all pages until we find the field
            var pages = template?.Pages?.Where(x => x.FieldPositions != null)?.OrderBy(x=>x.Number)?
                .SelectMany(x=>x.FieldPositions.Where(fp=>fp.FieldId == field.Id).OrderBy(fp=>fp.Y).Select(fp=>new Tuple<int, FieldPositionDef>(x.Number, fp)));
            
            if (pages != null)
            {
                // Found the field, calculate position
                foreach (var page in pages)
                {
                    int pageNumber = page.Item1;
                    var fieldPosition = page.Item2;
                    int startingRowNumber = fieldPosition.StartingRow != null ? fieldPosition.StartingRow.Value : 1;
                    
                    // Maps the table row to the position's local row: with StartingRow 11, row 12
                    // becomes 2, and StartingRow defaults to 1.
                    int fieldPositionRowNumber = rowNumber - (startingRowNumber -1);
                    
                    // Calculate Column Position
                    var columnPos = fieldPosition.Columns?.FirstOrDefault(x => x.ColumnId == column.Id);

                    // Calculate Row Position
                    var rowPos = fieldPosition.Rows?.FirstOrDefault(x => x.RowNumber == fieldPositionRowNumber );
                    // The Y offset is the sum of the stored heights of earlier local rows; rows
                    // without an H add nothing.
                    double priorRowsInTableHeight =  fieldPosition.Rows?.Where(x=>x.RowNumber < fieldPositionRowNumber && x.H != null)?.Select(x=>x.H.Value).Sum() ?? 0;

                    if (rowPos != null)
                    {
                        // The height is one less than the stored or computed row height. The width
                        // uses the position column's W, else the computed width at the column's
                        // index in the field.
                        backOut = new BackgroundCropDimensionDef()
                        {
                            X = fieldPosition.X + (columnPos?.X ?? column.X),
                            Y = (int)(fieldPosition.Y + priorRowsInTableHeight ), // add the height of rows that are prior to the current row
                            H = (rowPos.H != null ? (int)rowPos.H : GetRowHeights(field, fieldPosition)[fieldPositionRowNumber]) - 1,
                            W = columnPos != null ? columnPos.W : GetColumnWidths(field, fieldPosition)[field.Columns.FindIndex(c => c.Id == column.Id)],
                            PageNumber = pageNumber,
                        };
                    }
                }
            }

            return backOut;
        }
    }
}
