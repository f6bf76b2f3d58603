/*
 * Manages the form lifecycle on the client: loading, creating, saving, completing, reopening,
 * transferring, copying, deleting, naming, tagging and PDF export, with collaborators resolved
 * through the Services locator. LoadExistingForm and LoadNewForm go through LoadForm to
 * GetExistingForm or GetNewForm, and both of those call PrepareForm. PrepareForm attaches the
 * template, sets field values and wires a CalculationRunner whose FormValuesUpdated event calls
 * Calculator_FormValuesUpdated, which renames the form and saves it. Save takes _saveLock only for
 * the form held in CurrentForm; InnerSave writes either a legacy Form row or a merge through
 * IFormService, depending on UseNewSync. SaveFormData then asks the active sync mechanism to push
 * changes, and the form list, search results and recent items are refreshed after changes users
 * can see.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.ViewModels;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.PdfGenerator.Core;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;
using DrabeRia.Common.PdfGenerator.Mivoza;
using DrabeRia.Common.Utilities;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Newtonsoft.Json;
using CalculationRunner = Client.Core.BusinessLayer.Calculation.CalculationRunner;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Holds one shared piece of state, CurrentForm, which several methods compare against to
    /// decide whether to lock, show dialogs or update navigation.
    /// </summary>
    public class FormManager
    {
        /// <summary>
        /// None means no stored preference; GetPreferredFormViewType treats it like a missing
        /// setting and falls back to FormView.
        /// </summary>
        public enum FormViewType { None, ListView, FormView }
        /// <summary>
        /// Settings key under which SetPreferredFormViewType stores the enum name as a string and
        /// GetPreferredFormViewType parses it back.
        /// </summary>
        private static readonly string preferredFormViewKey = "PreferredFormView";
        /// <summary>
        /// While false, the UI-thread guards in GetExistingForm and GetNewForm neither alert nor
        /// log, but they still move the work onto a background thread.
        /// </summary>
        private bool alertOnUIThread = false;

        /// <summary>
        /// Serializes writes of the current form between Save and WithSaveLock; saves of any other
        /// form proceed without this lock.
        /// </summary>
        private readonly object _saveLock = new object();

        /// <summary>
        /// Both subscriptions react only when the event's UpdatedIds contain the id of the form
        /// held in CurrentForm at the time the event arrives.
        /// </summary>
        public FormManager()
        {
            Services.Get<IEventBroker>().Subscribe <FormsDownloadedEvent>(
                (x) =>
                {
                    if (CurrentForm != null && x.UpdatedIds.Contains(CurrentForm.Id))
                    {
                        OnFormChanged();
                    }
                });
            Services.Get<IEventBroker>().Subscribe<FormsUploadedEvent>(
                (x) =>
                {
                    if (CurrentForm != null && x.UpdatedIds.Contains(CurrentForm.Id))
                    {
                        OnFormChanged();
                    }
                });
        }

        /// <summary>
        /// Cleared at the start of each LoadForm and set when loading throws; LoadForm swallows the
        /// exception, so callers read this from their OnFormLoaded handler.
        /// </summary>
        public Exception LoadException { get; set; }

        private void OnFormChanged()
        {
            
        }

        /// <summary>
        /// Set only by LoadForm and cleared by UnloadForm; its Id decides whether Save and
        /// WithSaveLock lock and whether InnerSave updates navigation.
        /// </summary>
        public FormView CurrentForm { get; private set; }
        /// <summary>
        /// Invoked exactly once per LoadForm, whether the load succeeded, returned a null form or
        /// threw.
        /// </summary>
        public Action OnFormLoaded { get; set; }
        public Action<bool> OnFormLockedChanged { get; set; }

        public virtual Platform Platform => Services.Get<DeviceManager>().Platform;

        /// <summary>
        /// False when the editor page has no parameters or they are not FormEditorParams.
        /// </summary>
        public bool IsFormTour => (Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormEditor) as FormEditorParams)?.IsTour ?? false;

        /// <summary>
        /// Compares only the date part against local today. A form dated today at 15:00 gives
        /// TODAY, one dated yesterday gives YESTERDAY, and anything else uses the culture's long
        /// date pattern "D".
        /// </summary>
        private string GetSectionTitle(DateTime formDate)
        {
            var date = formDate.Date;
            if (date == DateTime.Now.Date)
                return JargonManager.TODAY;
            if (date == DateTime.Now.Date.AddDays(-1))
                return JargonManager.YESTERDAY;

            return formDate.ToString("D");
        }

        public FormDetailsViewModel GetFormDetailsViewModel(FormViewModel form)
        {
            return new FormDetailsViewModel(form);
        }

        /// <summary>
        /// Builds one CREATED entry, one TRANSFER entry per history item and, if completed, one
        /// COMPLETED entry; shifts each by the UTC offset, sorts newest first and groups by
        /// calendar day. CreatedBy must have a value, and EmployeeId must have one when
        /// CompletedDate is not blank.
        /// </summary>
        public List<Grouping<string, FormHistoryItem>> GetFormHistory(FormViewModel form)
        {
            var entries = new List<FormHistoryItem>();
            // Hash sets deduplicate ids so that each employee and group is fetched in a single
            // database query, however often it appears in the history.
            var userIds = new HashSet<Guid>();
            var groupIds = new HashSet<Guid>();
            userIds.Add(form.CreatedBy.Value);
            userIds.UnionWith(form.TransferHistory.Where(x => x.Type == (int)FormTransferHelper.TransferType.Employee && x.DestId.HasValue).Select(x => x.DestId.Value).Distinct());
            groupIds.UnionWith(form.TransferHistory.Where(x => x.Type == (int)FormTransferHelper.TransferType.Group && x.DestId.HasValue).Select(x => x.DestId.Value).Distinct());
            // The completer is taken to be the form's EmployeeId, so that user is added to the
            // lookup set.
            if (!string.IsNullOrWhiteSpace(form.CompletedDate))
                userIds.Add(form.EmployeeId.Value);

            var database = Services.Get<Database>();
            var currentUserId = Services.Get<CredentialStore>().CurrentUser.Id.ToString();
            // Ids are passed and later compared as strings because Employee and Group ids are
            // matched with ToString of the Guid.
            var users = database.GetEmployees(userIds.Select(x => x.ToString()).ToArray());
            var groups = database.GetGroups(groupIds.Select(x => x.ToString()).ToArray());

            // Example: a CreatedDate of 14:30 UTC with UtcOffsetMinutes of -300 gives a TimeStamp
            // of 09:30 and a DateTimeText of "09:30 AM".
            entries.Add(new FormHistoryItem()
            {
                Type = HistoryType.CREATED,
                TimeStamp = Dates.Parse(form.CreatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes),
                DateTimeText = Dates.Parse(form.CreatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes).ToString("hh:mm tt"),
                Text = GetUserName(users.SingleOrDefault(x => x.Id == form.CreatedBy.Value.ToString()), currentUserId)
            });
            // Employee transfers resolve to a user name; any other transfer type is looked up as a
            // group and shows UNKNOWN when no group matches.
            foreach (var item in form.TransferHistory)
            {
                string text;
                // Matches the same Employee type used to collect userIds above, so every employee
                // destination has already been fetched.
                if (item.Type == (int)FormTransferHelper.TransferType.Employee)
                {
                    text = GetUserName(users.SingleOrDefault(x => x.Id == item.DestId?.ToString()), currentUserId);
                }
                else
                {
                    var group = groups.SingleOrDefault(x => x.Id == item.DestId?.ToString());
                    text = group != null ? group.Name : JargonManager.UNKNOWN;
                }
                entries.Add(new FormHistoryItem()
                {
                    Type = HistoryType.TRANSFER,
                    TimeStamp = Dates.Parse(item.Date).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes),
                    DateTimeText = Dates.Parse(item.Date).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes).ToString("hh:mm tt"),
                    Text = text
                });
            }
            // The COMPLETED entry uses the same UTC offset as the others, so it sorts correctly
            // against transfers made on the same day.
            if (!string.IsNullOrEmpty(form.CompletedDate))
            {
                entries.Add(new FormHistoryItem()
                {
                    Type = HistoryType.COMPLETED,
                    TimeStamp = Dates.Parse(form.CompletedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes),
                    DateTimeText = Dates.Parse(form.CompletedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes).ToString("hh:mm tt"),
                    Text = GetUserName(users.SingleOrDefault(x => x.Id == form.EmployeeId.Value.ToString()), currentUserId)
                });
            }

            // Sorting happens before grouping, and GroupBy keeps the order of first occurrence, so
            // both the day sections and the entries inside each section come out newest first.
            return entries
                .OrderByDescending(x => x.TimeStamp)
                .GroupBy(x => x.TimeStamp.Date)
                .Select(x => new Grouping<string, FormHistoryItem>(GetSectionTitle(x.Key), x))
                .ToList();
        }

        /// <summary>
        /// Returns UNKNOWN for a missing employee, YOU when the id equals the current user's id
        /// string, and "First Last" otherwise.
        /// </summary>
        private string GetUserName(Employee employee, string currentUserId)
        {
            if (employee == null)
                return JargonManager.UNKNOWN;
            if (employee.Id == currentUserId)
                return JargonManager.YOU;
            return employee.FirstName + " " + employee.LastName;
        }


        /// <summary>
        /// Existing forms are loaded by id; any initial values are applied after the calculator's
        /// first pass.
        /// </summary>
        public async Task LoadExistingForm(string formId, Dictionary<string, string> initialValues = null)
        {
            await LoadForm(formId, null, initialValues);
        }

        /// <summary>
        /// New forms are created from the template; a fresh form id is generated in GetNewForm.
        /// </summary>
        public async Task LoadNewForm(string templateId, Dictionary<string, string> initialValues = null)
        {
            await LoadForm(null, templateId, initialValues);
        }

        /// <summary>
        /// Unloads the previous form first, so CurrentForm is null while loading. A formId takes
        /// priority over a templateId, and if neither is given an ArgumentException is raised
        /// inside the try and ends up in LoadException.
        /// </summary>
        private async Task LoadForm(string formId, string templateId, Dictionary<string, string> initialValues = null)
        {
            LoadException = null;
            UnloadForm();

            FormViewModel form = null;
            try
            {
                if (!string.IsNullOrEmpty(formId))
                {
                    // Only setRecentlyOpened is true here; PDF waiting, image skipping and
                    // skipPrepare stay false.
                    form = await GetExistingForm(formId, false, true, false, false, false, initialValues);
                }
                else if (!string.IsNullOrEmpty(templateId))
                {
                    form = await GetNewForm(templateId, initialValues);
                }
                else
                {
                    throw new ArgumentException("Form id or template id must be passed in.");
                }

                // A null form alerts the user and returns without setting LoadException, so
                // handlers can't tell this case from success through that property alone.
                if (form == null)
                {
                    Alert.SingletonInstance.Show("", JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK);
                    OnFormLoaded?.Invoke();
                    return;
                }

                // The stored preference is overridden by the template. With no pages there is
                // nothing to show in form view, so it becomes ListView; with pages but no data
                // layouts it becomes FormView.
                FormViewType viewType = GetPreferredFormViewType();

                if (form.Template.Pages.Count == 0)
                {
                    viewType = FormViewType.ListView;
                }
                else if (form.Template.DataLayoutVMs.Count == 0)
                {
                    viewType = FormViewType.FormView;
                }

                // CurrentForm is assigned before Initialize is awaited, so if Initialize throws,
                // CurrentForm stays set while LoadException records the error.
                CurrentForm = new FormView(form, viewType);
                await CurrentForm.Initialize();
            }
            catch (Exception ex)
            {
                LoadException = new WrapperException(JargonManager.ERROR_GENERIC, ex);
            }
            OnFormLoaded?.Invoke();
        }

        // Removes the current form from everywhere it may be referenced so it can be unloaded from memory
        public void UnloadForm()
        {
            // The form is disposed before the reference is cleared; calling this with no form
            // loaded does nothing.
            CurrentForm?.Dispose();
            CurrentForm = null;
        }

        /// <summary>
        /// Only GetAllEntities runs inside Task.Run. The Select, Where and OrderBy steps are
        /// deferred LINQ, so mapping, removing the current user and sorting by Name happen when the
        /// caller enumerates the result.
        /// </summary>
        public async Task<IEnumerable<ITransferTargetViewModel>> GetTransferTargetList(string search = "", int limit = 1000)
        {
            return await Task.Run
            (
                () => Services.Get<Database>().GetAllEntities(search, limit)
                    .Select<Entity, ITransferTargetViewModel>
                    (
                        x =>
                        {
                            if (x is Employee employee) return new EmployeeTransferTargetViewModel(employee);
                            if (x is Group group) return new GroupTransferTargetViewModel(group);
                            return default;
                        }
                    )
                    .Where(x => x.Id != Services.Get<CredentialStore>().CurrentUser.Id.ToString())
                    .OrderBy(x => x.Name)
            );
        }

        /// <summary>
        /// A server failure is returned unchanged; a server success whose local download fails is
        /// replaced by an error result carrying FORM_DOWNLOADERROR.
        /// </summary>
        public async Task<WebServiceResult> AssignForm(string formId)
        {
            var result = await Services.Get<WebService>().AssignForm(formId);
            if (result.Success)
            {
                if (!(await Services.Get<SyncManager>().DownloadForm(formId)))
                    return new WebServiceResult(WSResult.Error, JargonManager.FORM_DOWNLOADERROR, "", "DownloadForm failed for form ID " + formId);
            }
            return result;
        }

        /// <summary>
        /// Keys must match ValuesMap keys, and keys with no matching field are ignored. Each value
        /// goes through SendToCalc and is awaited in turn, so its calculations finish before the
        /// next value is sent.
        /// </summary>
        private async Task ApplyInitialValues(FormViewModel form, Dictionary<string, string> initialValues = null)
        {
            if (initialValues != null)
            {
                // Lookups go against a snapshot of ValuesMap taken before any value is sent to the
                // calculator.
                var valuesMap = new Dictionary<string, FieldValueViewModel>(form.ValuesMap);
                foreach (var initialValue in initialValues)
                {
                    if (valuesMap.ContainsKey(initialValue.Key))
                    {
                        await valuesMap[initialValue.Key].SendToCalc(new CalculationFieldValue(initialValue.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the stored form, downloading it first if it is missing locally, and deserializes
        /// it. It then marks the form as recently opened, prepares it, runs a full calculation,
        /// applies initial values and renames the form when its name holds an auto-number
        /// placeholder.
        /// </summary>
        public virtual async Task<FormViewModel> GetExistingForm(string id, bool isSharedNOTUSED = false, bool setRecentlyOpened = true, bool waitForPdf = false, bool skipImages = false, bool skipPrepare = false, Dictionary<string, string> initialValues = null)
        {
            if (Threads.IsUIThread)
            {
                var message = "GetExistingForm is running on the UI thread.   This will result in unacceptably slow loading and poor UI performance.";
                if (alertOnUIThread)
                {
                    if (EnvironmentInfoManager.IsDevelopment)
                    {
                        Alert.SingletonInstance.ShowError("Development-only alert", message);
                    }
                    else
                    {
                        Logger.Log(LogLevel.Error, message);
                    }
                }
                // The recursive call runs on the thread pool, where Threads.IsUIThread is false,
                // so the second pass does the actual work.
                return await Task.Run(async () => await GetExistingForm(id, isSharedNOTUSED, setRecentlyOpened, waitForPdf, skipImages, skipPrepare, initialValues));
            }

            // Passed to SimpleConverter during deserialization.
            var syncedForms = new List<object>();

            var formDba = Services.Get<Database>().GetFormById(id);
            // A stored row whose Value is null is treated the same as a missing row and triggers a
            // download.
            if (formDba?.Value == null)
            {
                if (Services.Get<ISyncService>().UseNewSync())
                {
                    // Guid.Parse throws a FormatException for an id that is not a GUID, before any
                    // download is attempted.
                    var formId = Guid.Parse(id);
                    var result = await Services.Get<IFormService>().DownloadFullForms(new List<Guid> { formId });
                    if (!result.Contains(formId))
                    {
                        throw new Exception("Couldn't download form");
                    }
                }
                else
                {
                    if (!await Services.Get<SyncManager>().DownloadForm(id))
                    {
                        throw new Exception("Couldn't download form");
                    }
                }

                // The form is read again after the download; if it is still missing, a download
                // that reported success still ends in an exception.
                formDba = Services.Get<Database>().GetFormById(id);

                if (formDba?.Value == null)
                {
                    throw new Exception("Couldn't download form");
                }
            }
            // A missing or empty template version is logged for diagnosis only; loading continues.
            if (string.IsNullOrWhiteSpace(formDba.TemplateVersionId) || formDba.TemplateVersionId == Guid.Empty.ToString())
            {
                Logger.LogException(new WrapperException("FormManager.GetExistingForm - (debug) template version ID missing getting form", $"Form = {formDba.Id}"));
            }

            // The row's Value column holds the form JSON, and the converter maps its FormDef shape
            // onto a FormViewModel.
            var formVM = JsonConvert.DeserializeObject<FormViewModel>(formDba.Value, new SimpleConverter<FormDef, FormViewModel>(syncedForms));
            // These columns overwrite whatever the JSON contained, so the database columns win for
            // name, completion and update metadata.
            formVM.Name = formDba.Name;
            formVM.CompletedDate = formDba.CompletedDate;
            formVM.ManualNameOverride = formDba.ManualNameOverride;
            formVM.LastUpdatedDate = formDba.LastUpdatedDate;

            // Skipped when setRecentlyOpened is false, so background loads don't disturb the
            // recent-items list.
            if (setRecentlyOpened) await Services.Get<RecentItemManager>().SetFormOpened(id, DateTime.UtcNow, true);

            // The template id comes from the deserialized JSON, not from the database row.
            await PrepareForm(formVM.TemplateId.ToString(), formVM, waitForPdf, skipImages);
            // Runs one full calculator pass before initial values are applied, so initial values
            // land on top of computed defaults.
            await formVM.Calculator.Process(null, null, -1, -1, true);

            await ApplyInitialValues(formVM, initialValues);

            // Either the literal "[##AUTO##]" or a placeholder recognised by AutoNumberHelper
            // triggers UpdateFormName, which saves the form if the name changes.
            if (formVM.Name.Contains("[##AUTO##]") || AutoNumberHelper.ContainsAutoNumberPlaceholder(formVM.Name))
            {
                await UpdateFormName(formVM);
            }

            return formVM;
        }

        /// <summary>
        /// Creates an unsaved form for the template. Prepares it, stamps ownership and creation
        /// data, runs the calculator for defaults, applies initial values, generates the name and
        /// records the template as used.
        /// </summary>
        public async Task<FormViewModel> GetNewForm(string templateId, Dictionary<string, string> initialValues = null)
        {
            if (Threads.IsUIThread)
            {
                var message = "GetNewForm is running on the UI thread.   This will result in unacceptably slow loading and poor UI performance.";
                if (alertOnUIThread)
                {
                    if (EnvironmentInfoManager.IsDevelopment)
                    {
                        Alert.SingletonInstance.ShowError("Development-only alert", message);
                    }
                    else
                    {
                        Logger.Log(LogLevel.Error, message);
                    }
                }
                return await Task.Run(async () => await GetNewForm(templateId, initialValues));
            }

            // Values is left null, so PrepareForm receives no existing values and every field
            // starts from the template.
            var form = new FormViewModel { Id = Guid.NewGuid(), Tags = new List<TagDef>() };

            await PrepareForm(templateId, form);

            // The handler is declared as null first so that the lambda can refer to itself and
            // unsubscribe on the first FormValuesUpdated. That way the form is marked as recently
            // opened once, only after its first calculator update.
            CalculationRunner.FormValuesUpdatedHandler runOnceHandler = null;
            runOnceHandler = (x) =>
            {
                form.Calculator.FormValuesUpdated -= runOnceHandler;
                //Don't need to await since only starting a task
                Services.Get<RecentItemManager>().SetFormOpened(form.Id.ToString(), DateTime.UtcNow, true);
            };
            form.Calculator.FormValuesUpdated += runOnceHandler;

            // Ownership fields are set after PrepareForm but before Process, so calculations that
            // read them see the current user.
            form.EmployeeId = Services.Get<CredentialStore>().CurrentUser.Id;
            form.CreatedBy = Services.Get<CredentialStore>().CurrentUser.Id;
            form.CreatedDate = Dates.Format(DateTimeOffset.UtcNow);
            form.LastUpdatedBy = Services.Get<CredentialStore>().CurrentUser.Id;
            // Defaults are computed before initial values, so the initial values are not
            // overwritten by default calculations.
            await form.Calculator.Process(); // Do this to get all defaults processed

            //Apply initial values after other calcs
            await ApplyInitialValues(form, initialValues);

            // The name is generated last so that bracket placeholders and expressions see both
            // defaults and initial values.
            form.Name = await GenerateFormName(form);

            await Services.Get<RecentItemManager>().SetTemplateUsed(templateId, DateTime.UtcNow, true);

            // Tracked with the template name as the only property.
            TrackEvent(UserTrackingEvent.NewFormStarted, new Dictionary<string, object> { { "templateName", form.Template.Name } });

            return form;
        }

        /// <summary>
        /// Maps the helper's CompleteFormResult onto Result: already-completed forms count as
        /// success, missing fields return FailureWithValue with the helper's extra information, and
        /// success saves and refreshes everything.
        /// </summary>
        public async Task<ReturnValue<Result,string>> CompleteForm(FormViewModel form)
        {
            //Check for completion, preconditions, etc...
            //Set form.CompletedDate
            //Save
            FormCompleteHelper helper = new FormCompleteHelper();
            ReturnValue<CompleteFormResult, string> result = await helper.CompleteForm(form, LocationManager);
            switch (result.ReturnStatus)
            {
                case CompleteFormResult.AlreadyCompleted:
                    // Logged as an error but reported to the caller as success.
                    Logger.Log(LogLevel.Error, "CompleteForm called on form: " + form.Id.ToString() + " when it was already completed");
                    return new ReturnValue<Result, string>(Result.Success);
                case CompleteFormResult.MissingFields:
                    // The missing-fields dialog is raised only when the form being completed is
                    // the source form of CurrentForm.
                    if (CurrentForm.GetSourceForm() == form)
                    {
                        //Show the form completion error dialog
                        CurrentForm.OnCompleteFailedBecauseOfMissingRequiredFields?.Invoke();
                    }
                    return new ReturnValue<Result, string>(Result.FailureWithValue, result.ExtraInformation); //Field with error needs to be in the error message.

                case CompleteFormResult.Success:
                    // On success the order is: save the completed form, raise FieldState on every
                    // value to redraw the banners, recompute actions, request a sync, then refresh
                    // the list, search results and recent items.
                    Save(form);
                    //Force UI Update to show the banner
                    foreach (var fieldValue in form.ValuesMap.Values)
                    {
                        fieldValue.RaisePropertyChange("FieldState");
                    }
                    UpdateAvailableActions(form);
                    SaveFormData(form.Id.ToString());
                    TrackEvent(UserTrackingEvent.FormCompleted, new Dictionary<string, object> { { "templateName", form.Template.Name } });
                    //Refresh search list / form list. This will also handle removing the form from the list if it's not supposed to show up there anymore.
                    Services.Get<FormListManager>().RefreshFormList();
                    await RefreshSearchResults();
                    await Services.Get<RecentItemManager>().UpdateRecentForms();
                    return new ReturnValue<Result, string>(Result.Success);
                // Any status other than the three handled above is treated as a programming error
                // and thrown.
                default:
                    throw new Exception(result.ReturnStatus + " is an invalid return value for CompleteForm");
            }
        }

        /// <summary>
        /// Clears CompletedDate and repeats the success path of CompleteForm. Returns true whenever
        /// it finishes; exceptions from the awaited refreshes propagate.
        /// </summary>
        public async Task<bool> ReopenForm(FormViewModel form)
        {
            form.CompletedDate = null;

            Save(form);
            //Force UI Update to show the banner
            foreach (var fieldValue in form.ValuesMap.Values)
            {
                //Update the form's UI (Remove the Completed icon from tabs, etc...)
                fieldValue.RaisePropertyChange("FieldState");
            }
            UpdateAvailableActions(form);
            SaveFormData(form.Id.ToString());
            TrackEvent(UserTrackingEvent.FormReopened);

            Services.Get<FormListManager>().RefreshFormList();
            await RefreshSearchResults();
            await Services.Get<RecentItemManager>().UpdateRecentForms();

            return true;
        }

        /// <summary>
        /// The transfer history is replaced only when a non-empty list is passed. Save persists
        /// only when the form's EmployeeId is null or already the current user (see InnerSave).
        /// </summary>
        public bool TakeOwnershipOfForm(FormViewModel form, List<TransferHistoryDef> th = null)
        {
            if (th != null && th.Count > 0)
            {
                form.TransferHistory = th;
            }
            Save(form);
            //Force UI Update to show the banner
            foreach (var fieldValue in form.ValuesMap.Values)
            {
                fieldValue.RaisePropertyChange("FieldState");
            }
            UpdateAvailableActions(form);

            TrackEvent(UserTrackingEvent.FormOwnershipTransfered);

            return true;
        }

        /// <summary>
        /// Shows the overlay, transfers to an employee when the target is an
        /// EmployeeTransferTargetViewModel and to a group otherwise, then hides the overlay.
        /// </summary>
        public async Task TransferForm(FormViewModel form, ITransferTargetViewModel item)
        {
            Services.Get<DeviceManager>().ShowOverlayWaitingIndicator();
            var success = false;

            if (item is EmployeeTransferTargetViewModel)
            {
                success = await TransferFormToEmployee(form, new Guid(item.Id));
            }
            else
            {
                success = await TransferFormToGroup(form, new Guid(item.Id));
            }

            Services.Get<DeviceManager>().HideOverlayWaitingIndicator();

            // On success it shows a toast naming the form and target, and moves to the form list
            // unless that page is already showing.
            if (success)
            {
                Services.Get<NotificationManager>().ShowToast(JargonManager.TRANSFER_TOAST_SUCESSTITLE, string.Format(JargonManager.TRANSFER_TOAST_SUCESSTEXT, form.Name, item.Name));

                var navigationManager = Services.Get<NavigationManager>();
                if (navigationManager.CurrentPage != NavigationManager.Page.FormList)
                {
                    navigationManager.NavigateToFormList();
                }
            }
            else
            {
                Alert.SingletonInstance.Show("", JargonManager.MSG_ERROR, JargonManager.BUTTON_OK);
            }
        }

        public async Task<bool> TransferFormToGroup(FormViewModel form, Guid groupId)
        {
            return await TransferForm(form, groupId, FormTransferHelper.TransferType.Group);
        }

        public async Task<bool> TransferFormToEmployee(FormViewModel form, Guid employeeId)
        {
            return await TransferForm(form, employeeId, FormTransferHelper.TransferType.Employee);
        }

        /// <summary>
        /// Runs the transfer on a background thread and writes the database row directly instead of
        /// calling Save, so neither InnerSave's ownership check nor _saveLock applies. Exceptions
        /// are logged and turned into a false result.
        /// </summary>
        protected async Task<bool> TransferForm(FormViewModel form, Guid id, FormTransferHelper.TransferType transferType)
        {
            try
            {
                await Task.Run(() =>
                {
                    var helper = new FormTransferHelper();
                    form.LoadValues();
                    // The helper returns the form to store, and the later id-based refreshes use
                    // that returned instance.
                    form = helper.TransferForm(form, id, transferType);

                    // The stored row gets a fresh RevisionId and Update operation, and its
                    // CompletedDate is cleared, so a transferred form is stored as not completed.
                    var df = new Form(form)
                    {
                        RevisionId = Guid.NewGuid().ToString(),
                        CompletedDate = null,
                        LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow),
                        Deleted = null,
                        Operation = Operations.Update
                    };
                    if (string.IsNullOrWhiteSpace(df.TemplateVersionId) || df.TemplateVersionId == Guid.Empty.ToString())
                    {
                        Logger.LogException(new WrapperException("FormManager.TransferForm - (debug) template version ID missing saving form", "Form = " + df.Id));
                    }
                    // The row is written before the list, recent-items and sync refreshes below,
                    // so those refreshes read the transferred state.
                    Services.Get<Database>().InsertOrUpdateForm(df);
                });

                //Refresh form list as user isn't supposed to see form anymore
                Services.Get<FormListManager>().UpdateFormByIdInList(form.Id.ToString());
                await Services.Get<RecentItemManager>().UpdateRecentForms();

                SaveFormData(form.Id.ToString());
                TrackEvent(UserTrackingEvent.FormTransferred);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("error transfering form (" + form.Id.ToString() + ") to group (" + id.ToString() + ")", e);
            }
            return false;
        }

        /// <summary>
        /// Creates a new form from the source's values, leaving out signature-type fields. The
        /// values, rows and columns are rebuilt as new objects with Add operations, so edits to the
        /// copy don't alter the source, and the new form id is returned.
        /// </summary>
        public async Task<string> CopyForm(FormViewModel form)
        {
            return await Task.Run(() =>
            {

                // LoadValues is called first so that form.Values reflects the view model's current
                // state before copying.
                form.LoadValues();
                List<ValueDef> values = new List<ValueDef>();

                // GetFieldValuesForCopy drops Signature, eSignature and eSignatureInitials values,
                // so the copy starts unsigned.
                foreach (ValueDef value in GetFieldValuesForCopy(form))
                {
                    List<RowDef> rows = new List<RowDef>();
                    if (value.Rows != null)
                    {
                        foreach (RowDef row in value.Rows)
                        {
                            List<ColumnDef> columns = new List<ColumnDef>();

                            if (row.Columns != null)
                            {
                                foreach (ColumnDef column in row.Columns)
                                {
                                    // Columns are copied field by field.
                                    columns.Add(new ColumnDef() { ColumnNumber = column.ColumnNumber, Latitude = column.Latitude, Longitude = column.Longitude, DateTimeValue = column.DateTimeValue, TimeValue = column.TimeValue, Value = column.Value });
                                }
                            }

                            rows.Add(new RowDef() { RowNumber = row.RowNumber, Columns = columns });
                        }
                    }

                    // Each copied value gets Operations.Add and a fresh RevisionId, so sync treats
                    // it as new data, not as an edit of the source's values.
                    values.Add(new ValueDef() { FieldId = value.FieldId, Operation = Operations.Add, RevisionId = Guid.NewGuid(), Latitude = value.Latitude, Longitude = value.Longitude, DateTimeValue = value.DateTimeValue, TimeValue = value.TimeValue, Value = value.Value, Rows = rows });
                }

                Guid formId = Guid.NewGuid();
                // The copy belongs to the current user, is not completed and carries the source's
                // template version. Its name gets a " COPY" suffix, so "Inspection 12" becomes
                // "Inspection 12 COPY".
                FormDef newForm = new FormDef
                {
                    Id = formId,
                    Name = form.Name + " COPY",
                    ManualNameOverride = form.ManualNameOverride,
                    LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow),
                    CompletedDate = null,
                    EmployeeId = Services.Get<CredentialStore>().CurrentUser.Id,
                    Operation = Operations.Add,
                    Values = values,
                    TemplateId = form.TemplateId,
                    TemplateVersionId = form.TemplateVersionId,
                    CreatedDate = Dates.Format(DateTimeOffset.UtcNow),
                    LastUpdatedBy = Services.Get<CredentialStore>().CurrentUser.Id,
                    CreatedBy = Services.Get<CredentialStore>().CurrentUser.Id,
                };

                // Only logs; the copy is still stored when the version is missing.
                if (!newForm.TemplateVersionId.HasValue || newForm.TemplateVersionId == Guid.Empty)
                {
                    Logger.LogException(new WrapperException("FormManager.CopyForm - (debug) template version ID missing saving form", $"Form = {newForm.Id}"));
                }

                //Calculation will happen after the form is loaded
                Database database = Services.Get<Database>();
                // ExtraProperties records the source form's id and name as JSON. Values are not
                // recalculated here; that happens once the copy is loaded.
                Form copiedForm = new Form(newForm)
                {
                    RevisionId = Guid.NewGuid().ToString(),
                    ExtraProperties = JsonConvert.SerializeObject(new Form.ExtraPropertiesData 
                    {
                        CopiedForm = new CopiedFormInfo
                        {
                            Id = form.Id,
                            Name = form.Name
                        }
                    })
                };
                database.InsertOrUpdateForm(copiedForm);

                //Force sync
                string id = formId.ToString();
                // A sync is requested for the new form's id, not the source's.
                SaveFormData(id);

                TrackEvent(UserTrackingEvent.FormCopied);

                //Refresh form list to get it to show up
                Services.Get<FormListManager>().UpdateFormByIdInList(form.Id.ToString());
                // The new id is returned so that the caller can open the copy.
                return id;
            });
        }

        #region Delete Form
        /// <summary>
        /// Returns true unless an exception is thrown, including when Delete reports nothing was
        /// removed. The sync and list refreshes run only when Delete returns true.
        /// </summary>
        public async Task<bool> DeleteForm(string formId)
        {
            try
            {
                bool result = Services.Get<Database>().Delete<Form>(formId);

                if (result)
                {
                    SaveFormData(formId);
                    //Remove the form from the form list
                    Services.Get<FormListManager>().UpdateFormByIdInList(formId);
                    await Services.Get<RecentItemManager>().UpdateRecentForms();

                    //Remove the form from the search results, but have to refresh the entire search list because the search results need to be in order, and we don't know what data the currently displayed search isn't showing.
                    await RefreshSearchResults();
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return false;
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Returns up to 5 local matches, newest update first. When online and the license is not
        /// Basic, it adds up to 25 server matches whose ids are not already local. A failed server
        /// call just leaves the local results.
        /// </summary>
        [Obsolete]
        public async Task<IList<FormSearchResult>> SearchForms(string searchText)
        {
            return await Task.Run(async () =>
            {
                Database database = Services.Get<Database>();
                IList<Form> localForms = database.SearchForms(searchText, 5, FormListManager.SortByOptions.LastUpdatedDate);
                List<FormSearchResult> retval = localForms.Select(x => new FormSearchResult(x, true)).ToList();

                if (Services.Get<ConnectionManagerBase>().HasConnection() && Services.Get<CredentialStore>().Client.GetLicense() != LicenseLevel.Basic)
                {
                    ReturnValue<WSResult, List<Form>> result = await Services.Get<WebService>().SearchForms(searchText, 25);
                    if (result.ReturnStatus == WSResult.Success)
                    {
                        foreach (Form serverForm in result.ExtraInformation)
                        {
                            //may be in list from server without up to date value. Ignore the value. 
                            if (localForms.FirstOrDefault(x => x.Id == serverForm.Id) == null)
                            {
                                retval.Add(new FormSearchResult(serverForm, false));
                            }
                        }
                    }
                }
                return retval;
            });
        }

        #endregion

        #region Form Updates

        /// <summary>
        /// Only TextBox, Number and DropDown fields with a key take part, sorted by key. It picks
        /// the first key greater than currentKey and wraps to the smallest. With keys 1, 3 and 5
        /// and a current key of 5 it focuses 1; a null currentKey compares false against every key
        /// and also focuses 1.
        /// </summary>
        private void FocusNextFieldByKey(int? currentKey, IEnumerable<FieldPositionViewModel> fields, Func<FieldPositionViewModel, int?> getKey)
        {
            var FieldsWithKeys = fields.Where(x => x.Field.Type == FieldType.TextBox || x.Field.Type == FieldType.Number || x.Field.Type == FieldType.DropDown)
                .Select(x => Tuple.Create(x, getKey(x)))
                .Where(x => x.Item2.HasValue)
                .OrderBy(x => x.Item2);
            var nextField = FieldsWithKeys.FirstOrDefault(x => x.Item2 > currentKey)
                ?? FieldsWithKeys.FirstOrDefault();
            if (nextField != null)
            {
                nextField.Item1.SetFocus?.Invoke();
            }
        }

        /// <summary>
        /// Attaches the template to the form and fills in field values. It then creates a
        /// CalculationRunner, injects it into the form and subscribes Calculator_FormValuesUpdated.
        /// Any exception is logged and rethrown to the caller.
        /// </summary>
        private async Task PrepareForm(string templateId, FormViewModel form, bool waitForPdf = false, bool skipImages = false)
        {
            try
            {
                Dictionary<Guid, ValueDef> existingValues = null;
                // Forms without Values (new forms) pass a null map, so every field takes its
                // template value.
                if (form.Values != null)
                {
                    existingValues = new Dictionary<Guid, ValueDef>();
                    foreach (ValueDef value in form.Values)
                    {
                        //Use this dictionary to prevent crashes with forms that have duplicate values.
                        if (!existingValues.ContainsKey(value.FieldId))
                        {
                            existingValues[value.FieldId] = value;
                        }
                    }
                }

                // The form's own template version is requested, so an existing form opens against
                // the version it was created with when that version is available.
                TemplateViewModel template = await Services.Get<TemplateManager>().GetTemplate(templateId, waitForPdf, skipImages, form.TemplateVersionId);
                form.TemplateId = template.Id;
                // A mismatch is only logged; the form then adopts whatever version the template
                // manager returned.
                if (form.TemplateVersionId.HasValue && (form.TemplateVersionId != template.VersionId || !template.VersionId.HasValue || template.VersionId == Guid.Empty)) 
                {
                    Logger.LogException(new Exception($"FormManager.PrepareForm - (debug) template version ID mismatch, Form template version = {form.TemplateVersionId}, Template version = {template.VersionId}"));
                }
                form.TemplateVersionId = template.VersionId;
                form.Template = template;
                form.DeviceType = Services.Get<DeviceManager>().GetDeviceType();
            
                // Sets each field value with the corresponding values provided by the template and kicks off the calculation process
                await form.SetFieldValues(existingValues, (currentKey, getKey) => FocusNextFieldByKey(currentKey, form.FieldPositions, getKey));
                UpdateAvailableActions(form);

            
                var calculationRunner = new CalculationRunner(form)
                {
                    WSClient = Services.Get<WebService>(),
                    LocationManager = Services.Get<LocationManager>(),
                    Client = Services.Get<CredentialStore>().Client,
                    CurrentUser = Services.Get<CredentialStore>().CurrentUser,
                    CurrentUserGroupIds = Services.Get<CredentialStore>().CurrentUserGroupIds
                };

                // Injection must happen before callers use form.Calculator; GetNewForm subscribes
                // to and runs the calculator right after this returns.
                calculationRunner.InjectCalculatorIntoForm();
                // Each PrepareForm call subscribes this manager to the runner it creates, so every
                // prepared form's calculation updates lead to a rename and a save.
                calculationRunner.FormValuesUpdated += Calculator_FormValuesUpdated;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Searches again for the term last searched, so the results show a form's new status or name.
        /// </summary>
        private Task RefreshSearchResults() => Services.Get<SearchManager>().RefreshSearchLists(Services.Get<FormListManager>().savedSearchTerm);

        /// <summary>
        /// Order matters: the name is refreshed first so that the save that follows stores it.
        /// UpdateFormName may itself save when the name changes. The required-field markers are
        /// then refreshed on whichever form is currently open.
        /// </summary>
        private async void Calculator_FormValuesUpdated(FormViewModel form)
        {
            // Update the name before saving in case there are changes
            await UpdateFormName(form);
            Save(form);

            CurrentForm?.UpdateMissingRequiredFields();
        }

        /// <summary>
        /// For the current form, runs the action under _saveLock and passes it CurrentForm's source
        /// FormDef. For any other id it passes null and takes no lock, so the action must handle
        /// null.
        /// </summary>
        public T WithSaveLock<T>(Guid formId, Func<FormDef, T> action)
        {
            if (formId != CurrentForm?.Id)
            {
                // Just insert any form that isn't the current one and let it do it the old way
                return action.Invoke(null);
            }
            else
            {
                lock (_saveLock)
                {
                    return action.Invoke(CurrentForm.GetSourceForm());
                }
            }
        }

        /// <summary>
        /// Uses the same split as WithSaveLock: saves of the current form are serialized with each
        /// other, and other forms are saved directly.
        /// </summary>
        public void Save(FormViewModel formModel, bool trySync = false)
        {
            if (formModel.Id != CurrentForm?.Id)
            {
                // Just insert any form that isn't the current one and let it do it the old way
                InnerSave(formModel, trySync);
            }
            else
            {
                lock (_saveLock)
                {
                    InnerSave(formModel, trySync);
                }
            }
        }

        /// <summary>
        /// Skips forms owned by someone else. It then refreshes Values, stamps the current user as
        /// owner and last editor, and writes a legacy row or merges through IFormService.
        /// Afterwards it optionally requests a sync, recomputes actions and, for the current form,
        /// points navigation at it.
        /// </summary>
        public void InnerSave(FormViewModel formModel, bool trySync = false)
        {
            //When a form is transfered...we shouldn't leave existing forms laying around. (Group forms, and forms transfered to people)
            if (formModel.EmployeeId != null && Services.Get<CredentialStore>().CurrentUser.Id != formModel.EmployeeId)
            {
                // We shouldn't be dealing with this form anymore. Leave it and go do something productive
                return;
            }
            // Only logged; the save still proceeds.
            if (formModel.TemplateVersionId == null || formModel.TemplateVersionId == Guid.Empty)
            {
                Logger.LogException(new WrapperException("FormManager.InnerSave - (debug) template version ID missing on form model", $"Form = {formModel.Id}"));
            }
            var currentUserId = Services.Get<CredentialStore>().CurrentUser.Id;

            // LoadValues must run before building Form or FormDto so that the stored data matches
            // the view model.
            formModel.LoadValues();
            formModel.EmployeeId = currentUserId;
            formModel.LastUpdatedBy = currentUserId;

            if (!Services.Get<ISyncService>().UseNewSync())
            {
                var database = Services.Get<Database>();
                var form = new Form(formModel)
                {
                    RevisionId = Guid.NewGuid().ToString(),
                    CompletedDate = formModel.CompletedDate,
                    LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow),
                    Deleted = formModel.Deleted,
                    Operation = Operations.Update
                };
                database.InsertOrUpdateForm(form);
                // The model takes the same timestamp string that was stored, keeping the two in
                // step.
                formModel.LastUpdatedDate = form.LastUpdatedDate;
            }
            else
            {
                var formService = Services.Get<IFormService>();
                var formDba = new Form(formModel);
                var formDto = formDba.ToDef().ConvertToFormDto();

                // Stamped in UTC before merging, so the merge sees this edit as the newest.
                formDto.LastUpdatedDate = DateTime.UtcNow;

                if (formDto.TemplateVersionId == null || formDto.TemplateVersionId == Guid.Empty)
                {
                    Logger.LogException(new WrapperException("FormManager.InnerSave before merge - (debug) template version ID missing on form dto", $"Form = {formDto.Id}"));
                }
                // Merged as a FormEditor change; the merge result is what gets written to the
                // legacy table below.
                var savedForm = formService.MergeForm(formDto, MergeType.FormEditor);
                if (savedForm != null && savedForm.TemplateVersionId == Guid.Empty)
                {
                    Logger.LogException(new WrapperException("FormManager.InnerSave after merge - (debug) template version ID missing on form", $"Form = {savedForm.Id}"));
                }
                // A null merge result ends the save here: no legacy write, no sync request, no
                // action update and no navigation change.
                if (savedForm == null)
                {
                    return;
                }
                var legacyForm = savedForm.ToLegacyFormDbo();

                // Creation and completion dates come from the model, ownership from the current
                // user, and a fresh RevisionId is set on each save.
                legacyForm.CreatedDate = formModel.CreatedDate;
                legacyForm.CompletedDate = formModel.CompletedDate;
                legacyForm.LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow);
                legacyForm.Operation = Operations.Update;
                legacyForm.EmployeeId = currentUserId.ToString();
                legacyForm.LastUpdatedBy = currentUserId.ToString();
                legacyForm.RevisionId = Guid.NewGuid().ToString();

                Services.Get<Database>().InsertOrUpdateForm(legacyForm);
                formModel.LastUpdatedDate = legacyForm.LastUpdatedDate;
            }

            // trySync defaults to false, so most saves only write locally; CompleteForm and others
            // call SaveFormData themselves.
            if (trySync) SaveFormData(formModel.Id.ToString());

            UpdateAvailableActions(formModel);

            // Force HUD's reload (update) of values for the currently open form; the editor's parameters
            // now name the saved form, so a return to the editor (003 opens a new activity) opens it, not another new form.
            if (formModel.Id == CurrentForm?.Id)
            {
                // Navigation is updated with both the id and the current name of the saved form.
                var navigationManager = Services.Get<NavigationManager>();
                navigationManager.UpdateNavigationToExistingForm(formModel.Id.ToString(), formModel.Name);
            }
        }

        public virtual void UpdateAvailableActions(FormViewModel form)
        {
            // The helper rewrites form.AvailableFormActions from the form's current state, so this
            // is called after any change to completion, ownership or saved data.
            var helper = new AvailableActionHelper();
            helper.UpdateAvailableActions(form.AvailableFormActions, form);
        }

        #endregion

        #region Form Metadata

        /// <summary>
        /// A DefaultFormName starting with '=' is run as a calculator expression, and an evaluation
        /// failure keeps the existing name. Otherwise each "[key]" is replaced through
        /// extractFieldValue. An empty result falls back to the template name plus the current
        /// local time, and newlines become spaces.
        /// </summary>
        internal async Task<string> GenerateFormName(FormViewModel form)
        {
            var newFormName = form.Name;
            var userDefinedFormName = form.Template.DefaultFormName;
            if (!string.IsNullOrWhiteSpace(userDefinedFormName))
            {
                if (userDefinedFormName[0] == '=')
                {
                    try
                    {
                        // The context uses MobileFunctionDialect over this form's template, so the
                        // expression can reach the form's calculator values.
                        newFormName = await DrabeRia.Calculator.Executor.Exec(userDefinedFormName, form.Calculator.CreateContext(new MobileFunctionDialect(form.Template)));
                    }
                    catch
                    {
                        // do nothing, we want to keep newFormName as the default value.
                    }
                }
                else
                {
                    //Build array of key-value pairs of replacement variables
                    var formNameKeys = (from variable in userDefinedFormName.Split('[')
                                        let pair = variable.Split(']')
                                        where pair.Count() > 1
                                        select Tuple.Create(pair[0], extractFieldValue(form, pair[0]))).ToList();

                    //Replace Keys with Values
                    var tempName = userDefinedFormName;
                    // Every occurrence of each bracketed key is replaced. Unknown keys map back to
                    // their own bracketed text, so they are left unchanged.
                    foreach (var t in formNameKeys)
                    {
                        tempName = tempName.Replace("[" + t.Item1 + "]", t.Item2);
                    }

                    newFormName = tempName;
                }
            }

            // Example: template "Inspection" yields "Inspection " followed by DateTime.Now in the
            // current culture's default format.
            if (string.IsNullOrEmpty(newFormName))
            {
                newFormName = string.Format("{0} {1}", form.Template.Name, DateTime.Now);
            }

            // Only Environment.NewLine sequences are replaced, which keeps the name on one line in
            // lists.
            newFormName = newFormName.Replace(System.Environment.NewLine, " ");

            return newFormName;
        }

        /// <summary>
        /// A non-empty override that differs from the current name sets it and marks the name as
        /// manual. A null override regenerates only when the name is not manual, while an empty
        /// override also clears the manual flag and regenerates. The form is saved and lists are
        /// refreshed only if the name actually changed.
        /// </summary>
        public async Task UpdateFormName(FormViewModel form, string nameOverride = null)
        {
            var originalName = form.Name;

            if (!string.IsNullOrEmpty(nameOverride))
            {
                if (form.Name != nameOverride)
                {
                    form.ManualNameOverride = true;
                    form.Name = nameOverride;
                }
            }
            else if ((form.ManualNameOverride == false || form.ManualNameOverride == null) || nameOverride == "")
            {
                form.ManualNameOverride = false;
                form.Name = await GenerateFormName(form);
            }

            if (originalName != form.Name)
            {
                Save(form);

                //Refresh form list and search list to get them to reflect the name changes.
                Services.Get<FormListManager>().RefreshFormList();
                await RefreshSearchResults();
                await Services.Get<RecentItemManager>().UpdateRecentForms();
            }
        }

        //fieldName is expected to strip the '[' and ']' prior to being passed in here.
        private string extractFieldValue(FormViewModel form, string fieldName)
        {
            // A key that matches a ValuesMap entry always returns that field's Value. Otherwise
            // the upper-cased key is checked against fixed keywords, and an unknown key is
            // returned wrapped in brackets again so that the replacement leaves it intact.
            var str = fieldName;

            //if it's a field name do this
            if (!form.ValuesMap.ContainsKey(fieldName))
            {
                //See if it's one of our other possibilities
                switch (str.ToUpper())
                {
                    // Both FORMNAME and TEMPLATENAME resolve to the template's name.
                    case "FORMNAME":
                    case "TEMPLATENAME":
                        str = form.Template.Name;
                        break;
                    case "EMPLOYEENAME":
                        str = Services.Get<CredentialStore>().CurrentUser.FirstName + " " + Services.Get<CredentialStore>().CurrentUser.LastName;
                        break;
                    // Both EMAILADDRESS and USERNAME resolve to the current user's Username.
                    case "EMAILADDRESS":
                    case "USERNAME":
                        str = Services.Get<CredentialStore>().CurrentUser.Username;
                        break;
                    default:
                        //Default back to current placeholder
                        str = "[" + str + "]";
                        break;
                }
            }
            else
            {
                str = form.ValuesMap[fieldName].Value;
            }
            return str;
        }

        #endregion

        #region Form Tags

        /// <summary>
        /// Marks the first tag whose name matches exactly (case-sensitive) as deleted with a new
        /// revision, then writes the row directly instead of calling Save. Nothing is written when
        /// no tag matches.
        /// </summary>
        public void RemoveTag(FormDef form,  string tagName)
        {
            foreach (var t in form.Tags)
            {
                if (t.Name == tagName)
                {
                    t.Operation = Operations.Delete;
                    t.RevisionId = Guid.NewGuid();
                    if (form.TemplateVersionId == null || form.TemplateVersionId == Guid.Empty)
                    {
                        Logger.LogException(new WrapperException("FormManager.RemoveTag - (debug) template version ID missing saving form", $"Form = {form.Id}"));
                    }
                    var database = Services.Get<Database>();
                    // The row reuses the form's completion and deletion state with a fresh
                    // RevisionId and an Update operation.
                    var df = new Form(form)
                    {
                        RevisionId = Guid.NewGuid().ToString(),
                        CompletedDate = form.CompletedDate,
                        LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow),
                        Deleted = form.Deleted,
                        Operation = Operations.Update
                    };

                    database.InsertOrUpdateForm(df);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the FormDef overload, this goes through Save, so the lock and ownership rules of
        /// InnerSave apply. The tag is only flagged for deletion, not removed from the list.
        /// </summary>
        public async Task RemoveTag(FormViewModel form, string tagName)
        {
            foreach (var t in form.Tags)
            {
                if (t.Name == tagName)
                {
                    t.Operation = Operations.Delete;
                    t.RevisionId = Guid.NewGuid();

                    Save(form);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches existing tags case-insensitively. A tag flagged for deletion is revived with
        /// Operations.None, while any other existing match fails as a duplicate. A brand-new name
        /// needs the TagCreate permission unless the tag already exists in the database; the form
        /// is then saved.
        /// </summary>
        public async Task<ReturnValue<Result, string>> AddTag(FormViewModel form, string tagName)
        {
            // Example: with a tag "Urgent" already present, adding "urgent" finds it and either
            // revives it or fails as a duplicate.
            var tagAlreadyExists = form.Tags.FirstOrDefault(x => x.Name.ToLower() == tagName.ToLower());
            if (tagAlreadyExists != null)
            {
                if (tagAlreadyExists.Operation.HasValue && tagAlreadyExists.Operation == Operations.Delete)
                {
                    tagAlreadyExists.Operation = Operations.None;
                    tagAlreadyExists.RevisionId = Guid.NewGuid();
                }
                else
                {
                    return new ReturnValue<Result, string>(Result.FailureWithValue, JargonManager.TAGS_DUPLICATE);
                }
            } 
            else
            {
                if (!Services.Get<PermissionManager>().HasPermission(Permissions.TagCreate) && !Services.Get<Database>().TagExists(tagName))
                {
                    return new ReturnValue<Result, string>(Result.FailureWithValue, JargonManager.TAGS_NOCREATEPERMISSION);
                }

                form.Tags.Add(new TagDef() { Name = tagName, Operation = Operations.Add, RevisionId = Guid.NewGuid()});
            }

            Save(form);
            return new ReturnValue<Result, string>(Result.Success);
        }

        public List<string> GetTags(string searchText, int maxRows)
        {
            // The database search decides how searchText is matched; maxRows caps the result
            // count.
            return Services.Get<Database>().SearchTagsByName(searchText, maxRows);
        }

        #endregion

        #region Lock Mode

        public virtual void SetLockedMode(FormViewModel form, bool locked)
        {
            // The callback receives the value as stored on the form after the assignment.
            form.LockedMode = locked;
            OnFormLockedChanged?.Invoke(form.LockedMode);
        }

        public void SetPreferredFormViewType(FormViewType type)
        {
            // Stored as the enum's name, which GetPreferredFormViewType parses back.
            Services.Get<Database>().SetSetting(preferredFormViewKey, type.ToString());
        }

        public FormViewType GetPreferredFormViewType()
        {
            try
            {

                // A missing setting makes TryParse return false, and a stored None is rejected
                // too; any exception from the database is swallowed. In all these cases FormView
                // is returned.
                if (Enum.TryParse(Services.Get<Database>().GetSettingByKey(preferredFormViewKey), out FormViewType type) && type != FormViewType.None)
                {
                    return type;
                }
            }
            catch { }

            return FormViewType.FormView;
        }
        #endregion

        #region PDF

        /// <summary>
        /// Loads the template's files only when none are mapped yet, and returns null if any are
        /// still missing. Otherwise it converts the form, template and item collections to DTOs and
        /// renders them, with pages passed straight to the generator.
        /// </summary>
        public async Task<byte[]> GeneratePdfData(FormViewModel form, string pages = "")
        {
            var templateManager = Services.Get<TemplateManager>();
            if (form.Template.FileIdsToFiles == null || form.Template.FileIdsToFiles.Count == 0)
            {
                await templateManager.LoadTemplateFiles(form.Template);

                if (!form.Template.AllFilesExist)
                {
                    return null;
                }
            }

            //Getting PDF Data requires getting Item Collection data
            var itemCollections = templateManager.GetItemCollectionsForTemplate(form.Template);

            var pdfGenerator = new PdfGenerator(new PdfGeneratorFormFactory());
            return await pdfGenerator.GeneratePdf(new ServiceAccessLayer.PDF.FileStreamGetter(), form.ConvertToFormDto(), form.Template.ConvertToTemplateDto(), itemCollections.ConvertToItemCollectionDtos(), form.Id.ToString(), pages, new ServiceAccessLayer.PDF.PdfLogger());
        }

        /// <summary>
        /// Returns the written file's path, or null when no target stream is obtained or an error
        /// was shown. A null PDF raises ArgumentNullException, whose message doesn't match the
        /// invalid-pages filter, so it reaches the generic error alert.
        /// </summary>
        public async Task<string> GeneratePdf(FormViewModel form, string pages = "")
        {
            try
            {
                var targetFile = await Services.Get<FileManager>().GetTargetFileStream(form.Name, ".pdf");
                if (targetFile != null)
                {
                    // The using statement disposes the stream even when generation or writing
                    // throws.
                    using (targetFile.Item2)
                    {
                        var fileBytes = await GeneratePdfData(form, pages);
                        if (fileBytes == null)
                        {
                            throw new ArgumentNullException();
                        }

                        targetFile.Item2.SetLength(fileBytes.Length); //clip the original file length if we are replacing the one with the same name
                        await targetFile.Item2.WriteAsync(fileBytes, 0, fileBytes.Length);
                        await targetFile.Item2.FlushAsync();
                    }

                    // Item1 of the target tuple is the path; Item2 is the stream written above.
                    return targetFile.Item1;
                }
            }
            catch (ArgumentException e) when (e.Message == "Invalid pages value provided")
            {
                // Only an ArgumentException with exactly this message gets the invalid-pages text;
                // every other failure falls through to the generic handler.
                Alert.SingletonInstance.ShowError(JargonManager.FORM_SHARE_PDF_ERROR, JargonManager.FORM_SHARE_PDF_INVALIDPAGES_ERRORMSG, e.ToString());
            }
            catch (Exception e)
            {
                Alert.SingletonInstance.ShowError(JargonManager.FORM_SHARE_PDF_ERROR, JargonManager.FORM_SHARE_PDF_ERRORMSG, e.ToString());
            }

            return null;
        }

        /// <summary>
        /// The overlay covers PDF generation only. A null path means an error was already shown or
        /// no target was available, so nothing is opened or shared.
        /// </summary>
        public async Task SharePdf(object sender, FormViewModel form, string pages="", bool openFile = false)
        {
            Services.Get<DeviceManager>().ShowOverlayWaitingIndicator();
            var path = await GeneratePdf(form, pages);
            Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
            if (path == null)
                return;

            if (openFile)
            {
                Services.Get<FileManager>().OpenFile(sender, path);
            }
            else
            {
                Services.Get<FileManager>().ShareFile(sender, path);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Without a template, every value is returned unfiltered after a warning. Otherwise values
        /// whose field is a signature type are removed; Except also collapses values that compare
        /// equal.
        /// </summary>
        private IEnumerable<ValueDef> GetFieldValuesForCopy(FormViewModel form)
        {
            var formValues = form?.Values?.AsEnumerable() ?? Enumerable.Empty<ValueDef>();
            var template = form?.Template;
            if (template == null)
            {
                Logger.Log(LogLevel.Warning, $"Unable to find the template for copied form.  FormId={form.Id} TemplateVersionId={form.TemplateVersionId}");
                return formValues;
            }

            var formValuesToRemove = formValues.Where((formValue) =>
            {
                return template.Fields.Any((templateField) => (templateField.Id == formValue.FieldId)
                                                    && (templateField.Type == FieldType.Signature || templateField.Type == FieldType.eSignature || templateField.Type == FieldType.eSignatureInitials));
            });

            formValues = formValues.Except(formValuesToRemove);

            return formValues;
        }

        public virtual LocationManager LocationManager => Services.Get<LocationManager>();

        /// <summary>
        /// With the new sync it emits a general save event carrying no form id; otherwise it asks
        /// SyncManager to save this specific form.
        /// </summary>
        public virtual void SaveFormData(string formId)
        {
            if (Services.Get<ISyncService>().UseNewSync())
            {
                Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent { SyncType = ExecuteSyncType.Save, TriggeredBy = SyncTrigger.SaveForm });
            }
            else
            {
                Services.Get<SyncManager>().SaveForm(formId);
            }
              
        } 

        /// <summary>
        /// Virtual so that event tracking can be replaced; properties may be null.
        /// </summary>
        public virtual void TrackEvent(UserTrackingEvent formEvent, Dictionary<string, object> properties = null)
        {
             Services.Get<UserTrackingManager>().TrackEvent(formEvent, properties);
        }

        #endregion
    }
}
