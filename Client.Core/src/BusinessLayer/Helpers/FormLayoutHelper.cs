/*
 * Expands one table field placement into a positioned view model per visible cell, and normalises
 * color strings. CreateTablePositions walks columns in the outer loop and rows in the inner loop.
 * It stacks each column's cells downward from the table origin, using row heights and column
 * widths from TablePositionHelper. It reads and advances the caller's running tab index, so tables
 * processed one after another get separate index blocks. Each cell's focus callbacks are wired to
 * the caller-supplied focusNextField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Helpers
{
    public static class FormLayoutHelper
    {
        /// <summary>
        /// Returns an empty list and leaves currentTabIndex unchanged when the placement has no
        /// field or the field is not a table.
        /// </summary>
        public static List<TableFieldPositionViewModel> CreateTablePositions(FieldPositionViewModel fpvm, ref int currentTabIndex, Action<int?, Func<FieldPositionViewModel, int?>> focusNextField)
        {
            List<TableFieldPositionViewModel> list = new List<TableFieldPositionViewModel>();
            Field field = fpvm.Field;
            if (field != null)
            {
                if (field.Type == FieldType.Table)
                {
                    // The row count comes from the placement, else from the field's RowCount,
                    // which must then have a value; StartingRow defaults to 1.
                    int num = fpvm.NumberOfRows ?? field.RowCount.Value;
                    int num2 = fpvm.StartingRow ?? 1;
                    int[] rowHeights = TablePositionHelper.GetRowHeights(field, fpvm);
                    int?[] columnWidths = TablePositionHelper.GetColumnWidths(field, fpvm);
                    var columns = field.Columns;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // Per-column overrides are matched by column id; a column without one uses
                        // its own settings throughout.
                        ColumnPositionDef columnPositionDef = fpvm.Columns?.FirstOrDefault((ColumnPositionDef x) => x.ColumnId == columns[i].Id);
                        if (columnPositionDef?.Hidden ?? (columns[i].Hidden == 1))
                        {
                            continue;
                        }
                        int num3 = 0;
                        for (int j = 0; j < num; j++)
                        {
                            // Maps the loop row to the table's row index: with StartingRow 1 the
                            // first displayed row is index 0, and with StartingRow 3 it is index
                            // 2.
                            int num4 = j + num2 - 1;
                            // Transparency is decided per column, using the override's flag only
                            // when its SchemaVersion is positive, so a transparent column emits no
                            // cells.
                            if (!(columnPositionDef?.SchemaVersion > 0 ? (columnPositionDef.Transparent ?? 0 != 0) : (columns[i].Transparent ?? 0 != 0)))
                            {
                                int num5 = rowHeights[j];
                                // Height is one less than the row height while Y advances by the
                                // full height, leaving a one-unit gap between stacked cells; a
                                // column without a width gets 0.
                                TableFieldPositionViewModel tableFieldPositionViewModel = new TableFieldPositionViewModel
                                {
                                    Id = Guid.NewGuid(),
                                    FormId = fpvm.FormId,
                                    TableField = field,
                                    ScaleRatio = fpvm.ScaleRatio,
                                    X = fpvm.X + ((columnPositionDef != null) ? columnPositionDef.X : columns[i].X),
                                    Y = fpvm.Y + num3,
                                    W = ((columnWidths[i] != null) ? columnWidths[i].Value : 0),
                                    H = num5 - 1,
                                    FontSize = fpvm.FontSize,
                                    FontName = fpvm.FontName,
                                    Field = field.GetTableFieldByColumnRow(columns[i].ColumnNumber, num4),
                                    PageBackgroundFileId = fpvm.PageBackgroundFileId,
                                    BackgroundColor = fpvm.BackgroundColor,
                                    FocusColor = fpvm.FocusColor,
                                    Color = fpvm.Color
                                };
                                // Overrides with a positive SchemaVersion supply the styling,
                                // including WrapText; otherwise the column's values are used and
                                // WrapText is left unset.
                                if ((columnPositionDef?.SchemaVersion > 0))
                                {
                                    tableFieldPositionViewModel.Padding = columnPositionDef.Padding ?? fpvm.Padding;
                                    tableFieldPositionViewModel.Align = columnPositionDef.Align;
                                    tableFieldPositionViewModel.DisplayType = columnPositionDef.DisplayType;
                                    tableFieldPositionViewModel.LineHeight = ((columnPositionDef.LineHeight != null) ? new double?(columnPositionDef.LineHeight.GetValueOrDefault()) : null);
                                    tableFieldPositionViewModel.MaxSize = columnPositionDef.MaxSize;
                                    tableFieldPositionViewModel.WrapText = columnPositionDef.WrapText;
                                }
                                else
                                {
                                    tableFieldPositionViewModel.Padding = columns[i].Padding ?? fpvm.Padding;
                                    tableFieldPositionViewModel.Align = columns[i].Align;
                                    tableFieldPositionViewModel.DisplayType = columns[i].DisplayType;
                                    tableFieldPositionViewModel.LineHeight = ((columns[i].LineHeight != null) ? new double?(columns[i].LineHeight.GetValueOrDefault()) : null);
                                    tableFieldPositionViewModel.MaxSize = columns[i].MaxSize;
                                }
                                tableFieldPositionViewModel.FieldValue = fpvm.FieldValue.GetTableValues()[tableFieldPositionViewModel.Field.Name];
                                // Return order runs down each column and tab order runs across
                                // each row. With currentTabIndex 10, 3 columns and 2 rows, the
                                // cell in column 1, row 0 gets ReturnIndex 13 and TabIndex 12.
                                // Hidden columns still count in i, so they leave gaps in both
                                // sequences.
                                tableFieldPositionViewModel.ReturnIndex = currentTabIndex + i * num + j + 1;
                                tableFieldPositionViewModel.TabIndex = currentTabIndex + j * columns.Count + i + 1;
                                // Each closure captures this iteration's own view model, so a cell
                                // moves focus relative to its own indices.
                                tableFieldPositionViewModel.FocusNextReturnField = delegate
                                {
                                    focusNextField(tableFieldPositionViewModel.ReturnIndex, (FieldPositionViewModel x) => x.ReturnIndex);
                                };
                                tableFieldPositionViewModel.FocusNextTabField = delegate
                                {
                                    focusNextField(tableFieldPositionViewModel.TabIndex, (FieldPositionViewModel x) => x.TabIndex);
                                };
                                // Negating both the index and the selector reverses the ordering,
                                // so the same callback serves backward tab movement.
                                tableFieldPositionViewModel.FocusPreviousTabField = delegate
                                {
                                    focusNextField(-tableFieldPositionViewModel.TabIndex, (FieldPositionViewModel x) => -x.TabIndex);
                                };
                                list.Add(tableFieldPositionViewModel);
                                num3 += num5;
                            }
                        }
                    }
                    // Reserves columns times rows plus one for the whole table, with hidden and
                    // transparent columns included; 3 columns by 2 rows advance the index by 7.
                    currentTabIndex += columns.Count * num + 1;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns defaultColor for null, empty or whitespace input and prefixes '#' when it is
        /// missing, so "FF0000" becomes "#FF0000"; the rest of the string is not checked.
        /// </summary>
        public static string EnsureValidColor(string color, string defaultColor)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return defaultColor;
            }
            if (color[0] != '#')
            {
                return "#" + color;
            }
            return color;
        }
    }
}
