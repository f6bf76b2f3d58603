/*
 * RowValue exposes one cell (Row, Column) of a parent field's table as a field value, reading and
 * writing through the parent's Rows list of RowDef entries holding ColumnDef cells. Getters look
 * the cell up without creating anything and give null when any level is missing, while setters
 * build the missing row and column first. Writing Value marks the parent as Add or Update with a
 * fresh RevisionId, and a successful SaveValue tells the parent that this row's summary changed.
 * FieldState works out editability from the field's flags, the owning form and the current user.
 */
using System.Linq;

namespace Client.Core.ViewModels
{
    public class RowValue : FieldValueViewModel
    {
        public FieldValueViewModel Parent { get; set; }

        public override FormViewModel ParentForm
        {
            get { return Parent.ParentForm; }
            set { Parent.ParentForm = value; }
        }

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
                // Assigning null never creates a missing cell, so col can stay null and only the
                // parent bookkeeping below runs.
                var col = GetColumnValue(value == null);
                var current = col?.Value;

                if (col != null)
                    col.Value = value;

                // Example: the cell held null and gets "5", so Operation becomes Add; "5" to "6"
                // gives Update; assigning the same value changes neither Operation nor RevisionId.
                if (current != value)
                {
                    if (current == null)
                        Parent.Operation = DrabeRia.Common.Contracts.Shared.Types.Operations.Add;
                    else
                        Parent.Operation = DrabeRia.Common.Contracts.Shared.Types.Operations.Update;
                    Parent.RevisionId = System.Guid.NewGuid();
                }
                RaisePropertyChange("Value");
            }
        }

        public override async System.Threading.Tasks.Task<bool> SendToCalc(BusinessLayer.Calculation.CalculationFieldValue value)
        {
            return await base.SendToCalc(value, Column, Row);
        }

        public override bool SaveValue(DrabeRia.Calculator.CalculationValue value)
        {
            // The cell is created here only when the incoming value is non-null, and its prior
            // value is passed on to SaveValueInner.
            var current = GetColumnValue(value?.Value == null)?.Value;
            var ret = SaveValueInner(value, current);


            // The parent hears about a row summary change only when SaveValueInner returns true.
            if (ret)
                Parent.RaiseRowSummaryChanged(Row);

            return ret;
        }

        public override double? Latitude
        {
            get { return GetColumnValue(true)?.Latitude; }
            // These setters pass false, so the row and column are created on demand before the
            // assignment.
            set { GetColumnValue(false).Latitude = value; }
        }

        public override double? Longitude
        {
            get { return GetColumnValue(true)?.Longitude; }
            set { GetColumnValue(false).Longitude = value; }
        }

        public override string TimeValue
        {
            get { return GetColumnValue(true)?.TimeValue; }
            set { GetColumnValue(false).TimeValue = value; }
        }

        public override string DateTimeValue
        {
            get { return GetColumnValue(true)?.DateTimeValue; }
            set { GetColumnValue(false).DateTimeValue = value; }
        }

        /// <summary>
        /// With dontCreate true this is a pure lookup that returns null at the first missing level;
        /// with false it adds whatever is missing. Example: Rows holds 1 and 3 and Row is 2, so a
        /// new row 2 is added and sorting gives 1, 2, 3.
        /// </summary>
        private DrabeRia.Common.Contracts.Shared.Types.ColumnDef GetColumnValue(bool dontCreate)
        {
            if (Parent.Rows == null)
            {
                if (dontCreate)
                    return null;

                Parent.Rows = new System.Collections.Generic.List<DrabeRia.Common.Contracts.Shared.Types.RowDef>();
            }

            var row = Parent.Rows.FirstOrDefault(x => x.RowNumber == Row);
            if (row == null)
            {
                if (dontCreate)
                    return null;

                row = new DrabeRia.Common.Contracts.Shared.Types.RowDef()
                {
                    RowNumber = Row,
                    Columns = new System.Collections.Generic.List<DrabeRia.Common.Contracts.Shared.Types.ColumnDef>()
                };

                Parent.Rows.Add(row);
                // Sorting after each insert keeps Rows, and below Columns, ordered by number.
                Parent.Rows.Sort((a, b) => a.RowNumber.CompareTo(b.RowNumber));
            }

            var col = row.Columns.FirstOrDefault(x => x.ColumnNumber == Column);
            if (col == null)
            {
                if (dontCreate)
                    return null;

                col = new DrabeRia.Common.Contracts.Shared.Types.ColumnDef()
                {
                    ColumnNumber = Column
                };

                row.Columns.Add(col);
                row.Columns.Sort((a, b) => a.ColumnNumber.CompareTo(b.ColumnNumber));
            }

            return col;
        }

        /// <summary>
        /// The checks run in order and the first match disables the field; when none match it is
        /// Enabled.
        /// </summary>
        public override FieldStates FieldState
        {
            get
            {
                if (Field.LockFirstValue == true && !string.IsNullOrEmpty(Value))
                    return FieldStates.Disabled;

                if (Field.AuthorOnly == true)
                {
                    // Author-only fields are disabled for anyone but the creator, unless CreatedBy
                    // is null.
                    if (ParentForm.EmployeeId != ParentForm.CreatedBy && ParentForm.CreatedBy != null)
                        return FieldStates.Disabled;
                }

                if (Field.Locked == true)
                    return FieldStates.Disabled;

                if (Parent.ParentForm.CompletedDate != null)
                    return FieldStates.Disabled;

                // A form whose EmployeeId differs from the CredentialStore's current user is
                // read-only.
                if (ParentForm.EmployeeId != Client.Core.Helpers.Services.Get<ServiceAccessLayer.CredentialStore>().CurrentUser.Id)
                    return FieldStates.Disabled;

                return FieldStates.Enabled;
            }
        }
    }
}
