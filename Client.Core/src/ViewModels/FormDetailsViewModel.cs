/*
 * Builds a display snapshot of a form's details once, in the constructor, from the given
 * FormViewModel and services fetched through Services.Get. Creator and last-editor ids are
 * resolved to names through the Database, with JargonManager.UNKNOWN as the fallback. Dates are
 * parsed and shifted by TimeManager.UtcOffsetMinutes. The tag, tag-creation and rename flags each
 * need both a permission and ownership, and no property is set after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.Common.Enums;

namespace Client.Core.ViewModels
{
    public class FormDetailsViewModel
    {
        public string FormName { get; private set; }
        public string CreatedBy { get; private set; }
        public string Created_Date { get; private set; }
        public string LastModifiedBy { get; private set; }
        public string LastModifiedDate { get; private set; }
        public string TemplateName { get; private set; }
        public bool CanRenameForm { get; private set; }

        public List<string> Tags { get; private set; }
        public bool AllowFormTags { get; private set; }
        public bool CanCreateTags { get; private set; }
        public bool CurrentUserIsOwner { get; private set; }
        public FormViewModel Form {get; private set; }

        public FormDetailsViewModel (FormViewModel form)
        {
            var currentUser = Services.Get<CredentialStore>().CurrentUser.Id;

            // Ownership gates all three permission flags below, so a non-owner gets false for each
            // whatever permissions they hold.
            CurrentUserIsOwner = (currentUser == form.OwnerId);
            var createdBy = Services.Get<Database> ().GetEmployeeById (form.CreatedBy?.ToString());
            var lastModifiedBy = Services.Get<Database> ().GetEmployeeById (form.LastUpdatedBy?.ToString());

            AllowFormTags = Services.Get<PermissionManager> ().HasPermission (Permissions.FormTags) && CurrentUserIsOwner;
            CanCreateTags = Services.Get<PermissionManager> ().HasPermission (Permissions.TagCreate) && CurrentUserIsOwner;
            CanRenameForm = Services.Get<PermissionManager> ().HasPermission (Permissions.FormRename) && CurrentUserIsOwner;

            Form = form;

            FormName = form.Name;
            // When the employee lookup returns null, the UNKNOWN text is shown instead of a name.
            CreatedBy = createdBy != null ? createdBy.FirstName + " " + createdBy.LastName : JargonManager.UNKNOWN;
            Created_Date = String.Format("{0}", Dates.Parse(form.CreatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes));
            LastModifiedBy = lastModifiedBy != null ? lastModifiedBy.FirstName + " " + lastModifiedBy.LastName : JargonManager.UNKNOWN;
            // Unlike the created date, a missing last-updated date gives an empty string rather
            // than being parsed.
            LastModifiedDate = form.LastUpdatedDate != null ? String.Format("{0}", Dates.Parse(form.LastUpdatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes)) : "";
            TemplateName = form.Template.Name;

            // Tags with no Operation, or any Operation other than Delete, are kept, so a tag
            // marked Delete is dropped from the list.
            Tags = form.Tags.Where(x => x.Operation == null || (x.Operation.HasValue && x.Operation != DrabeRia.Common.Contracts.Shared.Types.Operations.Delete)).Select(x => x.Name).ToList();
        }
    }
}
