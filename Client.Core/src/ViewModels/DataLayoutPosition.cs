/*
 * Wraps one position of a data layout and resolves its field lazily from a shared Context
 * dictionary keyed by FieldId. For table fields, GetRowPositions expands one row into per-column
 * TableDataLayoutPosition objects, pairing each generated cell field with its value from
 * FieldValue's table values. SavePropertyValue applies calculator results for Visible and
 * BorderColor and raises change events. The check-box methods delegate to FieldValue and do
 * nothing when it is null.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Calculator;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Client.Core.ViewModels
{
    public class DataLayoutPosition : DataLayoutPositionDef, INeedsContext, IMobileCalculable, INotifyPropertyChanged
    {
        private Field _field;
        /// <summary>
        /// Returns an empty list when Field is missing, not a table, or rowNumber is not below
        /// RowCount; a null RowCount makes that comparison false. Cells are looked up by each
        /// column's ColumnNumber, while Column is set to the list index i.
        /// </summary>
        public List<TableDataLayoutPosition> GetRowPositions(int rowNumber)
        {
            List<TableDataLayoutPosition> filledPositions = new List<TableDataLayoutPosition>();
            if (Field != null && Field.Type == FieldType.Table && rowNumber < Field.RowCount)
            {
                for (int i = 0; i < Field.Columns.Count; i++)
                {
                    TableDataLayoutPosition newPosition = new TableDataLayoutPosition();
                    newPosition.Row = rowNumber;
                    newPosition.Column = i;
                    newPosition.TableField = Field;
                    newPosition.Field = Field.GetTableFieldByColumnRow(Field.Columns[i].ColumnNumber, rowNumber);
                    // The value is found by the generated cell name, such as "Parts 1 3" for the
                    // first sort-order column and third row of a field named "Parts".
                    newPosition.FieldValue = FieldValue.GetTableValues()[newPosition.Field.Name];
                    filledPositions.Add(newPosition);
                }
            }
            return filledPositions;
        }

        public Field Field
        {
            get
            {
                // Cached after the first successful lookup; a missing or non-Field entry leaves
                // the result null, so the lookup is retried on the next read.
                if (_field == null && Context != null && Context.ContainsKey(FieldId) && Context[FieldId] is Field)
                {
                    _field = Context[FieldId] as Field;
                }
                return _field;
            }
            set { _field = value; }
        }

        public string Name
        {
            get { return this.Id.ToString(); }
        }

        public string PropertyName { get; set; }

        [Obsolete]
        public bool? Hidden => Visible.HasValue ? !Visible.Value : false;

        public FieldValueViewModel FieldValue { get; set; }

        public Dictionary<object, object> Context { get; set; }
        public CalculationRunner Calculator { get; set; }

        public void RaisePropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SavePropertyValue(string propertyName, CalculationValue value)
        {
            switch (propertyName)
            {
                case "Visible":
                    // Any value that does not parse as a boolean, including null, hides the
                    // position; Hidden is raised too because it derives from Visible.
                    this.Visible = bool.TryParse(value?.ToString(), out bool isVisible) ? isVisible : false;
                    RaisePropertyChange(nameof(Visible));
                    RaisePropertyChange(nameof(Hidden));
                    break;
                case "BorderColor":
                    this.BorderColor = value?.ToString();
                    RaisePropertyChange(nameof(BorderColor));
                    break;
            }
        }

        public bool IsChecked()
        {
            return FieldValue?.IsChecked() ?? false;
        }

        public bool IsChecked(Guid? itemId)
        {
            return FieldValue?.IsChecked(itemId) ?? false;
        }

        public async Task SetChecked(bool? check = null)
        {
            if (FieldValue != null)
            {
                await FieldValue.SetChecked(check);
            }
        }

        public async Task SetCheckedInGroup(Guid itemId, bool? check = null)
        {
            if (FieldValue != null)
            {
                await FieldValue.SetCheckedInGroup(itemId, check);
            }
        }
    }
}
