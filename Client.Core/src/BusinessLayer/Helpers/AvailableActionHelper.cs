/*
 * Keeps an observable list of form action view models in step with the current form, adding or
 * removing each action according to permissions, completion state, who the form is assigned to,
 * and whether the device is Android or MAUI. Each UpdateAvailableActions overload takes a lock,
 * resets a shared insertion cursor and then calls toggleAction and toggleCustomAction in a fixed
 * sequence. Each enabled action moves the cursor forward one place, so an action that is missing
 * gets inserted at the position matching its place in that sequence. Disabled actions are removed.
 * The collection is edited in place, so entries that are still enabled stay where they are across
 * calls. CanCompleteForm and CanReopenForm are static checks that repeat the same assignment rule
 * on their own.
 */
using Client.Core.ServiceAccessLayer;
using Mobile.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.Helpers;
using Client.Core.FormActions;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Helpers
{
    public class AvailableActionHelper
    {
        /// <summary>
        /// Both managers are resolved once in the constructor and reused by every update pass,
        /// while the static checks and FormIsAvailable look up their services on each call.
        /// </summary>
        private PermissionManager permissionManager;
        private DeviceManager deviceManager;
       
        public AvailableActionHelper()
        {
            this.permissionManager = Services.Get<PermissionManager>();
            this.deviceManager = Services.Get<DeviceManager>();
        }
        /// <summary>
        /// Insertion cursor for the current pass, holding the position of the last enabled action.
        /// Each pass resets it to -1, so the first enabled action lands at position 0.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Serialises whole update passes so two callers cannot interleave their cursor increments
        /// on the shared index.
        /// </summary>
        private object indexLock = new object();

        #region "Form Event Toggles" 
        /// <summary>
        /// If the form is assigned at all, only the assigned employee may complete it. A form
        /// assigned only to a group (EmployeeId null, GroupId set) fails the check even when the
        /// user holds the permission, for example GroupId 5 with EmployeeId null returns false.
        /// Unassigned or own forms then need FormComplete and no completed date.
        /// </summary>
        public static bool CanCompleteForm(ViewModels.FormViewModel form)
        {
            if (form.EmployeeId != null || form.GroupId != null)
            {
                if (form.EmployeeId == null || form.EmployeeId != Services.Get<CredentialStore>().CurrentUser.Id)
                    return false;
            }

            return Services.Get<PermissionManager>().HasPermission(Permissions.FormComplete) && 
                   form.CompletedDate == null;
        }

        /// <summary>
        /// Uses the same assignment rule as CanCompleteForm, but requires FormEdit and a completed
        /// date, so for a given form at most one of the two checks can be true.
        /// </summary>
        public static bool CanReopenForm(ViewModels.FormViewModel form)
        {
            if (form.EmployeeId != null || form.GroupId != null)
            {
                if (form.EmployeeId == null || form.EmployeeId != Services.Get<CredentialStore>().CurrentUser.Id)
                    return false;
            }

            return Services.Get<PermissionManager>().HasPermission(Permissions.FormEdit) && 
                   form.CompletedDate != null;
        }

        /// <summary>
        /// Toggles are applied in a fixed order; the order of calls is the display order, so
        /// reordering calls reorders the menu. Android and MAUI share one set, other
        /// platforms another.
        /// </summary>
        public void UpdateAvailableActions(ObservableRangeCollection<ViewModels.FormActionViewModel> availableFormActions, ViewModels.FormViewModel form)
        {
            // Android and MAUI get a shorter menu led by Details, while other platforms lead with
            // Complete/Reopen and also carry Rename, Copy and Tags.
            if (this.deviceManager.Platform == Platform.Android || this.deviceManager.IsMAUI)
            {
                lock (this.indexLock)
                {
                    this.index = -1;
                    // The read-only set below applies when the form is assigned and the current
                    // user is not the assigned employee, which includes a group-only assignment
                    // where EmployeeId is null.
                    if (form.EmployeeId != null || form.GroupId != null)
                    {
                        if (form.EmployeeId == null || form.EmployeeId != Services.Get<CredentialStore>().CurrentUser.Id)
                        {
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Details, true, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, form: form);
                            // Even a form the user cannot edit can offer TakeOwnership when
                            // FormIsAvailable finds it assigned to one of the user's groups with
                            // no employee set.
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.TakeOwnership, FormIsAvailable(form), availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.LockedMode, false, availableFormActions, form: form);

                            // do the actions with the template
                            if (form.Template?.Actions != null)
                            {
                                foreach (ActionDef action in form.Template.Actions)
                                {
                                    // Every template action is removed for a form the user does
                                    // not own. The cursor does not move for removals, so the
                                    // Delete toggle that follows is unaffected.
                                    this.toggleCustomAction(action, form, false, availableFormActions);
                                }
                            }

                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, false, availableFormActions, form: form);

                            // Leaving early skips the owner toggles below. The lock statement
                            // still releases indexLock on return.
                            return;
                        }
                    }

                    // Owner path, reached for unassigned forms and for forms whose EmployeeId
                    // matches the current user.
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Details, true, availableFormActions, form: form);
                    // Transfer needs both the permission and an open form, so completing a form
                    // removes Transfer on the next pass.
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, this.permissionManager.HasPermission(Permissions.FormTransfer) && form.CompletedDate == null, availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.TakeOwnership, FormIsAvailable(form), availableFormActions, form: form);

                    // looks like maui android doesn't need to handle this
                    if (this.deviceManager.Platform == Platform.Android && !this.deviceManager.IsMAUI)
                    {
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.LockedMode, this.permissionManager.CanUse(Feature.LockedMode) && form.CompletedDate == null, availableFormActions, form: form);
                    }

                    // do the actions with the template
                    if (form.Template?.Actions != null)
                    {
                        foreach (ActionDef action in form.Template.Actions)
                        {
                            // Template actions are only available while the form is not completed.
                            // They are inserted after the built-in actions above and before
                            // Delete, in the template's own order.
                            this.toggleCustomAction(action, form, form.CompletedDate == null, availableFormActions);
                        }
                    }


                    // Delete is toggled last, so when enabled it sits after every template action.
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, this.permissionManager.HasPermission(Permissions.FormDelete), availableFormActions, form: form);
                }
            }
            else
            {
                lock (this.indexLock)
                {
                    // Same assignment test as the Android/MAUI branch, but with the full desktop
                    // action set. Here template actions come after TakeOwnership instead of before
                    // Delete.
                    this.index = -1;
                    if (form.EmployeeId != null || form.GroupId != null)
                    {
                        if (form.EmployeeId == null || form.EmployeeId != Services.Get<CredentialStore>().CurrentUser.Id)
                        {
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Complete, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Reopen, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Rename, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Tags, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, false, availableFormActions, form: form);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.TakeOwnership, FormIsAvailable(form), availableFormActions, form: form);

                            // do the actions with the template
                            if (form.Template?.Actions != null)
                            {
                                foreach (ActionDef action in form.Template.Actions)
                                {
                                    this.toggleCustomAction(action, form, false, availableFormActions);
                                }
                            }

                            return;
                        }
                    }

                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Complete, this.permissionManager.HasPermission(Permissions.FormComplete) && form.CompletedDate == null, availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Reopen, this.permissionManager.HasPermission(Permissions.FormEdit) && form.CompletedDate != null, availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Rename, this.permissionManager.HasPermission(Permissions.FormRename), availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, this.permissionManager.HasPermission(Permissions.FormCopy), availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Tags, this.permissionManager.HasPermission(Permissions.FormTags), availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, this.permissionManager.HasPermission(Permissions.FormTransfer) && form.CompletedDate == null, availableFormActions, form: form);
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, this.permissionManager.HasPermission(Permissions.FormDelete), availableFormActions, form: form);
                    // TakeOwnership is the last built-in action on this path, so any enabled
                    // template actions from the loop below follow it.
                    this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.TakeOwnership, FormIsAvailable(form),availableFormActions, form: form);

                    // do the actions with the template
                    if (form.Template?.Actions != null)
                    {
                        foreach (ActionDef action in form.Template.Actions)
                        {
                            this.toggleCustomAction(action, form, form.CompletedDate == null, availableFormActions);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// List-row variant: actions are built from the form id string rather than a full form, and
        /// template actions are never toggled. The EmployeeId checks here compare strings against
        /// the current user's id converted with ToString.
        /// </summary>
        public void UpdateAvailableActions(ObservableRangeCollection<ViewModels.FormActionViewModel> availableFormActions, ViewModels.FormListViewModel form)
        {
            if (this.deviceManager.Platform == Platform.Android || this.deviceManager.IsMAUI)
            {
                lock (this.indexLock)
                {
                    this.index = -1;
                    // Shared forms get the read-only set whoever they are assigned to. The
                    // employee check is skipped for them.
                    if (form.IsShared)
                    {
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Open, true, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Details, true, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, false, availableFormActions, formId: form.Id);
                    }
                    else
                    {
                        // A null EmployeeId also gets the read-only set, so on this path an
                        // unassigned list entry is treated like someone else's form.
                        if (form.EmployeeId == null || (!form.EmployeeId.Equals(Services.Get<CredentialStore>().CurrentUser.Id.ToString())))
                        {

                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Open, true, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Details, true, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, false, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, false, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, false, availableFormActions, formId: form.Id);

                        }
                        else
                        {
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Open, true, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Details, true, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, this.permissionManager.HasPermission(Permissions.FormTransfer) && form.CompletedDate == null, availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, this.permissionManager.HasPermission(Permissions.FormCopy), availableFormActions, formId: form.Id);
                            this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, this.permissionManager.HasPermission(Permissions.FormDelete), availableFormActions, formId: form.Id);
                        }
                    }
                }
            }
            else
            {
                lock (this.indexLock)
                {
                    this.index = -1;
                    // True when the entry is unassigned (null or empty EmployeeId) or assigned to
                    // another user, for example EmployeeId "42" with current user id 17.
                    var checkEmployee = (string.IsNullOrEmpty(form.EmployeeId) || (!form.EmployeeId.Equals(Services.Get<CredentialStore>().CurrentUser.Id.ToString())));
                    // The non-short-circuit | gives the same result as || here, because
                    // checkEmployee has already been evaluated.
                    if (form.IsShared | checkEmployee)
                    {
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Complete, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Open, true, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Reopen, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Rename, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, false, availableFormActions, formId: form.Id);
                        // Email is removed in the read-only set, while the editable branch below
                        // does not toggle Email at all.
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Email, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Tags, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, false, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, false, availableFormActions, formId: form.Id);
                    }
                    else
                    {
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Complete, this.permissionManager.HasPermission(Permissions.FormComplete) && form.CompletedDate == null, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Open, true, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Reopen, this.permissionManager.HasPermission(Permissions.FormEdit) && form.CompletedDate != null, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Rename, this.permissionManager.HasPermission(Permissions.FormRename), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Copy, this.permissionManager.HasPermission(Permissions.FormCopy), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.SendTo, this.permissionManager.HasPermission(Permissions.FormEmail), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Tags, this.permissionManager.HasPermission(Permissions.FormTags), availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Transfer, this.permissionManager.HasPermission(Permissions.FormTransfer) && form.CompletedDate == null, availableFormActions, formId: form.Id);
                        this.toggleAction(ViewModels.FormActionViewModel.FormActionTypes.Delete, this.permissionManager.HasPermission(Permissions.FormDelete), availableFormActions, formId: form.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first entry of this action type. If the action is enabled, it advances the
        /// cursor and inserts at the cursor only when the action is missing. If disabled, it
        /// removes the entry without moving the cursor. Example: with [Details, SendTo] and
        /// Details, Transfer, SendTo all enabled, Details sets the cursor to 0 and is kept,
        /// Transfer is inserted at 1, and SendTo reaches 2 where it already sits. A full form, when
        /// passed, is preferred over formId for building the view model.
        /// </summary>
        private void toggleAction(ViewModels.FormActionViewModel.FormActionTypes actionType, bool available, ObservableRangeCollection<ViewModels.FormActionViewModel> availableFormActions, string formId = null, ViewModels.FormViewModel form = null)
        {
            // Matching by ActionType assumes one entry per built-in type. With duplicates, only
            // the first match is kept or removed.
            var existingAction = availableFormActions.FirstOrDefault((x) => x.ActionType == actionType);

            if (available)
            {
                this.index++;
                if (existingAction == null)
                    availableFormActions.Insert(this.index, form == null ? new ViewModels.FormActionViewModel(formId, actionType) : new ViewModels.FormActionViewModel(form, actionType));
            }
            else
            {
                if (existingAction != null)
                    availableFormActions.Remove(existingAction);
            }
        }

        /// <summary>
        /// Same cursor logic as toggleAction, but template actions are matched by Id and built
        /// through FormActionHelper.ConvertToViewModel. Because they share the cursor, they take
        /// their place in the overall display order.
        /// </summary>
        private void toggleCustomAction(ActionDef action, ViewModels.FormViewModel form, bool available, ObservableRangeCollection<ViewModels.FormActionViewModel> availableFormActions)
        {
            var existingAction = availableFormActions.FirstOrDefault((x) => x.Id == action.Id);

            if (available)
            {
                this.index++;
                if (existingAction == null)
                {
                    var actionViewModel = FormActionHelper.ConvertToViewModel(action, form);
                    availableFormActions.Insert(this.index, actionViewModel);
                }
            }
            else
            {
                if (existingAction != null)
                    availableFormActions.Remove(existingAction);
            }
        }
        #endregion

        /// <summary>
        /// True only for a form assigned to a group the current user belongs to and to no employee.
        /// For example, GroupId 7 with user groups {3, 7} and no EmployeeId returns true, while
        /// setting an EmployeeId or having a null group list returns false.
        /// </summary>
        private bool FormIsAvailable(ViewModels.FormViewModel form)
        {
            var groupsIds = Services.Get<CredentialStore>().CurrentUserGroupIds;

            if (form.GroupId.HasValue && groupsIds != null && groupsIds.Contains(form.GroupId.Value))
            {
                if (!form.EmployeeId.HasValue)
                {
                    return true;
                }
            }

            return false;
        }

    }

}
