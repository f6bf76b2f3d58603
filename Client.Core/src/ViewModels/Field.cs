/*
 * Expands a table field definition into one TableField per cell and indexes those cells by column
 * and row. GetTableFields builds the list once, copying each column's settings into one cell per
 * row and picking per-row defaults and filters by row index. GetTableFieldByColumnRow builds a
 * two-dimensional array from that list on first use. Neither cache is rebuilt, so changes to
 * Columns or RowCount after the first call are not reflected. SavePropertyValue applies calculator
 * results for Required and AuthorOnly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Calculator;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.Helpers;

namespace Client.Core.ViewModels
{
    public class Field : FieldDef, IMobileCalculable, INotifyPropertyChanged
    {
        /// <summary>
        /// Width of the lookup array's column dimension; it starts at the column count and grows to
        /// the highest ColumnNumber plus one, so sparse column numbers still fit.
        /// </summary>
        int maxColumnNumber = 0;
        private string _displayName;
        List<TableField> _tableFields;

        public TemplateViewModel Template { get; set; }

        public void RaisePropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayName
        {
            get
            {
                return string.IsNullOrEmpty(_displayName) ? this.Name : _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        public string PropertyName { get; set; }

        public List<TableField> GetTableFields()
        {
            if (_tableFields != null)
                return _tableFields;

            _tableFields = new List<TableField>();
            // A non-table field caches and returns an empty list.
            if (this.Type == FieldType.Table)
            {
                maxColumnNumber = this.Columns.Count;
                for (int i = 0; i < Columns.Count; ++i)
                {
                    // A null RowCount makes this comparison false, so no cells are made for that
                    // column.
                    for (int j = 0; j < RowCount; ++j)
                    {
                        var newField = new TableField();
                        // Cell names use the one-based sort order and row: field "Parts", column
                        // SortOrder 0, row index 2 gives "Parts 1 3".
                        // DataLayoutPosition.GetRowPositions uses these names as keys into the
                        // table values.
                        newField.Name = Name + " " + (Columns[i].SortOrder + 1) + " " + (j + 1);
                        newField.DisplayName = Columns[i].Name;
                        newField.AuthorOnly = Columns[i].AuthorOnly;
                        newField.DataSource = Columns[i].DataSource;
                        // Rows beyond the length of the defaults or filters list get null.
                        newField.DefaultValue = Columns[i].DefaultValues != null && j < Columns[i].DefaultValues.Count ? Columns[i].DefaultValues[j] : null;
                        newField.Filter = Columns[i].Filters != null && j < Columns[i].Filters.Length ? Columns[i].Filters[j] : null;
                        newField.DisplayColumn = Columns[i].DisplayColumn;
                        newField.Formatting = Columns[i].Formatting;
                        newField.AllowOther = Columns[i].AllowOther;
                        newField.AllowOverride = Columns[i].AllowOverride;
                        newField.ImageQuality = Columns[i].ImageQuality;
                        newField.RetainImageAsAttachment = Columns[i].RetainImageAsAttachment;
                        newField.Locked = Columns[i].Locked;
                        newField.LockFirstValue = Columns[i].LockFirstValue;
                        newField.UseCurrent = Columns[i].UseCurrent;
                        newField.ClearOnFieldChange = Columns[i].ClearOnFieldChange;
                        newField.Type = (FieldType)Columns[i].Type;
                        newField.Parent = this;
                        newField.Row = j;
                        newField.Column = Columns[i].ColumnNumber;
                        newField.SortOrder = Columns[i].SortOrder;
                        newField.Items = Columns[i].Items;
                        newField.ItemCollectionTemplateId = Columns[i].ItemCollectionTemplateId;
                        newField.Color = Columns[i].Color;
                        newField.DateStamp = Columns[i].DateStamp;
                        newField.FontName = Columns[i].FontName;
                        newField.FontSize = Columns[i].FontSize;
                        newField.Keyboard = Columns[i].Keyboard;
                        newField.RequireMapImage = Columns[i].RequireMapImage;

                        newField.BackgroundCropDimensions = TablePositionHelper.GetTableCellBackgroundCropDimensions(Template, this, Columns[i], j);
                        newField.CharacterLimit = Columns[i].CharacterLimit;

                        newField.DateTimeFormat = Columns[i].DateTimeFormat;
                        newField.SigningMethod = Columns[i].SigningMethod;
                        _tableFields.Add(newField);
                        // Example: two columns with ColumnNumber 0 and 3 start maxColumnNumber at
                        // 2 and raise it to 4.
                        maxColumnNumber = Math.Max(maxColumnNumber, (newField.Column + 1));
                    }
                }
            }
            return _tableFields;
        }

        TableField[,] fieldsArr;
        public TableField GetTableFieldByColumnRow(int column, int row)
        {
            if (fieldsArr == null)
            {
                var tableFields = this.GetTableFields();
                // Indexed by ColumnNumber and row, not list position; a null RowCount gives a
                // zero-length row dimension, so every lookup returns null.
                fieldsArr = new TableField[maxColumnNumber, RowCount.HasValue ? RowCount.Value : 0];
                foreach (var tf in tableFields)
                {
                    fieldsArr[tf.Column, tf.Row] = tf;
                }
            }

            // Out-of-range or negative indices return null instead of throwing; a slot that no
            // cell filled also holds null.
            if (column >= 0 && column < fieldsArr.GetLength(0) && row >= 0 && row < fieldsArr.GetLength(1))
                return fieldsArr[column, row];

            return null;
        }

        public void SavePropertyValue(string propertyName, CalculationValue value)
        {
            switch (propertyName)
            {
                case "Required":
                    // An unparseable value keeps the current setting, unlike the Visible handlers
                    // in the layout classes, which fall back to false.
                    Required = bool.TryParse(value?.ToString(), out bool isRequired) ? isRequired : this.Required;
                    RaisePropertyChange(nameof(Required));
                    break;
                case "AuthorOnly":
                    AuthorOnly = bool.TryParse(value?.ToString(), out bool isAuthorOnly) ? isAuthorOnly : this.AuthorOnly;
                    RaisePropertyChange(nameof(AuthorOnly));
                    break;
            }
        }
    }
}
