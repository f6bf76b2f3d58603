using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Adapters;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// A form's details (name, template, created, modified, tags) and history, with rename, tags, transfer and the form's attachments.
	/// The details are read again on each resume, so a rename or a tag change shows on return.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class FormDetailsActivity : BaseActivity
	{
		FormViewModel form;
		FormDetailsViewModel details;
		Button renameButton, tagsButton, transferButton, attachmentsButton;
		RecyclerView historyList;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.FormDetails);
			SetupToolbar(JargonManager.BUTTON_DETAILSANDHISTORY);
		}

		protected override void SetupView()
		{
			// The page parameters for FormDetails must be a FormDetailParams; otherwise the cast
			// yields null and reading Form throws.
			form = (Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormDetails) as FormDetailParams).Form;

			renameButton = FindViewById<Button>(Resource.Id.formDetailsRenameButton);
			renameButton.Text = JargonManager.BUTTON_RENAME;
			tagsButton = FindViewById<Button>(Resource.Id.formDetailsTagsButton);
			tagsButton.Text = JargonManager.BUTTON_TAGS;
			transferButton = FindViewById<Button>(Resource.Id.formDetailsTransferButton);
			transferButton.Text = JargonManager.BUTTON_TRANSFER;
			attachmentsButton = FindViewById<Button>(Resource.Id.formDetailsAttachmentsButton);
			attachmentsButton.Text = JargonManager.BUTTON_FORMATTACHMENTS;
			FindViewById<TextView>(Resource.Id.formDetailsHistoryTitle).Text = JargonManager.FORM_HISTORY;

			historyList = FindViewById<RecyclerView>(Resource.Id.formDetailsHistoryList);
			historyList.SetLayoutManager(new LinearLayoutManager(this));
			// History is read once when the view is set up. Only the details block is refreshed on
			// resume.
			historyList.SetAdapter(new FormHistoryAdapter(Services.Get<FormManager>().GetFormHistory(form)));
		}

		protected override void ActivityOnResume()
		{
			// Details are read again before subscribing, so a change made on another screen shows
			// on return. While paused, property changes are not listened to.
			ShowDetails();
			renameButton.Click += RenameButton_Click;
			tagsButton.Click += TagsButton_Click;
			transferButton.Click += TransferButton_Click;
			attachmentsButton.Click += AttachmentsButton_Click;
			form.PropertyChanged += Form_PropertyChanged;
		}

		protected override void ActivityOnPause()
		{
			renameButton.Click -= RenameButton_Click;
			tagsButton.Click -= TagsButton_Click;
			transferButton.Click -= TransferButton_Click;
			attachmentsButton.Click -= AttachmentsButton_Click;
			form.PropertyChanged -= Form_PropertyChanged;
		}

		void ShowDetails()
		{
			details = Services.Get<FormManager>().GetFormDetailsViewModel(form);
			FindViewById<TextView>(Resource.Id.formDetailsName).Text = details.FormName;
			FindViewById<TextView>(Resource.Id.formDetailsTemplate).Text = $"{JargonManager.FORM_TEMPLATENAME} {details.TemplateName}";
			FindViewById<TextView>(Resource.Id.formDetailsCreated).Text = $"{JargonManager.FORMS_CREATEDDATE} {details.Created_Date}, {details.CreatedBy}";
			FindViewById<TextView>(Resource.Id.formDetailsModified).Text = $"{JargonManager.FORMS_LASTMODIFIED} {details.LastModifiedDate}, {details.LastModifiedBy}";
			FindViewById<TextView>(Resource.Id.formDetailsTags).Text = $"{JargonManager.TAGS_TITLE}: {string.Join(", ", details.Tags)}";

			// Visibility is set on every refresh, so both hiding and showing follow the latest
			// details.
			renameButton.Visibility = details.CanRenameForm ? ViewStates.Visible : ViewStates.Gone;
			tagsButton.Visibility = details.AllowFormTags ? ViewStates.Visible : ViewStates.Gone;
		}

		void Form_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// ShowDetails touches views, so it is marshalled to the UI thread whichever thread
			// raises the event.
			Threads.InvokeToUIThread(ShowDetails);
		}

		void RenameButton_Click(object sender, EventArgs e)
		{
			// Unlike the other buttons, rename navigates on the UI thread.
			Services.Get<NavigationManager>().NavigateToFormRename(this, form);
		}

		void TagsButton_Click(object sender, EventArgs e)
		{
			Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToFormTags(this, form));
		}

		void TransferButton_Click(object sender, EventArgs e)
		{
			Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToFormTransfer(form));
		}

		void AttachmentsButton_Click(object sender, EventArgs e)
		{
			// The attachments page is given the form's Id as a string.
			Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToFormAttachments(form.Id.ToString()));
		}
	}
}
