/*
 * Each instance is one action a user can run on a form, carrying an id, display label, action type
 * and destructive flag. All three constructors funnel into Initialize. Execute switches on
 * ActionType and drives FormManager, NavigationManager, alerts and toasts for each built-in
 * action. The FormViewModel is either given at construction or loaded lazily from formId by
 * GetFormViewModel and then cached in Form, so later calls reuse it. Subclasses built from an
 * ActionDef get type Custom, which the base switch does not handle, and they override Execute.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels;

public class FormActionViewModel
{
    /// <summary>
    /// String form of the form's id, kept even when Form is null so Delete, TakeOwnership and the
    /// lazy load can work from the id alone.
    /// </summary>
    private string formId;

    public virtual DeviceManager DeviceManager => Services.Get<DeviceManager>();

    /// <summary>
    /// Set by the two form-based constructors; the string-id constructor leaves it null until
    /// GetFormViewModel fills it.
    /// </summary>
    public FormViewModel Form { get; internal set; }

    public enum FormActionTypes
    {
        Complete,
        Reopen,
        Rename,
        Delete,
        Copy,
        Email,
        DownloadPDF,
        SendTo,
        Tags,
        Transfer,
        LockedMode,
        SaveToBox,
        Custom,
        FormAttachments,
        Details,
        Open,
        TakeOwnership, 
        None
    }

    /// <summary>
    /// Fixed at construction by SetIsDestructive and true only for Delete.
    /// </summary>
    public bool IsDestructive { get; internal set; }

    public FormActionViewModel(FormViewModel form, FormActionTypes actionType)
    {
        this.Form = form;
        Initialize(form.Id.ToString(), Guid.NewGuid(), GetNameForAction(actionType), actionType);
    }

    /// <summary>
    /// Creates an action without loading the form; the first step that needs a FormViewModel
    /// fetches it by formId.
    /// </summary>
    public FormActionViewModel(string formId, FormActionTypes actionType)
    {
        Initialize(formId, Guid.NewGuid(), GetNameForAction(actionType), actionType);
    }

    /// <summary>
    /// Used by custom actions: the id and label come from the ActionDef, not from a new Guid and
    /// GetNameForAction, and the type is forced to Custom.
    /// </summary>
    public FormActionViewModel(FormViewModel form, ActionDef action)
    {
        this.Form = form;
        Initialize(form.Id.ToString(), action.Id, action.Name, FormActionTypes.Custom);
    }

    /// <summary>
    /// Shared by all constructors so every field, including IsDestructive, is derived the same way
    /// from the action type.
    /// </summary>
    private void Initialize(string formId, Guid id, string name, FormActionTypes actionType)
    {
        this.formId = formId;
        this.Id = id;
        this.ActionType = actionType;
        this.Name = name;
        this.IsDestructive = SetIsDestructive(actionType);
    }

    public FormActionTypes ActionType { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Email, SaveToBox, Custom and None have no case, so the base Execute returns without doing
    /// anything for them.
    /// </summary>
    public virtual async Task Execute(ActionContext context)
    {
        FormManager formManager = Services.Get<FormManager>();
        NavigationManager navigationManager = Services.Get<NavigationManager>();
        switch (ActionType)
        {
            case FormActionTypes.Open:
                var formViewModel = await GetFormViewModel(false);
                navigationManager.NavigateToForm(formViewModel.Id.ToString(), formViewModel.Name, false);
                break;
            case FormActionTypes.Complete:
                // On Success, a form tour jumps to the tour-complete page, while otherwise only
                // Android or MAUI shows a toast. FailureWithValue shows the server's
                // ExtraInformation text in an alert except on MAUI. Any other status gives no
                // feedback.
                var result = await formManager.CompleteForm(await GetFormViewModel(false));
                if(result.ReturnStatus == Result.Success)
                {
                    if (formManager.IsFormTour)
                    {
                        navigationManager.GoToPage(NavigationManager.Page.TourComplete, false);
                    }
                    else if (Services.Get<DeviceManager>().Platform == Platform.Android || Services.Get<DeviceManager>().IsMAUI)
                    {
                        Services.Get<NotificationManager>().ShowToast(JargonManager.FORM_STATUS_COMPLETED, JargonManager.NOTIFICATION_FORMCOMPLETED);
                    }
                }
                else if(result.ReturnStatus == Result.FailureWithValue)
                {
                    if (!Services.Get<DeviceManager>().IsMAUI)
                    {
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show("", result.ExtraInformation, JargonManager.BUTTON_OK, () => { }, null, null, null, true);
                    }
                }
                break;
            case FormActionTypes.Reopen:
                // A failed reopen always shows an error alert, but a successful one is announced
                // only on Android or MAUI.
                bool reopenSuccess = await formManager.ReopenForm(await GetFormViewModel(false));
                if (reopenSuccess)
                {
                    if (Services.Get<DeviceManager>().Platform == Platform.Android || Services.Get<DeviceManager>().IsMAUI)
                    {
                        Services.Get<NotificationManager>().ShowToast(JargonManager.NOTIFICATION_SUCCESS, JargonManager.NOTIFICATION_FORMREOPENED);
                    }
                }
                else
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_GENERIC_TITLE,
                        JargonManager.FORM_REOPEN_ERROR, JargonManager.BUTTON_OK, () => { }, null, null, null, true);
                }
                break;
            case FormActionTypes.Copy:
                // The overlay spans only the copy call. The user is then sent to the form list
                // unless already on it.
                DeviceManager.ShowOverlayWaitingIndicator();
                await formManager.CopyForm(await GetFormViewModel(false));
                DeviceManager.HideOverlayWaitingIndicator();

                if (navigationManager.CurrentPage != NavigationManager.Page.FormList)
                {
                    navigationManager.NavigateToFormList();
                }
                break;
            case FormActionTypes.Delete:
                // Nothing is deleted until the user confirms. The confirm callback deletes by
                // formId, then shows an error or returns to the form list. Cancel does nothing.
                EncapsulatedSingleton<Alert>.SingletonInstance.Show("", JargonManager.FORM_CONFIRMDELETE, JargonManager.BUTTON_DELETE,
                    async () =>
                    {
                        var success = await formManager.DeleteForm(formId);
                        if (!success)
                        {
                            EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.ERROR_GENERIC_TITLE,
                                JargonManager.FORM_DELETEERROR, JargonManager.BUTTON_OK, () => { }, null, null, null, true);
                        }
                        else if (navigationManager.CurrentPage != NavigationManager.Page.FormList)
                        {
                            navigationManager.NavigateToFormList();
                        }


                    }, JargonManager.BUTTON_CANCEL, () => { }, null, true);
                break;
            case FormActionTypes.Rename:
                // context.Sender is passed on to the rename page, as it is for Tags below.
                navigationManager.NavigateToFormRename(context.Sender, await GetFormViewModel(false));
                break;
            case FormActionTypes.FormAttachments:
                navigationManager.NavigateToFormAttachments((await GetFormViewModel(false)).Id.ToString());
                break;
            case FormActionTypes.Transfer:
                navigationManager.NavigateToFormTransferXF(await GetFormViewModel(false));
                break;
            case FormActionTypes.SendTo:
                navigationManager.NavigateToSharePDF(await GetFormViewModel(false));
                break;
            case FormActionTypes.DownloadPDF:
                DeviceManager.ShowOverlayWaitingIndicator();
                // Passes true for waitForPdf, which affects only the load when Form is still null.
                // A null result from GeneratePdf is treated as failure and shown as a download
                // error.
                var downloadedPdfWorked =  await formManager.GeneratePdf(await GetFormViewModel(true));
                DeviceManager.HideOverlayWaitingIndicator();
                if(downloadedPdfWorked == null)
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show("", JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK);
                break;
            case FormActionTypes.LockedMode:
                // Locked mode does nothing on Windows.
                if(DeviceManager.Platform == Platform.Windows)
                    return;
                var settings = await Services.Get<SettingsManager>().GetSettings();
                // With no PIN stored, SetLockedMode is handed to the PIN page to run after a PIN
                // is set; otherwise locked mode is applied at once.
                if (string.IsNullOrEmpty(settings.PinCode))
                    navigationManager.NavigateToFormSetPinCode(SetLockedMode);
                else
                    SetLockedMode();
                break;
            case FormActionTypes.Tags:
                navigationManager.NavigateToFormTags(context.Sender, await GetFormViewModel(false));
                break;
            case FormActionTypes.Details:
                navigationManager.NavigateToFormDetails(await GetFormViewModel(false));
                break;
            case FormActionTypes.TakeOwnership:
                // The confirmation and server call happen inside TakeOwnership's dialog callback,
                // so Execute itself does not wait for them.
                TakeOwnership(formId);
                break;
        }
    }

    /// <summary>
    /// Applies locked mode to the cached or freshly loaded form; used directly or as the callback
    /// after PIN setup.
    /// </summary>
    async private Task SetLockedMode()
    {
        FormManager formManager = Services.Get<FormManager>();
        formManager.SetLockedMode(await GetFormViewModel(false), true);
    }

    /// <summary>
    /// Returns the localized label for a built-in action type; Custom and None fall to the default
    /// and yield null, which the ActionDef constructor avoids by using action.Name.
    /// </summary>
    private string GetNameForAction(FormActionTypes actionType)
    {
        switch (actionType)
        {
            case FormActionTypes.Complete:
                return JargonManager.BUTTON_COMPLETE;
            case FormActionTypes.Reopen:
                return JargonManager.BUTTON_REOPEN;
            case FormActionTypes.Rename:
                return JargonManager.BUTTON_RENAME;
            case FormActionTypes.Delete:
                return JargonManager.BUTTON_DELETE;
            case FormActionTypes.Email:
                return JargonManager.BUTTON_EMAIL;
            case FormActionTypes.Copy:
                // Copy is labelled as duplicate on Windows and as copy on every other platform.
                return DeviceManager.Platform == Platform.Windows ? JargonManager.BUTTON_DUPLICATE : JargonManager.BUTTON_COPY;
            case FormActionTypes.DownloadPDF:
                return JargonManager.BUTTON_DOWNLOADPDF;
            case FormActionTypes.SendTo:
                return JargonManager.BUTTON_SHARE;
            case FormActionTypes.Tags:
                return JargonManager.BUTTON_TAGS;
            case FormActionTypes.Transfer:
                return JargonManager.BUTTON_TRANSFER;
            case FormActionTypes.FormAttachments:
                return JargonManager.BUTTON_FORMATTACHMENTS;
            case FormActionTypes.LockedMode:
                return JargonManager.BUTTON_LOCKEDMODE;
            case FormActionTypes.SaveToBox:
                return JargonManager.BUTTON_SAVETOBOX;
            case FormActionTypes.Details:
                return JargonManager.BUTTON_DETAILSANDHISTORY;
            case FormActionTypes.Open:
                return JargonManager.BUTTON_VIEW;
            case FormActionTypes.TakeOwnership:
                return JargonManager.BUTTON_TAKEOWNERSHIP;
            default:
                return null;
        }
    }

    private bool SetIsDestructive(FormActionTypes actionType)
    {
        if (actionType == FormActionTypes.Delete)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lazy load with caching: only the call that finds Form null uses waitForPdf. For example, an
    /// action built from a string id that first runs DownloadPDF loads the form with true in the
    /// fourth argument and false in the fifth. Every later call returns that same instance whatever
    /// flag it passes.
    /// </summary>
    public async Task<FormViewModel> GetFormViewModel(bool waitForPdf)
    {
        if (Form == null)
        {
            Form = await Services.Get<FormManager>().GetExistingForm(formId, false, false, waitForPdf, !waitForPdf, false, null);
        }

        return Form;
    }

    private bool employeeOwnsForm(Guid? formsEmployeeId)
    {
        return formsEmployeeId == Services.Get<CredentialStore>().CurrentUser.Id;
    }

    /// <summary>
    /// Asks for confirmation first; choosing no does nothing.
    /// </summary>
    private void TakeOwnership(string id)
    {
        
        EncapsulatedSingleton<Alert>.SingletonInstance.Show("", JargonManager.FORM_CONFIRMGRAB, 
            JargonManager.BUTTON_YES,
            async () =>
            {
                FormManager formManager = Services.Get<FormManager>();
                // Assigns the form to the current user on the server by id before any local
                // change.
                WebServiceResult wsResult = await formManager.AssignForm(id);
                switch (wsResult.Result)
                {
                    case WSResult.Success:
                        // Reloads the form to read its TransferHistory, then passes that history
                        // with the action's own form view model to TakeOwnershipOfForm.
                        FormViewModel theForm = await formManager.GetExistingForm(id, false, true, false, false, false, null);
                        var th = theForm.TransferHistory;
                        formManager.TakeOwnershipOfForm(await GetFormViewModel(false), th);
                        break;
                    // Shows the server's error message; results other than Success and Error
                    // produce no feedback.
                    case WSResult.Error:
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show("", wsResult.ErrorMessage,
                            JargonManager.BUTTON_OK, () => { }, null, null, null, true);
                        break;
                }
            }, JargonManager.BUTTON_NO, () => { }, null, true);
    }
}
