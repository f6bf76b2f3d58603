/*
 * Supplies the logic behind the form details page. On initialization it reads the form from the
 * navigation page parameters. It then sets the rename and tag permission flags and builds the
 * created and modified display strings from employee records and offset timestamps. Form history
 * loads on a worker thread, and the page re-renders on the UI thread once it arrives. Name edits
 * save on blur only when changed, and tag adds and removes run on worker threads before
 * re-rendering.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Client.Core.BusinessLayer;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Mobile.Common.Enums;
using Mobile.Common.Helpers;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;
using Permissions = Mobile.Common.Enums.Permissions;

namespace Mobile.UI.Pages.FormDetails
{
	public partial class FormDetails
	{
		#region Variables

        /// <summary>
        /// Starts empty so the page can render before the worker thread replaces it with the loaded
        /// history.
        /// </summary>
        List<Grouping<string, Client.Core.BusinessLayer.FormLayer.FormHistoryItem>> formHistory = new();
		FormViewModel form;
		bool formNameEditable = false;
		bool canSetFormTags = false;
		bool canCreateTags = false;
		string formName;
		string createdValue;
		string modifiedValue;
		#endregion

		#region Overrides
		protected override void OnInitialized()
		{
			// Requires the parameters to be FormDetailParams; otherwise the as-cast yields null
			// and reading Form throws.
			var pageParams = navigationManager.GetPageParameters(NavigationManager.Page.FormDetails) as FormDetailParams;
			form = pageParams.Form;

			// Permissions
			var assignedToMe = form.EmployeeId != null ? credentialStore.CurrentUser.Id == form.EmployeeId : false;
			// Renaming and setting tags need both the permission and the current user being the
			// form's assignee; a null EmployeeId means not assigned, so both stay false.
			formNameEditable = permissionManager.HasPermission(Permissions.FormRename) && assignedToMe;
			canSetFormTags = permissionManager.HasPermission(Permissions.FormTags) && assignedToMe;
			canCreateTags = permissionManager.HasPermission(Permissions.TagCreate);
			formName = form.Name;

			// Created
			var createdByEmployee = database.GetEmployeeById(form.CreatedBy.ToString());
			// The parsed time is shifted by the offset, so 12:00 with an offset of 120 shows as
			// 14:00, formatted with the short "g" pattern.
			var createdDateTime = Dates.Parse(form.CreatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes);
			createdValue = $"{createdDateTime:g}, {createdByEmployee.FirstName} {createdByEmployee.LastName}";

			// Modified
			var modifiedByEmployee = database.GetEmployeeById(form.LastUpdatedBy.ToString());
			// A form with no update date shows the current local time instead.
			var modifiedDateTime = form.LastUpdatedDate == null ? DateTime.Now : Dates.Parse(form.LastUpdatedDate).DateTime.AddMinutes(TimeManager.UtcOffsetMinutes);
			modifiedValue = $"{modifiedDateTime:g}, {modifiedByEmployee.FirstName} {modifiedByEmployee.LastName}";

			// Get the history off the page rendering path
			Threads.InvokeToWorkerThread(() =>
			{
                formHistory = formManager.GetFormHistory(form);
				// Rendering must happen on the UI thread, so the refresh is marshalled back after
				// the worker assigns the history.
				Threads.InvokeToUIThread(StateHasChanged);
			});
		}
		#endregion

        #region Form Name
		void OnFormNameBlur()
		{
			// Skips the save when the text is unchanged, for example after the field loses focus
			// without an edit.
			if (form.Name != formName)
				Threads.InvokeToWorkerThread(async () => await formManager.UpdateFormName(form, formName));
		}
		#endregion

        #region Tags
		/// <summary>
		/// Runs the tag lookup off the calling thread, passing an empty string when the search
		/// value is null.
		/// </summary>
		async Task<IEnumerable<string>> SearchTags(string value, CancellationToken token)
			=> await Task.Run(() => formManager.GetTags(value ?? "", 50));

		string addTagInputValue;
		MudAutocomplete<string> addTagInput;
		void AddTagClicked()
		{
            // Nothing is added for an empty or null input.
            if (string.IsNullOrEmpty(addTagInputValue))
                return;

            AddTag(addTagInputValue);
            addTagInputValue = ""; // Just clearing the AddTagInput.Text doesnt work, something in Mudblazor prevents that
            // Re-renders the autocomplete, if it is bound, so it shows the cleared value.
            addTagInput?.ForceRender(false);
		}

		void AddTag(string tagName)
		{
			Threads.InvokeToWorkerThread(async () =>
			{
				var result = await formManager.AddTag(form, tagName);
				// A failed add leaves the page as it was and shows the result's extra information
				// in an alert with an empty title.
				if (result.ReturnStatus == Result.Success)
				{
					Threads.InvokeToUIThread(StateHasChanged);
				}
				else
				{
					Alert.SingletonInstance.Show("", result.ExtraInformation, JargonManager.BUTTON_OK);
				}
			});
		}

		void RemoveTag(MudChip<string> chip)
		{
			// The chip's Tag is expected to hold the TagDef; the tag is removed by its name.
			DrabeRia.Common.Contracts.Shared.Types.TagDef formTag = (DrabeRia.Common.Contracts.Shared.Types.TagDef)chip.Tag;
			Threads.InvokeToWorkerThread(async () =>
			{
				await formManager.RemoveTag(form, formTag.Name);
				Threads.InvokeToUIThread(StateHasChanged);
			});
		}
		#endregion

        #region Injects
        [Inject] CredentialStore credentialStore { get; set; }
        [Inject] PermissionManager permissionManager { get; set; }
        [Inject] Database database { get; set; }
        [Inject] FormManager formManager { get; set; }
		[Inject] NavigationManager navigationManager { get; set; }
        #endregion
    }
}
