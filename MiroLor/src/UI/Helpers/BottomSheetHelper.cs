/*
 * Shows a bottom sheet menu of form actions and runs the one the user picks. Both ShowFormActions
 * overloads store the actions and their context in instance fields and then rebuild the sheet,
 * replacing any earlier one. ExecuteFormAction reads those same fields, so it must follow a
 * ShowFormActions call. It receives the menu item id, which equals the action's index in the
 * stored list. Form-based calls run the stored action view models directly, while id-based calls
 * build a new action view model for the stored form id. ColorHelper, a small hex-to-color
 * converter, also lives here.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Cocosw.BottomSheetActions;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;

namespace MiroLor.UI.Helpers
{
    /// <summary>
    /// The BottomSheetHelper class is responsible for showing 
    /// and handling the Form status actions bottom menu
    /// </summary>
    public class BottomSheetHelper
    {
        private BottomSheet FormActionsSheet = null;
        private string FormId = null;
        private FormViewModel Form = null;
        private string Title = null;
        /// <summary>
        /// Menu item ids are indexes into this collection, so changing it between showing and
        /// executing changes which action an id runs.
        /// </summary>
        private ObservableRangeCollection<FormActionViewModel> FormActions = null;
        /// <summary>
        /// When null, the current activity serves as the click listener if it implements the
        /// interface; otherwise the listener is null.
        /// </summary>
        private IDialogInterfaceOnClickListener dialogListener = null;

        public BottomSheetHelper()
        {
        }

        public BottomSheetHelper(IDialogInterfaceOnClickListener dialogListener)
        {
            this.dialogListener = dialogListener;
        }

        /// <summary>
        /// Shows the form actions.
        /// </summary>
        /// <param name="formId">Form identifier.</param>
        /// <param name="formActions">Form actions.</param>
        /// <param name="title">Title.</param>
        public void ShowFormActions(string formId, ObservableRangeCollection<FormActionViewModel> formActions, string title = "")
        {
            // A null Form selects the id-based branch in ExecuteFormAction.
            Form = null;
            FormId = formId;
            FormActions = formActions;
            Title = string.IsNullOrWhiteSpace(title) ? JargonManager.FORM_OPTIONS : title;

            BuildFormActionsBottomSheet(Title);
        }

        /// <summary>
        /// Shows the form actions.
        /// </summary>
        /// <param name="form">Form.</param>
        /// <param name="title">Title.</param>
        public void ShowFormActions(FormViewModel form, string title = "")
        {
            // A non-null Form selects the branch that runs the stored action view models directly.
            FormId = "";
            Form = form;
            FormActions = form.AvailableFormActions;
            Title = string.IsNullOrWhiteSpace(title) ? JargonManager.FORM_OPTIONS : title;

            BuildFormActionsBottomSheet(Title);
        }

        /// <summary>
        /// Builds the form actions bottom sheet.
        /// </summary>
        private void BuildFormActionsBottomSheet(string title)
        {
            // The previous sheet is dismissed and disposed before a new one is built, so at most
            // one sheet exists at a time.
            DestroyFormActionSheet();
            var listener = dialogListener ?? (GFApp.CurrentActivity as IDialogInterfaceOnClickListener);
            FormActionsSheet = new BottomSheet.Builder(GFApp.CurrentActivity).Title(title).Listener(listener).Build();
            AddAvailableFormActions();
            FormActionsSheet.Show();
        }

        private void AddAvailableFormActions()
        {
            for (int i = 0; i < FormActions.Count; i++)
            {
                // Complete actions go into group 1 and all others into group 0. The item id is the
                // list index, which ExecuteFormAction uses to find the action again, and every
                // item gets order 0.
                int groupId = (FormActions[i].ActionType == FormActionViewModel.FormActionTypes.Complete) ? 1 : 0;

                var itemTitle = new Java.Lang.String(FormActions[i].Name);
                int resourceIcon = GetFormActionIcon(FormActions[i].ActionType);

                FormActionsSheet.Menu.Add(groupId, i, 0, itemTitle).SetIcon(resourceIcon);
            }
        }

        /// <summary>
        /// Gets the resource icon.
        /// </summary>
        /// <returns>The form action icon.</returns>
        /// <param name="action">Action.</param>
        private int GetFormActionIcon(FormActionViewModel.FormActionTypes action)
        {
            // Action types not listed here fall back to a generic unknown icon.
            switch (action)
            {
				case FormActionViewModel.FormActionTypes.FormAttachments:
					return Resource.Drawable.ic_attachment_white_24dp;
				
				case FormActionViewModel.FormActionTypes.Delete:
					return Resource.Drawable.ic_delete_white_24dp;
				
				case FormActionViewModel.FormActionTypes.Complete:
                    return Resource.Drawable.ic_complete_white_24dp;
				
				case FormActionViewModel.FormActionTypes.Details:
					return Resource.Drawable.ic_formhistory_white_24dp;
				
				case FormActionViewModel.FormActionTypes.DownloadPDF:
					return Resource.Drawable.ic_download_attachments_white_24dp;
				
				case FormActionViewModel.FormActionTypes.SendTo:
                    return Resource.Drawable.ic_share_white_24dp;
				
				case FormActionViewModel.FormActionTypes.Reopen:
					return Resource.Drawable.ic_formstatus_white_24dp;
				
				default:
					return Resource.Drawable.ic_unknown_white_24dp;
			}
		}

        /// <summary>
        /// Destroys the form action sheet.
        /// </summary>
        private void DestroyFormActionSheet()
        {
            FormActionsSheet?.Dismiss();
            FormActionsSheet?.Invalidate();
            FormActionsSheet?.Dispose();
        }

        /// <summary>
        /// Hides the form action sheet.
        /// </summary>
        public void HideFormActionSheet()
        {
            // Unlike DestroyFormActionSheet, this keeps the sheet instance, so it can be shown
            // again without rebuilding.
            FormActionsSheet?.Hide();
        }

        /// <summary>
        /// Executes the form action.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        public void ExecuteFormAction(int itemId)
        {
            // The action runs off the UI thread, using the stored fields as they are when the
            // worker executes.
            Threads.InvokeToWorkerThread(() =>
            {
                if (Form != null)
                {
                    FormActions[itemId].Execute(new ActionContext(GFApp.CurrentActivity));
                }
                else
                {
                    // Only the action type is taken from the stored list; a new view model is
                    // built for the stored form id.
                    var actionVm = new FormActionViewModel(FormId, FormActions[itemId].ActionType);
                    actionVm.Execute(new ActionContext(GFApp.CurrentActivity));
                }
            });
        }
    }

    public static class ColorHelper
    {
        /// <summary>
        /// Parsing is delegated to the shared hex parser along with defaultAlpha; the resulting
        /// channels are copied into an Android color.
        /// </summary>
        public static Android.Graphics.Color HexStringToColor(string hexValue, byte defaultAlpha = 255)
        {
	        var rgba = Client.Core.Helpers.Colors.HexToRGBA(hexValue, defaultAlpha);
	        return new Android.Graphics.Color(rgba.Red, rgba.Green, rgba.Blue, rgba.Alpha);
        }
	}
}
