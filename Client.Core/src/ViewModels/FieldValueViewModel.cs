/*
 * Keeps one form field's stored string value and turns it into display text, an enabled or
 * disabled state, and typed values for GPS, audio, image, sketch, signature, checkbox, attachment,
 * auto-number and date fields. The typed setters serialize their input, usually to JSON, and pass
 * it to SendToCalc, which queues Calculator.Process on a worker thread and returns at once.
 * SaveValueInner is where this class itself writes Value: it normalizes dates, marks the
 * Operation, stamps a new RevisionId and raises change notifications. Field is looked up lazily
 * from Context by FieldId, and ParentForm supplies the author, owner and completion data that
 * FieldState checks. For table fields, child RowValue objects are built once and cached; they feed
 * GetRowSummary and the RowSummaryChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.ViewModels.ControlFieldValues;
using Client.Core.ViewModels.Helpers;

using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Dbos;
using Mobile.Common.Services;
using Newtonsoft.Json;

namespace Client.Core.ViewModels
{
    /// <summary>
    /// MVVM viewmodel for rendering form fields.  In general, there is one
    /// FieldValueViewModel for every field in a form
    /// Implements INotifyPropertyChanged
    /// </summary>
    public class FieldValueViewModel : ValueDef, IMobileCalculable, INotifyPropertyChanged, INeedsContext
    {
        // INotifyPropertyChanged Members
        #region PropertyChanged Member
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        // INeedsContext Members
        #region NeedsContext Members
        public Dictionary<object, object> Context { get; set; }
        #endregion

        #region Public base class overrides

        /// <summary>
        /// Get or set the form for which this field is displayed.
        /// </summary>
        public virtual FormViewModel ParentForm { get; set; }

        /// <summary>
        /// Cache of child cells keyed by table-field name. It stays null until the first
        /// GetTableValues call, and nothing in this class clears it afterwards, so later changes to
        /// the field's table layout are not picked up.
        /// </summary>
        private Dictionary<string, FieldValueViewModel> _tableValues;
        /// <summary>
        /// Get a dictionary of all values in a table field.
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, FieldValueViewModel> GetTableValues()
        {
            // Later calls return the same dictionary instance, so callers that change it change
            // the shared cache.
            if (_tableValues != null) { return _tableValues; }
            _tableValues = new Dictionary<string, FieldValueViewModel>();
            // Builds one entry per distinct table-field name. If a name repeats, only its first
            // occurrence is kept.
            foreach (TableField tf in Field.GetTableFields())
            {
                if (!_tableValues.ContainsKey(tf.Name))
                {
                    // Each cell gets the Calculator reference this field holds right now, so
                    // assigning Calculator after the first call does not reach cells that already
                    // exist.
                    RowValue rv = new RowValue();
                    rv.Calculator = Calculator;
                    rv.Column = tf.Column;
                    rv.Row = tf.Row;
                    rv.Field = tf;
                    // Parent points back at this field, which lets a cell reach the owning table.
                    rv.Parent = this;
                    _tableValues.Add(tf.Name, rv);
                }
            }
            return _tableValues;
        }

        /// <summary>
        /// Data load method kept for compatibility.  May be removed.
        /// </summary>
        /// <returns></returns>
        public FieldValueViewModel Load()
        {
            // Returns this instance unchanged and loads nothing.
            return this;
        }

        /// <summary>
        /// Calculates the fields current state based on the Field and CurrentForm.
        /// </summary>
        /// <value>The state of the field.</value>
        public virtual FieldStates FieldState
        {
            // Checks run in a fixed order and the first match returns Disabled: a
            // locked-first-value field that already has a value, then the author-only rule, then
            // Locked, then a completed form, then a form assigned to someone other than the
            // signed-in user. Both Field and ParentForm must be non-null here.
            get
            {
                // Layer on extra rules that must be applied for mobile (e.g. authoronly/anyone)
                if (Field.LockFirstValue == true && !String.IsNullOrEmpty(this.Value)) { return FieldStates.Disabled; }
                // Check for if Field is AuthorOnly and CurrentUser is not the author. If not allowed, show as disabled
                if (Field.AuthorOnly == true)
                {
                    // The author-only rule compares the form's EmployeeId with CreatedBy, not with
                    // the signed-in user. A form whose CreatedBy is null passes this rule even
                    // when the two ids differ.
                    if (ParentForm.EmployeeId != ParentForm.CreatedBy)
                    {
                        if (ParentForm.CreatedBy != null)
                        {
                            return FieldStates.Disabled;
                        }
                    }
                }
                if (Field.Locked == true) { return FieldStates.Disabled; }
                if (ParentForm.CompletedDate != null) { return FieldStates.Disabled; }
                if (ParentForm.EmployeeId != null)
                {
                    // Only forms that have an EmployeeId are compared with the current
                    // CredentialStore user. Forms with no EmployeeId fall through to Enabled.
                    if (ParentForm.EmployeeId != Services.Get<CredentialStore>().CurrentUser.Id)
                    {
                        return FieldStates.Disabled;
                    }
                }
                return FieldStates.Enabled;
            }
        }

        /// <summary>
        /// Subscribers receive the row number and the text that GetRowSummary builds for that row.
        /// </summary>
        public delegate void RowSummaryChangedHandler(int rowNumber, string summary);

        public event RowSummaryChangedHandler RowSummaryChanged;
        internal void RaiseRowSummaryChanged(int rowNumber)
        {
            // The null-conditional call skips the whole invocation, argument included, when there
            // are no subscribers, so the summary is only built when someone is listening.
            RowSummaryChanged?.Invoke(rowNumber, GetRowSummary(rowNumber));
        }

        /// <summary>
        /// Get a string summarizing all non-blank values in the table
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public string GetRowSummary(int rowNumber)
        {
            // Takes the cells of one row, drops those with blank display text and joins the rest
            // in column order. Example: row 2 holds column 1 "Red", column 0 "5" and a blank
            // column 3, which gives "5, Red".
            return String.Join(", ", GetTableValues().Values.Cast<RowValue>().Where(x => x.Row == rowNumber && !String.IsNullOrWhiteSpace(x.DisplayText)).OrderBy(x => x.Column).Select(x => x.DisplayText));
        }

        /// <summary>
        /// Get a display-friendly version of a field's value
        /// </summary>
        public string DisplayText
        {
            get
            {
                // File attachment fields enter the switch even with an empty Value, so they show
                // "0 Attachments" instead of null.
                if (!String.IsNullOrEmpty(Value) || Field.Type == FieldType.FileAttachment)
                {
                    switch (Field.Type)
                    {
                        case FieldType.DropDown:
                            // Maps the stored item value to its display name. When Items is null
                            // or no item matches, the raw value is shown.
                            ItemDef dd = Field.Items != null ? Field.Items.FirstOrDefault(x => x.Value == this.Value) : null;
                            return dd != null ? dd.DisplayName : this.Value;

                        case FieldType.GPS:
                            // Returns null unless both coordinates are present, so a GPS value
                            // that holds only an error produces no text and is left out of row
                            // summaries.
                            GPSValue gp = JsonConvert.DeserializeAnonymousType(this.Value, new GPSValue());
                            if (gp != null && gp.Latitude.HasValue && gp.Longitude.HasValue)
                            {
                                return gp.Latitude.ToString() + ", " + gp.Longitude.ToString();
                            }
                            else
                            {
                                return null;
                            }

                        case FieldType.FileAttachment:
                            // Builds the label from the attachment count. Example: a count of 1
                            // gives "1 Attachment", and counts of 0 or 3 give "0 Attachments" and
                            // "3 Attachments".
                            int att = !String.IsNullOrEmpty(this.Value) ? JsonConvert.DeserializeObject<List<FileAttachment>>(this.Value).Count : 0;
                            return att.ToString() + " Attachment" + (att != 1 ? "s" : "");

                        case FieldType.DateTime:
                        case FieldType.Date:
                        case FieldType.Time:
                            {
                                return this.GetDateDisplayText();
                            }
                        case FieldType.AutoNumber:
                            // While the number is still a placeholder, users see the pending
                            // jargon text instead of the raw marker.
                            if (IsPendingAutoNumber)
                            {
                                return JargonManager.AUTONUMBER_PENDING;
                            }
                            return Value;

                        default:
                            break;
                    }
                    // Any other field type shows its raw stored value.
                    return Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Get errors caused by a field's value.  For example, if a gps location can't be determined
        /// due to permissions issues.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                // Only GPS values carry an error. For every other type, and for an empty value,
                // this returns null.
                if (!String.IsNullOrEmpty(this.Value))
                {
                    switch (Field.Type)
                    {
                        case FieldType.GPS:
                            GPSValue gp = JsonConvert.DeserializeAnonymousType(this.Value, new GPSValue());
                            if (gp.Error != null)
                            {
                                return gp.Error;
                            }
                            break;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the internal value of the field.  This is usually the
        /// core piece of data collected via the field.
        /// </summary>
        /// <value>The value.</value>
        public override string Value
        {
            get { return base.Value; }
            set
            {
                // Raises the Value change after the base value is stored, even when the new value
                // equals the old one.
                base.Value = value;
                RaisePropertyChange("Value");
            }
        }

        /// <summary>
        /// Begin the process of saving a value into a field's value.
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>true if saved, false if refused</returns>
        protected bool SaveValueInner(CalculationValue value, string oldValue)
        {
            // Preserve old field state to determine if we need to raise a change event.
            FieldStates oldCalcState = Field != null ? this.FieldState : 0;

            // Ad hoc logic for setting operation type. This is terrible. We should encapsulate the operation-related collections so
            // they can remove and add themselves appropriately.
            if (oldValue == null && !string.IsNullOrWhiteSpace(value?.ToString()) && (this.Operation ?? Operations.None) == Operations.None )
            {
                // Marks Add only for a first value: the old value is null, the new one is
                // non-blank, and no operation is pending yet. Example: old null, new "5",
                // Operation None gives Add, while old "" and new "5" gives Update because "" is
                // not null.
                this.Operation = Operations.Add;
            }
            else if ( oldValue != value?.ToString() )
            {
                // Any other change in string form marks Update. Equal strings leave Operation as
                // it was.
                this.Operation = Operations.Update;
            }

            // Without a Field, Value is not written, but Operation and RevisionId are still
            // updated and the return value still reports the comparison.
            if (Field != null)
            {
                if (Field.Type == FieldType.DateTime || Field.Type == FieldType.Date)
                {
                    // Date and DateTime inputs are parsed and cut to the minute. DateTimeValue
                    // keeps the round-trip "o" form in invariant culture, and Value keeps the
                    // field's formatted display string.
                    DateTimeOffset? dt = FieldValueViewModel.GetDateTimeValue(Field.Type, value, DateTimeValueExtension.GetDateFormatter(Field));
                    DateTimeValue = dt.HasValue ? dt.Value.ToString("o", CultureInfo.InvariantCulture.DateTimeFormat) : null;
                    // An input that cannot be parsed leaves dt null, which clears both
                    // DateTimeValue and Value.
                    Value = dt.HasValue ? DateTimeValueExtension.GetDateString(this, dt.Value) : null;
                }
                else if (Field.Type == FieldType.Time)
                {
                    // Time fields follow the same path but store the round-trip form in TimeValue.
                    DateTimeOffset? dt = FieldValueViewModel.GetDateTimeValue(Field.Type, value, DateTimeValueExtension.GetDateFormatter(Field));
                    TimeValue = dt.HasValue ? dt.Value.ToString("o", CultureInfo.InvariantCulture.DateTimeFormat) : null;
                    Value = dt.HasValue ? DateTimeValueExtension.GetDateString(this, dt.Value) : null;
                }
                else
                {
                    // Every other type stores the string form of the input. A null input clears
                    // the value.
                    Value = value?.ToString();
                }

                // Recomputes the state because LockFirstValue depends on Value. Example: a
                // lock-first field is Enabled while empty; after "x" is saved it becomes Disabled
                // and FieldState is raised.
                if (oldCalcState != FieldState)
                {
                    RaisePropertyChange("FieldState");
                }
            }

            // This revision is stored in the db to track changes.
            // It's used by ValueChange to avoid (or at least limit) reporting of
            // each keystroke.
            RevisionId = Guid.NewGuid();
            // Compares the incoming value's string form with oldValue, not with the normalized
            // Value just written. For a date field, a differently formatted input for the same
            // minute therefore still counts as a change.
            return oldValue != value?.ToString();
        }

        public virtual bool SaveValue(CalculationValue value)
        {
            // Passes the current Value as the old value before SaveValueInner overwrites it.
            return SaveValueInner(value, this.Value);
        }

        /// <summary>
        /// Send the value to the calculator
        /// </summary>
        /// <param name="value">Value.</param>
        public virtual async Task<bool> SendToCalc(CalculationFieldValue value)
        {
            // Passes -1 for column and row, the same values as the overload's defaults.
            return await this.SendToCalc(value, -1, -1);
        }

        protected virtual async Task<bool> SendToCalc(CalculationFieldValue value, int col = -1, int row = -1)
        {
            // Calculator.Process runs later on a worker thread. Awaiting SendToCalc does not wait
            // for the calculation or for any value to be saved.
            Threads.RunOnWorkerThread(() => {
                Calculator.Process(this, value, col, row, false);
            });

            // Always returns true, whatever the calculator later does.
            return true;
        }
        #endregion

        #region Control value overrides
        /// <summary>
        /// Gets or sets the Calculator that will be used to evaluate this field after value is changed.
        /// </summary>
        /// <value>The calculator.</value>
        public CalculationRunner Calculator { get; set; }

        #endregion Control value overrides



        #region Public members specific to mobile client

        // -----------------------------------------------------------------------------------
        // INotifyPropertyChanged
        /// <summary>
        /// Raises the property change.  Pass-through to PropertyChanged.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public void RaisePropertyChange(string propertyName)
        {
            // Raised on the caller's thread, with no check that the value actually changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The Field object for the FieldValue
        /// </summary>
        private Field _field;

        /// <summary>
        /// Gets or sets the field.
        /// </summary>
        /// <value>The field.</value>
        public Field Field
        {
            get
            {
                // Looks the field up in Context only while none is cached, and only when the entry
                // for FieldId is a Field. When the lookup fails, null is returned and the lookup
                // is tried again on the next call.
                if (_field == null && Context != null && Context.ContainsKey(this.FieldId) && Context[this.FieldId] is Field)
                {
                    _field = Context[this.FieldId] as Field;
                }
                return _field;
            }
            set
            {
                // Setting null makes the next get resolve the field from Context again.
                _field = value;
            }
        }

        /// <summary>
        /// Name property for IMobileCalculable
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Needs a resolved Field, and an assigned name is ignored by the empty setter.
                return this.Field.Name;
            }
            set { }
        }

        public string PropertyName { get; set; }

        private bool isMissingRequiredField;

        /// <summary>
        /// Used to track whether this field should be highlighted as missing during validation checks.
        /// If label is updated, raises a property change event.
        /// </summary>
        /// <value>The indicator that field is missing for validation show label red if true</value>
        public bool IsMissingRequiredField
        {
            get { return isMissingRequiredField; }
            set
            {
                // Raises a notification only when the flag actually changes, so repeated
                // validation passes don't refresh the label.
                if (isMissingRequiredField != value)
                {
                    isMissingRequiredField = value;
                    // don't waste the update call if it does not change the value
                    RaisePropertyChange("IsMissingRequiredField");
                }
            }
        }

        #endregion



        #region Internal

        // SIGNATURE //

        /// <summary>
        /// Get FieldValueView.Value parsed to JSON for a signature
        /// </summary>
        /// <returns></returns>
        public SignatureJson GetSignatureJson()
        {
            SignatureJson signature;
            // Only values whose first character is "{" are parsed. Any other value, including one
            // with leading whitespace, gives null without a parse attempt.
            if (!String.IsNullOrEmpty(this.Value) && this.Value.IndexOf("{") == 0)
            {
                signature = JsonConvert.DeserializeObject<SignatureJson>(this.Value);

                return signature;
            }

            return null;
        }

        // SKETCH //
        public SketchValue GetSketchValue()
        {
            // An empty value gives null. Anything else must be valid SketchValue JSON.
            if (string.IsNullOrEmpty(this.Value))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<SketchValue>(this.Value);
        }
        public async Task<SketchFilePaths> GetSketchFilePaths()
        {
            return await GetSketchFilePaths(GetSketchValue());
        }
        public static async Task<SketchFilePaths> GetSketchFilePaths(SketchValue sketchValue)
        {
            // A missing sketch gives an empty path set instead of null, so callers can read its
            // members without a null check.
            if (sketchValue == null)
            {
                return new SketchFilePaths();
            }

            var fileManager = Services.Get<FileManager>();
            var sketchPaths = new SketchFilePaths() { Value = sketchValue.Value };

            // For the background image, FileId wins over AttachmentId. Guid.Parse throws on a
            // malformed FileId, and a full path is looked up only when a file record was found.
            if (!string.IsNullOrEmpty(sketchValue.FileId))
            {
                sketchPaths.AttachmentFile = await fileManager.GetOrDownloadFile(Guid.Parse(sketchValue.FileId));
                sketchPaths.AttachmentFullFilePath = sketchPaths.AttachmentFile != null
                    ? await fileManager.GetFullFilePath(sketchPaths.AttachmentFile.Location, GfDirectory.Files)
                    : null;
            }
            else if (!string.IsNullOrEmpty(sketchValue.AttachmentId))
            {
                sketchPaths.AttachmentFile = await fileManager.GetFileByAttachmentId(sketchValue.AttachmentId);
                sketchPaths.AttachmentFullFilePath = sketchPaths.AttachmentFile != null
                    ? await fileManager.GetFullFilePath(sketchPaths.AttachmentFile.Location, GfDirectory.Files)
                    : null;
            }

            // The drawing layer is resolved separately with the same FileId-first rule, so a
            // sketch can have either layer, both or neither.
            if (!string.IsNullOrEmpty(sketchValue.DrawFileId))
            {
                sketchPaths.DrawAttachmentFile = await fileManager.GetOrDownloadFile(Guid.Parse(sketchValue.DrawFileId));
                sketchPaths.DrawAttachmentFullFilePath = sketchPaths.DrawAttachmentFile != null
                    ? await fileManager.GetFullFilePath(sketchPaths.DrawAttachmentFile.Location, GfDirectory.Files)
                    : null;
            }
            else if (!string.IsNullOrEmpty(sketchValue.DrawAttachmentId))
            {
                sketchPaths.DrawAttachmentFile = await fileManager.GetFileByAttachmentId(sketchValue.DrawAttachmentId);
                sketchPaths.DrawAttachmentFullFilePath = sketchPaths.DrawAttachmentFile != null
                    ? await fileManager.GetFullFilePath(sketchPaths.DrawAttachmentFile.Location, GfDirectory.Files)
                    : null;
            }

            return sketchPaths;
        }

        public async Task<string> GetSignatureFilePath()
        {
            var sig = GetSignatureJson();
            // Returns null when there is no signature JSON, no FileId, or no matching file.
            if (sig?.FileId != null)
            {
                var fileManager = Services.Get<FileManager>();
                var file = await fileManager.GetOrDownloadFile(sig.FileId);
                if (file != null) { return await fileManager.GetFullFilePath(file.Location, GfDirectory.Files); }
            }
            return null;
        }

        public async Task<string> GetESignFilePath()
        {
            // Same lookup as the signature path, but it reads the e-sign JSON.
            var sig = GetESignJson();
            if (sig?.FileId != null)
            {
                var fileManager = Services.Get<FileManager>();
                var file = await fileManager.GetOrDownloadFile(sig.FileId);
                if (file != null) { return await fileManager.GetFullFilePath(file.Location, GfDirectory.Files); }
            }
            return null;
        }

        // E-SIGNATURE //

        /// <summary>
        /// Get FieldValueView.Value parsed to JSON for an e-signature
        /// </summary>
        /// <returns></returns>
        public ESignJson GetESignJson()
        {
            if (!String.IsNullOrEmpty(this.Value))
            {
                // Any non-empty value is parsed as ESignJson, unlike GetSignatureJson, which first
                // checks for a leading "{".
                return JsonConvert.DeserializeObject<ESignJson>(this.Value);
            }
            return null;
        }

        public async Task SetESignValue(ESignJson value)
        {
            // A null value sends null, which clears the field. Otherwise null properties are left
            // out of the JSON.
            await this.SendToCalc(value != null ? new CalculationFieldValue(JsonConvert.SerializeObject(value, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore })) : null);
        }

        public async Task TapESignField(Action openSignatureModalCallback)
        {
            // Three cases: a field that already has a value asks the user before clearing it; a
            // first signature of this type in the form opens the signature modal; otherwise a
            // saved signature or saved initials is reused when one exists.
            if (!string.IsNullOrEmpty(this.Value))
            {
                // Clearing sends null through the calculator and then records the event. Every
                // type other than Signature is reported as "Initials".
                Action yesAction = async () =>
                {
                    await SetESignValue(null);
                    Services.Get<UserTrackingManager>().TrackEvent(UserTrackingEvent.ESignFieldCleared, new Dictionary<string, object> {
                        { "type", Field.Type == FieldType.Signature ? "Signature" : "Initials" },
                        { "view", Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        { "templateId", ParentForm.TemplateId },
                        { "templateName", ParentForm.Template.Name },
                        { "fieldId", FieldId },
                        { "fieldName", Name },
                        { "isPublicForm", false },
                        { "isMobile", true },
                    });
                };
                // The No button runs an empty action, so declining leaves the value as it is.
                EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FIELD_CLEAR_CONFIRM_TITLE, JargonManager.FIELD_CLEAR_CONFIRM_MSG,
                JargonManager.BUTTON_YES, yesAction, JargonManager.BUTTON_NO, () => { }, null,
                true, false);
            }
            else if (!ParentForm.ValuesMap.Any(v => v.Value.Field.Type == this.Field.Type && !String.IsNullOrEmpty(v.Value.Value)))
            {
                // Reached when no field of the same type in ParentForm.ValuesMap, this one
                // included, has a value, so the first signature of a type always goes through the
                // modal on the UI thread.
                Threads.InvokeToUIThread(() =>
                {
                    openSignatureModalCallback?.Invoke();
                });
            }
            else
            {
                // At least one other field of this type is already filled, so the user's stored
                // signature or initials can be reused.
                var settings = Services.Get<IUserSettingsService>().GetUserSettings();
                // Signature fields use the saved signature and every other type uses the saved
                // initials. Missing settings give null and fall back to the modal.
                var savedSig = this.Field.Type == FieldType.Signature ? settings?.SavedSignatures?.Signature : settings?.SavedSignatures?.Initials;
                if (savedSig == null)
                {
                    Threads.InvokeToUIThread(() => {
                        openSignatureModalCallback?.Invoke();
                    });
                }
                else
                {
                    // Reuses the first file of the saved entry, signed by the current user.
                    // Tracking then runs on a worker thread with modalShown set to false.
                    await this.SetESignValue(new ESignJson() { FileId = savedSig.Files.First().FileId, SignedBy = Services.Get<CredentialStore>().CurrentUser.Id });
                    Threads.InvokeToWorkerThread(() =>
                    {
                        Services.Get<UserTrackingManager>().TrackEvent(UserTrackingEvent.ESignFieldFilled, new Dictionary<string, object> {
                            { "type", Field.Type == FieldType.Signature ? "Signature" : "Initials" },
                            { "modalShown", false },
                            { "view", Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                            { "templateId", ParentForm.TemplateId },
                            { "templateName", ParentForm.Template.Name },
                            { "formId", ParentForm.Id },
                            { "formName", ParentForm.Name },
                            { "fieldId", FieldId },
                            { "fieldName", Name },
                            { "isPublicForm", false },
                            { "isMobile", true },
                        });
                    });
                }
            }
        }

        // GPS FIELD //
        #region GPS Functions
        public static GPSValue ParseGPSValue(string value)
        {
            // An empty or null string gives null. Anything else must be valid GPSValue JSON.
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<GPSValue>(value);
            }
            return null;
        }
        public GPSValue GetGPSValue()
        {
            return ParseGPSValue(Value);
        }
        public async Task SetGPSValue(GPSValue gps)
        {
            if (gps == null)
            {
                // A null location sends null, which clears the field.
                await this.SendToCalc(null);
            }
            else
            {
                // Latitude, Longitude and Accuracy are read with .Value, so each must be set; an
                // unset Nullable throws InvalidOperationException.
                await SetGPSValue(gps.Latitude.Value, gps.Longitude.Value, gps.Accuracy.Value, gps.AttachmentId, gps.FileId);
            }
        }
        public async Task SetGPSValue(double? latitude, double? longitude, int? accuracy, string attachmentId = null, string fileId = null)
        {
            // A null RequireMapImage counts as false. LocationManager builds the stored JSON from
            // the location and the attachment ids.
            await this.SendToCalc(new CalculationFieldValue(LocationManager.GetGPSFieldValue(new Location() { Latitude = latitude, Longitude = longitude, Accuracy = accuracy },
                Field.RequireMapImage.HasValue && Field.RequireMapImage.Value, attachmentId, fileId)));
        }
        public async Task<File> GPSLoadMapImage(double latitude, double longitude, LocationManager.GPSMapType maptype = LocationManager.GPSMapType.roadmap, int zoomLevel = 16)
        {
            // A map image is made only when crop dimensions are set, and then W and H must both
            // have values. Without crop dimensions the result is null.
            if (Field.BackgroundCropDimensions != null)
            {
                return await Services.Get<LocationManager>().GPSLoadMapImage(Field.BackgroundCropDimensions.W.Value, Field.BackgroundCropDimensions.H.Value,
                    latitude, longitude, Field.DateStamp.HasValue && Field.DateStamp.Value, Field.FontName, Field.Color, Field.FontSize, this.ParentForm.Id.ToString(), maptype, zoomLevel);
            }
            else
            {
                return null;
            }
        }
        public int GPSGetDefaultZoom(int? accuracy)
        {
            // Passes the accuracy to LocationManager, which picks the zoom.
            return Services.Get<LocationManager>().GPSGetDefaultZoom(accuracy);
        }
        public async Task<File> GetGpsFile()
        {
            return await GetGpsFile(GetGPSValue());
        }
        public static async Task<File> GetGpsFile(GPSValue gpsValue)
        {
            // With neither id there is nothing to load. When both are set, FileId is used and
            // Guid.Parse throws if it is malformed.
            if (gpsValue == null || (string.IsNullOrEmpty(gpsValue.AttachmentId) && string.IsNullOrEmpty(gpsValue.FileId)))
            {
                return null;
            }

            var fileManager = Services.Get<FileManager>();
            if (!string.IsNullOrEmpty(gpsValue.FileId))
            {
                return await fileManager.GetOrDownloadFile(Guid.Parse(gpsValue.FileId));
            }
            return await fileManager.GetFileByAttachmentId(gpsValue.AttachmentId);
        }
        #endregion


        // AUDIO FIELD //
        #region Audio Functions
        public static AudioValue ParseAudioValue(string value)
        {
            // An empty or null string gives null. Anything else must be valid AudioValue JSON.
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<AudioValue>(value);
            }
            return null;
        }
        public AudioValue GetAudioValue()
        {
            return ParseAudioValue(Value);
        }
        public async Task SetAudioValue(AudioValue audio)
        {
            // Audio JSON uses camelCase property names. A null value sends null and clears the
            // field.
            var contractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() { NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy() };
            await this.SendToCalc(audio != null ? new CalculationFieldValue(JsonConvert.SerializeObject(audio, new JsonSerializerSettings() { ContractResolver = contractResolver })) : null);
        }
        #endregion

        // IMAGE FIELD //
        #region Image functions
        public async Task SetImageValue(string attachmentId, string fileId)
        {
            // Both strings must be valid Guids, because Guid.Parse throws on anything else.
            await this.SetImageValue(new ImageValue() { AttachmentId = Guid.Parse(attachmentId), FileId = Guid.Parse(fileId) });
        }

        public async Task SetImageValue(File file)
        {
            ImageValue imageValue = null;
            if (file != null)
            {
                // A null file leaves imageValue null, and the field is cleared.
                imageValue = new ImageValue() { AttachmentId = Guid.Parse(file.AttachmentId), FileId = Guid.Parse(file.Id) };
            }
            await this.SetImageValue(imageValue);
        }

        public async Task SetImageValue(ImageValue imageValue)
        {
            // Image JSON uses the default serializer settings, not the camelCase settings used for
            // audio and attachments.
            await this.SendToCalc(imageValue != null ? new CalculationFieldValue(JsonConvert.SerializeObject(imageValue)) : null);
        }

        public ImageValue GetImageValue()
        {
            // An empty value means no image.
            if (string.IsNullOrEmpty(this.Value)) { return null; }

            // Handle legacy images (where value set to guid)
            if (Guid.TryParse(this.Value, out var oldGuid))
            {
                // A value that is a bare Guid is treated as an attachment id with no file id.
                return new ImageValue() { AttachmentId = oldGuid };
            }

            // Anything else must be ImageValue JSON.
            return JsonConvert.DeserializeObject<ImageValue>(this.Value);
        }

        public async Task<File> GetImageFile()
        {
            var img = GetImageValue();
            if (img == null) { return null; }

            var fileManager = Services.Get<FileManager>();

            // FileId wins over AttachmentId. With neither set the result is null.
            if (img.FileId != null)
            {
                return await fileManager.GetOrDownloadFile(img.FileId.Value);
            }

            if (img.AttachmentId != null)
            {
                return await fileManager.GetFileByAttachmentId(img.AttachmentId.Value.ToString());
            }
            return null;
        }
        #endregion

        // AUTO NUMBER FIELD //
        #region AutoNumber functions

        public bool IsPendingAutoNumber
        {
            get
            {
                // A value is pending when it holds the literal marker or any placeholder that
                // AutoNumberHelper recognizes.
                return !String.IsNullOrEmpty(Value) && (Value.Contains("[##AUTO##]") || AutoNumberHelper.ContainsAutoNumberPlaceholder(Value));
            }
        }

        public async Task GenerateAutoNumber()
        {
            // Only empty or still-pending fields get a number, so an issued number is never
            // replaced. The placeholder is sent first, so the field shows as pending while the web
            // call runs.
            if (string.IsNullOrEmpty(this.Value) || this.IsPendingAutoNumber)
            {
                await this.SendToCalc(new CalculationFieldValue(AutoNumberHelper.GetAutoNumberPlaceholder()));
                // Without a registered WebService the placeholder stays, and a later call can try
                // again.
                if (Services.Get<WebService>() != null)
                {
                    var res = await Services.Get<WebService>().GetNextAutoNumber(this.FieldId.ToString());
                    // When the request fails, the placeholder is sent again, so the field stays
                    // pending instead of keeping a wrong number.
                    await this.SendToCalc(new CalculationFieldValue(res.ReturnStatus == WSResult.Success ? res.ExtraInformation : AutoNumberHelper.GetAutoNumberPlaceholder()));
                }
            }
        }

        #endregion


        // CHECKBOXES //
        #region checkbox functions (including click logic)

        internal bool IsChecked(Guid? itemId = null)
        {
            // A null value is unchecked for both checkbox types, and any other field type always
            // gives false.
            if (this.Value != null)
            {
                if (Field.Type == FieldType.CheckBox)
                {
                    bool isChecked = false;
                    // A single checkbox is checked only when its value parses as true, ignoring
                    // case. Any text that does not parse counts as unchecked.
                    return Boolean.TryParse(this.Value, out isChecked) && isChecked ? true : false;
                }
                else if (Field.Type == FieldType.CheckBoxGroup)
                {
                    // For a group, the value is a ";"-separated list of item values. Example:
                    // "A;C" with an item whose Value is "C" gives true. An unknown itemId gives
                    // false.
                    var itemDef = Field.Items.FirstOrDefault(x => x.Id == itemId);
                    List<string> checkedValues = this.Value?.Split(';').ToList() ?? new List<string>();
                    return itemDef != null && checkedValues.Contains(itemDef.Value) ? true : false;
                }
            }

            return false;
        }

        public async Task SetChecked(bool? check = null)
        {
            if (Field.Type == FieldType.CheckBox)
            {
                //NEED TO TOGGLE
                if (!check.HasValue || check == null)
                {
                    // A value that does not parse counts as false, so toggling an empty checkbox
                    // sends "true".
                    bool cbx;
                    Boolean.TryParse(this.Value, out cbx);

                    // Sends the flipped state in lower case, "true" or "false", which IsChecked
                    // parses back.
                    await this.SendToCalc(new CalculationFieldValue((!cbx).ToString().ToLower()));
                }

                //OR SET SPECIFIC VALUE (for new on tap state change)
                else
                {
                    // Sends the requested state in lower case. Field types other than CheckBox are
                    // ignored.
                    await this.SendToCalc(new CalculationFieldValue(check.ToString().ToLower()));
                }
            }
        }

        public async Task SetCheckedInGroup(Guid itemId, bool? check = null)
        {
            if (Field.Type == FieldType.CheckBoxGroup)
            {
                // The item is found by Id among the field's items.
                var itemDef = Field.Items.FirstOrDefault(x => x.Id == itemId);

                if (itemDef == null)
                {
                    // An unknown item is logged with the field id and nothing is sent.
                    Logger.Log(LogLevel.Warning, $"Tried to set a group cb with no item id {this.FieldId}");
                    return;
                }


                if (!check.HasValue || check == null)
                { //TOGGLE
                    // MultiSelect treats null as false, so single selection is the default.
                    if (Field.MultiSelect.GetValueOrDefault())
                    {
                        // A multi-select toggle removes the item value when it is present and adds
                        // it at the end otherwise. Example: "A;B" toggling B gives "A", and
                        // toggling C gives "A;B;C".
                        List<string> checkedValues = String.IsNullOrWhiteSpace(this.Value) ? new List<string>() : this.Value.Split(';').ToList(); //check for nil
                        if (checkedValues.Contains(itemDef.Value)) { checkedValues.Remove(itemDef.Value); }
                        else { checkedValues.Add(itemDef.Value); }

                        // Removing the last item sends an empty string, not null.
                        await this.SendToCalc(new CalculationFieldValue(string.Join(";", checkedValues.ToArray())));
                    }
                    else
                    {
                        // In single selection, tapping the selected item clears the field and
                        // tapping any other item replaces it.
                        if (this.Value == itemDef.Value)
                        {
                            await SendToCalc(null);
                        }
                        else
                        {
                            await SendToCalc(new CalculationFieldValue(itemDef.Value));
                        }
                    }
                }
                else
                { //SEND INDIV CHECK VALUE
                    if (Field.MultiSelect.GetValueOrDefault())
                    {
                        // An explicit state adds the item value only when it is absent, so no
                        // value is listed twice, and removes it only when present.
                        List<string> checkedValues = String.IsNullOrWhiteSpace(this.Value) ? new List<string>() : this.Value.Split(';').ToList(); //check for nil
                        if (check.Value == true)
                        { //IF CHECKED, ADD TO COLLECTION
                            if (!checkedValues.Contains(itemDef.Value)) { checkedValues.Add(itemDef.Value); }
                        }
                        else
                        { //IF NOT CHECKED, REMOVE FROM COLLECTION
                            if (checkedValues.Contains(itemDef.Value)) { checkedValues.Remove(itemDef.Value); }
                        }
                        await SendToCalc(new CalculationFieldValue(Field.MultiSelect.GetValueOrDefault() ? string.Join(";", checkedValues.ToArray()) : itemDef.Value));
                    }
                    else
                    {
                        // On untap
                        if ( this.Value == itemDef.Value && check == false)
                        {
                            // In single selection, an explicit false on the selected item clears
                            // the field.
                            await SendToCalc(null);
                        }
                        else
                        {
                            // An explicit false on an item that is not selected sends nothing, and
                            // true selects the item.
                            if (check.Value == true)
                            {
                                await SendToCalc(new CalculationFieldValue(itemDef.Value));
                            }
                        }
                    }
                }
            }
        }

        #endregion

        // FILE ATTACHMENT //
        #region File Attachments
        public List<FileAttachment> GetFileAttachmentValue()
        {
            // An empty value gives an empty list, never null.
            if (string.IsNullOrEmpty(Value))
            {
                return new List<FileAttachment>();
            }
            else
            {
                try
                {
                    return JsonConvert.DeserializeObject<List<FileAttachment>>(Value);
                }
                catch
                {
                    // JSON that does not parse also gives an empty list, because every exception
                    // is caught.
                    return new List<FileAttachment>();
                }
            }
        }

        public async Task SetFileAttachmentValue(List<FileAttachment> fileAttachmentValue)
        {
            var contractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() { NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy() };
            // Attachment lists are stored as camelCase JSON. A null list sends null and clears the
            // field.
            await this.SendToCalc(fileAttachmentValue != null ? new CalculationFieldValue(JsonConvert.SerializeObject(fileAttachmentValue, new JsonSerializerSettings() { ContractResolver = contractResolver })) : null);
        }

        public async Task RemoveFileAttachment(FileAttachment attachment)
        {
            var vals = GetFileAttachmentValue();
            // Removes by the attachment's Index, so Index must match its position in the list; an
            // out-of-range Index throws ArgumentOutOfRangeException.
            vals.RemoveAt(attachment.Index);
            // Renumbers the remaining entries from zero. Example: removing index 1 from 0, 1, 2
            // leaves entries renumbered 0 and 1.
            for (var i = 0; i < vals.Count; i++)
            {
                vals[i].Index = i;
            }
            await SetFileAttachmentValue(vals);
            // The file record is deleted after the new list is handed to the calculator, which may
            // not have run yet.
            Services.Get<Database>().DeleteFile(attachment.FileId.ToString());
        }
        #endregion


        #region Date Time handling
        public static DateTimeOffset? GetDateTimeValue(FieldType fieldType, CalculationValue value, System.Globalization.DateTimeFormatInfo dateTimeFormatInfo)
        {
            DateTimeOffset? dt = null;

            // A value that already carries a DateValue is used as is, with no string parsing.
            if (value != null && value.DateValue.HasValue)
            {
                dt = value.DateValue.Value;
            }
            else
            {
                DateTimeOffset tryDate;
                // Each type first tries its exact pattern from the given format info: "F" for the
                // full date and time, "d" for the short date and "t" for the short time.
                if (fieldType == FieldType.DateTime)
                {
                    if (DateTimeOffset.TryParseExact(value?.ToString(), @"F", dateTimeFormatInfo, DateTimeStyles.None, out tryDate))
                    {
                        dt = tryDate;
                    }
                }
                if (fieldType == FieldType.Date)
                {
                    if (DateTimeOffset.TryParseExact(value?.ToString(), @"d", dateTimeFormatInfo, DateTimeStyles.None, out tryDate))
                    {
                        dt = tryDate;
                    }
                }
                if (fieldType == FieldType.Time)
                {
                    if (DateTimeOffset.TryParseExact(value?.ToString(), @"t", dateTimeFormatInfo, DateTimeStyles.None, out tryDate))
                    {
                        dt = tryDate;
                    }
                }

                // The general parse runs after the exact one and overrides its result whenever it
                // succeeds. Field types other than DateTime, Date and Time always end with null.
                if (DateTimeOffset.TryParse(value?.ToString(), dateTimeFormatInfo, DateTimeStyles.None, out tryDate))
                {
                    if (fieldType == FieldType.DateTime || fieldType == FieldType.Date) {
                        dt = tryDate;
                    }
                    else if (fieldType == FieldType.Time) {
                        dt = tryDate;
                    }
                }
            }

            if (dt != null)
            {
                // Database values should not go further than minutes, because SQlite does not support
                // nanosecond timestamps, so we round down to the closest minute.
                return new DateTimeOffset(dt.Value.Year, dt.Value.Month, dt.Value.Day, dt.Value.Hour, dt.Value.Minute, 0, 0, dt.Value.Offset);
            }

            return dt;
        }
        #endregion
        #endregion

        /// <summary>
        /// Helper for setting property values that use field value as value input.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SavePropertyValue(string propertyName, CalculationValue value)
        {
            // A blank property name means the field's own value, which takes the normal SaveValue
            // path.
            if ( string.IsNullOrWhiteSpace( propertyName ))
            {
                SaveValue(value);
                return;
            }

            // Any other property is saved by the Field, which must be resolved at this point.
            Field.SavePropertyValue( propertyName, value);
        }
    }
}
