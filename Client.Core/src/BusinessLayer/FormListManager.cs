using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Keeps the list of the user's forms, newest change first, that the screens bind to. Each
    /// row carries its template's name and thumbnail, the names of the people it came from and the
    /// actions the user's permissions allow on it.
    /// </summary>
    public class FormListManager
    {
        public enum SortByOptions
        {
            LastUpdatedDate,
            Name
        }

        public Database Database => Services.Get<Database>();

        public ObservableRangeCollection<FormListViewModel> RecentForms { get; } = new ObservableRangeCollection<FormListViewModel>();

        public int RecentFormsCount => RecentForms.Count;

        /// <summary>
        /// The term of the last search, so the search results can be rebuilt after a change.
        /// </summary>
        public string savedSearchTerm;

        /// <summary>
        /// Characters of tag text a row shows before the rest are counted as "+n".
        /// </summary>
        public int VisibleTagsLengthLimit { get; set; } = 30;

        private readonly object listLock = new object();

        public FormListManager()
        {
            Services.Get<SyncManager>().OnSyncStatusUpdateEvent += syncManager_OnSyncStatusUpdateEvent;
        }

        public void RefreshFormList()
        {
            try
            {
                var currentUserId = Services.Get<CredentialStore>().CurrentUser?.Id.ToString();
                if (currentUserId == null)
                {
                    RecentForms.ClearThenAddRange(new List<FormListViewModel>());
                    return;
                }

                var forms = Database.GetAllForms(currentUserId).ToList();
                var rows = CreateListItems(forms, currentUserId);
                lock (listLock)
                {
                    RecentForms.ClearThenAddRange(rows);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("error in RefreshFormList", e);
            }
        }

        /// <summary>
        /// Replaces one row after its form changed, drops it when the form no longer belongs in the
        /// list, or adds it in date order when it is new to the list.
        /// </summary>
        public void UpdateFormByIdInList(string formId)
        {
            try
            {
                var currentUserId = Services.Get<CredentialStore>().CurrentUser?.Id.ToString();
                var form = Database.GetFormById(formId);
                // The same rule as the full list: not deleted, and held by the user or holding
                // unsynced changes.
                var belongsInList = currentUserId != null && form != null && form.Deleted != true &&
                                    (form.EmployeeId == currentUserId || form.RevisionId != null) &&
                                    Database.GetTemplateById(form.TemplateId.ToString()) != null;

                lock (listLock)
                {
                    var existing = RecentForms.FirstOrDefault(x => x.Id == formId);
                    if (existing != null)
                    {
                        RecentForms.Remove(existing);
                    }
                    if (belongsInList)
                    {
                        var row = CreateListItems(new List<Form> { form }, currentUserId).First();
                        var index = RecentForms.TakeWhile(x => x.LastUpdatedDate >= row.LastUpdatedDate).Count();
                        RecentForms.Insert(index, row);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("error in UpdateFormByIdInList", e);
            }
        }

        public void OnFormClick(FormListViewModel form)
        {
            Services.Get<NavigationManager>().NavigateToForm(form.Id, form.Name, form.IsShared);
        }

        internal List<FormListViewModel> CreateListItems(List<Form> forms, string currentUserId)
        {
            var templates = Database.GetTemplates(forms.Select(x => x.TemplateId.ToString()).Distinct()).ToDictionary(x => x.Id);
            var employeeIds = forms.Select(x => x.EmployeeId).Concat(forms.Select(x => x.TransferSourceId)).Where(x => x != null).Distinct();
            var employees = Database.GetEmployees(employeeIds).ToDictionary(x => x.Id);
            var groups = Database.GetGroups(forms.Select(x => x.GroupId).Where(x => x != null).Distinct()).ToDictionary(x => x.Id);
            var actionHelper = new AvailableActionHelper();

            var rows = new List<FormListViewModel>();
            foreach (var form in forms)
            {
                templates.TryGetValue(form.TemplateId.ToString(), out var template);
                var row = new FormListViewModel(form, template?.Name, template?.Thumb, template?.ThumbPath,
                    EmployeeName(employees, form.EmployeeId), EmployeeName(employees, form.TransferSourceId),
                    currentUserId, template?.AllFilesExist ?? false);
                row.IsShared = form.GroupId != null;
                if (form.GroupId != null && groups.TryGetValue(form.GroupId, out var group))
                {
                    row.GroupName = group.Name;
                }
                actionHelper.UpdateAvailableActions(row.AvailableFormActions, row);
                rows.Add(row);
            }
            return rows;
        }

        private static string EmployeeName(Dictionary<string, Employee> employees, string id)
        {
            return id != null && employees.TryGetValue(id, out var employee) ? $"{employee.FirstName} {employee.LastName}" : null;
        }

        void syncManager_OnSyncStatusUpdateEvent(SyncStatusUpdateArgs args)
        {
            var formsChanged = (args.CreatedObjects ?? new List<object>()).Concat(args.UpdatedObjects ?? new List<object>())
                .Concat(args.DeletedObjects ?? new List<object>())
                .Any(x => x is Form);
            if (formsChanged)
            {
                Threads.InvokeToWorkerThread(RefreshFormList);
            }
        }
    }
}
