/*
 * Turns a stored form record, together with its template, employee and transfer details, into a
 * bindable row for a form list. The detailed constructor copies the record's fields, shifts its
 * dates by the client's UTC offset, reads the tags and transfer history from JSON, and then builds
 * the short tag summary. Status is computed on every read from the completion, group, transfer and
 * revision state, seen from the current user's side. The == operator compares id, name, status,
 * last update date and action collection, so two rows can differ only because the current day has
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Client.Core.ViewModels
{
    /// <summary>
    /// Each setter goes through SetProperty, so bindings see changes; only code in this assembly
    /// can assign the values.
    /// </summary>
    public class FormListViewModel : BindableBase, IFormListItem
    {
        public string Name
        {
            get { return _name; }
            internal set { SetProperty(ref _name, value); }
        }

        public string[] Tags
        {
            get { return tags; }
            internal set { SetProperty(ref tags, value); }
        }

        public string VisibleTags
        {
            get { return visibleTags; }
            internal set { SetProperty(ref visibleTags, value); }
        }

        public int AdditionalTagsCount
        {
            get { return additionalTagsCount; }
            // Setting the count also rebuilds the badge text: 0 gives null, so no badge is shown,
            // and 3 gives "+3".
            internal set
            {
                SetProperty(ref additionalTagsCount, value);
                AdditionalTagsCountText = AdditionalTagsCount == 0 ? null : $"+{AdditionalTagsCount}";
            }
        }

        public string AdditionalTagsCountText
        {
            get { return additionalTagsCountText; }
            private set { SetProperty(ref additionalTagsCountText, value); }
        }

        public string AllTagsText
        {
            get
            {
                // Computed on read from Tags, which both constructors set to a non-null array; for
                // ["a","b"] this gives "All Tags: a, b".
                return Tags.Length == 0 ? "No tags" : "All Tags: " + string.Join(", ", Tags);
            }
        }

        public string TemplateName
        {
            get { return _templateName; }
            internal set { SetProperty(ref _templateName, value); }
        }

        public byte[] TemplateThumb
        {
            get { return _templateThumb; }
            internal set { SetProperty(ref _templateThumb, value); }
        }

        public string TemplateThumbPath
        {
            get { return _templateThumbPath; }
            internal set { SetProperty(ref _templateThumbPath, value); }
        }

        public string Id
        {
            get { return _id; }
            internal set { SetProperty(ref _id, value); }
        }

        public bool Completed
        {
            get { return _completed; }
            internal set { SetProperty(ref _completed, value); }
        }

        public DateTime LastUpdatedDate
        {
            get { return _lastUpdatedDate; }
            internal set { SetProperty(ref _lastUpdatedDate, value); }
        }

        public DateTime CreatedDate
        {
            get { return _createdDate; }
            internal set { SetProperty(ref _createdDate, value); }
        }

        public bool IsShared
        {
            get { return _isShared; }
            internal set { SetProperty(ref _isShared, value); }
        }

        public string CompletedDate
        {
            get { return _completedDate; }
            internal set { SetProperty(ref _completedDate, value); }
        }

        public string RevisionId
        {
            get { return _revisionId; }
            internal set { SetProperty(ref _revisionId, value); }
        }

        public string EmployeeId
        {
            get { return _employeeId; }
            internal set { SetProperty(ref _employeeId, value); }
        }

        public string EmployeeName
        {
            get { return _employeeName; }
            internal set { SetProperty(ref _employeeName, value); }
        }

        public string LastUpdateByName
        {
            get { return _lastUpdateByName; }
            internal set { SetProperty(ref _lastUpdateByName, value); }
        }

        public string CreatedByName
        {
            get { return _createdByName; }
            internal set { SetProperty(ref _createdByName, value); }
        }

        public string GroupId
        {
            get { return _groupId; }
            internal set { SetProperty(ref _groupId, value); }
        }

        public string GroupName
        {
            get { return _groupName; }
            internal set { SetProperty(ref _groupName, value); }
        }

        public string TransferSource
        {
            get { return _transferSource; }
            internal set { SetProperty(ref _transferSource, value); }
        }

        public string TransferDate
        {
            get { return _transferDate; }
            internal set { SetProperty(ref _transferDate, value); }
        }

        public bool AllFilesExist
        {
            get { return _allFilesExist; }
            internal set { SetProperty(ref _allFilesExist, value); }
        }

        public TransferHistory[] TransferHistory
        {
            get { return _transferHistory; }
            internal set { SetProperty(ref _transferHistory, value); }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins: completed, then shared in a
        /// group, then transferred, then draft.
        /// </summary>
        public string Status
        {
            get
            {
                string employeeName = EmployeeName;

                // When the form belongs to the current user, the status shows the fixed
                // current-employee wording instead of the stored name.
                if (currentUserId == EmployeeId)
                    employeeName = Client.Core.BusinessLayer.JargonManager.FORM_STATUS_CURRENTEMPLOYEENAME;

                // Today and yesterday are compared by calendar date and shown as lower-case words;
                // any other date uses the full date-time pattern of the date formatter.
                string dtString = LastUpdatedDate.Date == DateTime.Today ? JargonManager.TODAY.ToLower() : LastUpdatedDate.Date == DateTime.Today.AddDays(-1) ? JargonManager.YESTERDAY.ToLower() : LastUpdatedDate.ToString(DateTimeValueExtension.GetDateFormatter().FullDateTimePattern);
                if (Completed)
                {
                    // A null RevisionId picks the unchanged wording and any other value picks the
                    // changed wording; the later branches follow the same rule.
                    return RevisionId == null ? string.Format(JargonManager.FORM_STATUS_COMPLETEDUNCHANGED, employeeName, dtString) : string.Format(JargonManager.FORM_STATUS_COMPLETEDCHANGED, employeeName, dtString);
                }

                if (GroupId != null && RevisionId == null)
                {
                    // A group form with no revision reports its sharing state only to users who do
                    // not hold it: held by someone else means not available, held by nobody means
                    // available.
                    if (EmployeeId == null || EmployeeId != currentUserId)
                    {
                        return string.Format(EmployeeId != null ? JargonManager.FORM_STATUS_SHAREDNOTAVAILABLE : JargonManager.FORM_STATUS_SHAREDAVAILABLE, employeeName, GroupName, dtString);
                    }
                }

                if (TransferSource != null && TransferDate != null)
                {
                    if (EmployeeId == null || EmployeeId != currentUserId)
                    {
                        // Another holder, or none, gets the transferred-away wording.
                        return string.Format(JargonManager.FORM_STATUS_TRANSFERAWAY, EmployeeName, dtString);
                    }

                    // An edit made at least 30 seconds after the transfer counts as work done
                    // since the transfer. If the transfer was at 10:00:00, an update at 10:00:45
                    // takes this branch and one at 10:00:10 falls through to the new-transfer
                    // wording.
                    if (LastUpdatedDate >= Dates.Parse(TransferDate).AddSeconds(30))
                    {
                        return RevisionId == null ? string.Format(JargonManager.FORM_STATUS_TRANSFERUNCHANGED, employeeName, TransferSource, dtString) : string.Format(JargonManager.FORM_STATUS_TRANSFERCHANGED, employeeName, TransferSource, dtString);
                    }

                    return string.Format(JargonManager.FORM_STATUS_TRANSFERNEW, employeeName, TransferSource, dtString);
                }

                // Falls through here when none of the earlier cases applied.
                return string.Format(RevisionId == null ? JargonManager.FORM_STATUS_DRAFTUNCHANGED : JargonManager.FORM_STATUS_DRAFTCHANGED, employeeName, dtString);
            }
        }

        public ObservableRangeCollection<FormActionViewModel> AvailableFormActions { get; set; }

        /// <summary>
        /// Reads Count directly, so AvailableFormActions must not be null; both constructors create
        /// it.
        /// </summary>
        public bool HasAvailableFormActions
        {
            get { return AvailableFormActions.Count > 0; }
        }
        public bool HasTags
        {
            get { return Tags.Length != 0; }
        }

        /// <summary>
        /// A second cap on the summary, besides the length limit from FormListManager: at most two
        /// tags are joined.
        /// </summary>
        private const int MAX_VISIBLE_TAGS = 2;
        private const string TAG_SEPERATOR = ",";
        /// <summary>
        /// Compared with EmployeeId in Status to decide whether the current user holds the form.
        /// </summary>
        private string currentUserId;
        private string _name;
        private string[] tags;
        private string visibleTags;
        private int additionalTagsCount;
        public string additionalTagsCountText;
        private string _templateName;
        private byte[] _templateThumb;
        private string _templateThumbPath;
        private string _id;
        private bool _completed;
        private DateTime _lastUpdatedDate;
        private DateTime _createdDate;
        private bool _isShared;
        private string _completedDate;
        private string _revisionId;
        private string _employeeId;
        private string _employeeName;
        private string _lastUpdateByName;
        private string _createdByName;
        private string _groupId;
        private string _groupName;
        private string _transferSource;
        private string _transferDate;
        private bool _allFilesExist;
        private TransferHistory[] _transferHistory;

        /// <summary>
        /// Sets Tags to an empty array so that HasTags and AllTagsText work before any tags are
        /// assigned.
        /// </summary>
        public FormListViewModel(string currentUserId)
        {
            this.currentUserId = currentUserId;
            AvailableFormActions = new ObservableRangeCollection<FormActionViewModel>();
            Tags = new string[] { };
        }

        public FormListViewModel(Client.Core.DataAccessLayer.Form form, string templateName, byte[] templateThumb, string templateThumbPath, string employeeName, string transferSource, string currentUserId, bool allFilesExist)
        {
            this.currentUserId = currentUserId;

            TemplateName = templateName;
            TemplateThumb = templateThumb;
            TemplateThumbPath = templateThumbPath;
            EmployeeName = employeeName;

            Id = form.Id;
            Name = form.Name;
            // A form counts as completed exactly when its record has a completed date.
            Completed = form.CompletedDate != null;
            CompletedDate = form.CompletedDate;
            LastUpdatedDate = ParseDate(form.LastUpdatedDate);
            CreatedDate = ParseDate(form.CreatedDate);
            AvailableFormActions = new ObservableRangeCollection<FormActionViewModel>();
            RevisionId = form.RevisionId;
            EmployeeId = form.EmployeeId;
            GroupId = form.GroupId;
            TransferDate = form.TransferDate;
            TransferSource = transferSource;
            AllFilesExist = allFilesExist;
            // Tags are stored as a JSON string array; a null column gives no tags.
            Tags = form.Tags == null ? new string[] { } : Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(form.Tags);
            // Must run after Tags is set, because the summary is built from it.
            UpdateVisibleTags();
            TransferHistory = form.TransferHistory == null ? new TransferHistory[] { } : Newtonsoft.Json.JsonConvert.DeserializeObject<TransferHistory[]>(form.TransferHistory);
        }

        /// <summary>
        /// An empty or null value gives the current local time; any other value is parsed and moved
        /// by the client's UTC offset in minutes.
        /// </summary>
        private DateTime ParseDate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return DateTime.Now;
            }
            // Outside the try, so an exception from parsing reaches the constructor.
            var d = Dates.Parse(value).DateTime;
            try
            {
                // Ticks of zero means DateTime.MinValue, which is returned unshifted. Any
                // exception thrown while shifting is swallowed, and the unshifted date is
                // returned.
                if (d.Ticks > 0)
                {
                    d = d.AddMinutes(ServiceAccessLayer.TimeManager.UtcOffsetMinutes);
                }
            }
            catch
            {
            }
            return d;
        }

        public void UpdateVisibleTags()
        {
            var listManager = Services.Get<FormListManager>();
            // The helper fills additionalTagsCount through its out parameter, which bypasses
            // SetProperty.
            VisibleTags = Strings.JoinWithLengthLimit(Tags, TAG_SEPERATOR, listManager.VisibleTagsLengthLimit, out additionalTagsCount, MAX_VISIBLE_TAGS);
            // Assigning through the property still runs the setter, and the setter rebuilds
            // AdditionalTagsCountText.
            AdditionalTagsCount = additionalTagsCount;
        }

        /// <summary>
        /// Consumes leading tags from the text in order and returns how many were not found. For
        /// Tags ["red","blue","green"], "red,blue" consumes "red", ",", and "blue", giving 3 - 2 =
        /// 1. For "red,bl", the text "bl" does not start with "blue", so the result is 2.
        /// </summary>
        public int DetermineAdditionalTagsCount(string trimmedTagsText)
        {
            int i = 0;
            while (i < Tags.Length && trimmedTagsText.StartsWith(Tags[i]))
            {
                trimmedTagsText = trimmedTagsText.Remove(0, Tags[i].Length);
                // The separator is optional, so the last shown tag may end the text.
                if (trimmedTagsText.StartsWith(TAG_SEPERATOR))
                {
                    trimmedTagsText = trimmedTagsText.Remove(0, TAG_SEPERATOR.Length);
                }
                i++;
            }

            return Tags.Length - i;
        }


        public static bool operator ==(FormListViewModel a, FormListViewModel b)
        {
            // Also covers both sides being null.
            if (ReferenceEquals(a, b))
                return true;

            // Casting to object avoids calling this operator again and recursing.
            if ((object)a == null || (object)b == null)
                return false;

            return (a.Id == b.Id && a.Name == b.Name && a.Status == b.Status && a.LastUpdatedDate == b.LastUpdatedDate && a.AvailableFormActions == b.AvailableFormActions);
        }

        public static bool operator !=(FormListViewModel a, FormListViewModel b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// A list entry with only a name and a count, so a list of IFormListItem can hold group entries
    /// next to form rows.
    /// </summary>
    public class FormListGroupItem : IFormListItem
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
