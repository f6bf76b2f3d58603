/*
 * Shows and edits one attachment's name, description and tags. SetupView, run on the first resume,
 * reads the page parameters, loads the view model and fills the screen. ActivityOnResume and
 * ActivityOnPause attach and detach the click, focus and editor handlers. The name and the
 * description each swap between a read-only text view and an edit box, and tag chips are kept in
 * step with the view model's tag list. On pause, the attachment is saved through the file
 * management service only when an edit has set hasChanges.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Apmem;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files;
using MiroLor;
using MiroLor.Core.ServiceAccessLayer.Attachments;
using Java.Util;
using Client.Core.ServiceAccessLayer.Sync;
using MaterialChipView;
using static Android.Support.V7.Widget.PopupMenu;
using MiroLor.UI.Controls;

namespace MiroLor.UI.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		Theme = "@style/DrabeRiaMaterial")]
	public class FormAttachmentInfoActivity : BaseActivity
	{
		FileAttachmentInfoViewModel _viewModel;

		/// <summary>
		/// Set by focus loss and by adding or removing a tag; UpdateAttachment clears it after
		/// deciding whether to save.
		/// </summary>
		bool hasChanges = false;

		EditText _fileDescriptionEdit;
		TextView _fileDescription;
		TextView _fileName;
		EditText _fileNameEdit;

		LinearLayout _mainLayout;
		FlowLayout _tagsContainer;
		TextView _emptyTags;

		EditText _addTag;

		/// <summary>
		/// The toolbar starts untitled; SetupView sets the title from the view model. AdjustPan
		/// pans the window when the keyboard opens instead of resizing the layout.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.FormAttachmentInfoActivity);

			SetupToolbar(String.Empty, int.MinValue, false, Resource.Id.navigation_item_forms);

			Window.SetSoftInputMode(SoftInput.AdjustPan);
		}

		protected override void ActivityOnPause()
		{
			// An edit still open (the screen closed while typing) ends here, so its text is saved below.
			ClearEditStates();
			_fileDescription.Click -= editDescription;
			_fileDescriptionEdit.FocusChange -= unFocus;
			_fileNameEdit.FocusChange -= unFocus;
			_fileName.Click -= editName;
			_mainLayout.Click -= mainLayoutClick;

			_addTag.EditorAction -= AddTag;

			// The save runs on a worker thread, and UpdateAttachment hands the service call to a
			// further worker.
			Threads.InvokeToWorkerThread(() =>
			{
				UpdateAttachment();
			});
		}

		void AddTag(object sender, EventArgs e)
		{
			// Runs on the tag box's editor action, and blank text is ignored. The first tag
			// reveals the chip container and hides the empty label. Text already in the list is
			// added again as another chip.
			if (!string.IsNullOrWhiteSpace(_addTag.Text))
			{
				if (_viewModel.Attachment.Tags.Count == 0)
				{
					_tagsContainer.Visibility = ViewStates.Visible;
					_emptyTags.Visibility = ViewStates.Gone;
				}

				hasChanges = true;
				_viewModel.Attachment.Tags.Add(_addTag.Text);
				CreateTag(_addTag.Text);
				ClearEditStates();
			}
		}

		void CreateTag(string tag)
		{
			var chipView = new Chip(this);
			chipView.ChipText = tag;
			// Chips can be closed only when the attachment is editable; the close handler captures
			// this chip so it can be removed.
			chipView.Closable = _viewModel.IsEditable;
			chipView.BackgroundColor = (int)Color.ParseColor("#ffcab5");
			chipView.Close += delegate (object sender, EventArgs e) { RemoveTag(sender, e, chipView); };
			_tagsContainer.AddView(chipView);
			// The parameters read here are the ones the container assigned in AddView, so the
			// margins are set after the chip is added.
			ViewGroup.MarginLayoutParams p = chipView.LayoutParameters as ViewGroup.MarginLayoutParams;
			p.BottomMargin = 15;
			p.RightMargin = 15;
			chipView.LayoutParameters = p;
		}

		void RemoveTag(object sender, EventArgs e, Chip c)
		{
			// Removes the tag by its text and removes the tapped chip from the container. After
			// the last tag goes, ShowTags hides the container and, for read-only attachments,
			// shows the empty label.
			hasChanges = true;

			_viewModel.Attachment.Tags.Remove(c.ChipText);
			_tagsContainer.RemoveView(c);

			if (_viewModel.Attachment.Tags.Count == 0)
			{
				ShowTags();
			}
		}

		void ShowTags()
		{
			// Builds one chip per tag. With no tags the container is hidden, and the empty label
			// shows only for read-only attachments.
			if(!_viewModel.IsEditable)
			{
				_addTag.Visibility = ViewStates.Gone;
			}

			if (_viewModel.Attachment.Tags.Count > 0)
			{
				foreach (string tag in _viewModel.Attachment.Tags)
				{
					CreateTag(tag);
				}
			}
			else
			{
				if(!_viewModel.IsEditable)
				{
					_emptyTags.Visibility = ViewStates.Visible;
				}

				_tagsContainer.Visibility = ViewStates.Gone;
			}
		}


		protected override void ActivityOnResume()
		{
			// The fields used here are assigned in SetupView, which the base OnResume runs first.
			_fileDescription.Click += editDescription;
			_fileDescriptionEdit.FocusChange += unFocus;
			_fileNameEdit.FocusChange += unFocus;
			_fileName.Click += editName;
			_mainLayout.Click += mainLayoutClick;

			_addTag.EditorAction += AddTag;

		}

		protected override void SetupView()
		{
			// Runs once, so every field the handlers use must be assigned here. The view model is
			// fetched by attachment id, form id and new flag, then SetAttachmentDetail fills in
			// the values.
			_viewModel = new FileAttachmentInfoViewModel();

			var parameters = Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormAttachmentInfo) as FormAttachmentInfoParams;

			FindViewById<TextView>(Resource.Id.detailHeader).Text = JargonManager.FORM_ATTACHMENTS_INFO_FILEDESCRIPTION;
			FindViewById<EditText>(Resource.Id.file_description_edit).Hint = JargonManager.FORM_ATTACHMENTS_INFO_FILEDESCRIPTION_PLACEHOLDER;
			FindViewById<TextView>(Resource.Id.createdOnDate).Text = JargonManager.FORM_ATTACHMENTS_INFO_FILEDETAILS;
			FindViewById<TextView>(Resource.Id.dimensionsTitle).Text = JargonManager.FORM_ATTACHMENTS_INFO_DIMENSIONS;
			FindViewById<TextView>(Resource.Id.sizeTitle).Text = JargonManager.FORM_ATTACHMENTS_INFO_SIZE;
			FindViewById<TextView>(Resource.Id.tags_title).Text = JargonManager.FORM_ATTACHMENTS_INFO_TAGS;

			FindViewById<TextView>(Resource.Id.file_availability).Text = JargonManager.FORM_ATTACHMENTS_INFO_NODETAILS;
			FindViewById<TextView>(Resource.Id.emptyTags).Text = JargonManager.FORM_ATTACHMENTS_INFO_NOTAGS;

			FindViewById<TextView>(Resource.Id.emptyTags).Visibility = ViewStates.Gone;
			FindViewById<TextView>(Resource.Id.file_availability).Visibility = ViewStates.Gone;

			_mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
			_tagsContainer = FindViewById<FlowLayout>(Resource.Id.tags_container);

			_fileDescription = FindViewById<TextView>(Resource.Id.file_description);
			_fileDescriptionEdit = FindViewById<EditText>(Resource.Id.file_description_edit);
			_fileDescriptionEdit.Visibility = ViewStates.Gone;
			_fileName = FindViewById<TextView>(Resource.Id.file_name);
			_fileNameEdit = FindViewById<EditText>(Resource.Id.file_name_edit);
			_fileNameEdit.Visibility = ViewStates.Gone;

			_emptyTags = FindViewById<TextView>(Resource.Id.emptyTags);
			_emptyTags.Visibility = ViewStates.Gone;

			_addTag = FindViewById<EditText>(Resource.Id.form_attachment_tag_add);
			_addTag.Hint = JargonManager.FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER2;

			_fileDescription.Hint = JargonManager.FORM_ATTACHMENTS_INFO_NODESCRIPTION;

			_viewModel = Services.Get<FileManagementService>().GetAttachmentViewModel(parameters.AttachmentId, parameters.FormId, parameters.IsNew);

			MenuToolbar.Title = _viewModel.PageTitleText;

			SetAttachmentDetail();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Uses its own menu instead of the base menuItems, and hides delete for read-only
			// attachments.
			MenuInflater.Inflate(Resource.Menu.form_attachment_info_menu, menu);

			if(!_viewModel.IsEditable)
			{
				menu.FindItem(Resource.Id.delete_form_attachmnet).SetVisible(false);
			}

			return base.OnCreateOptionsMenu(menu);
		}

		public void editDescription(object sender, EventArgs args)
		{
			// Only one field is edited at a time: pending edits are committed first, then the
			// description box replaces its text view and takes focus.
			if (_viewModel.IsEditable)
			{
				ClearEditStates();
				_fileNameEdit.Visibility = ViewStates.Gone;
				_fileName.Visibility = ViewStates.Visible;
				_fileDescription.Visibility = ViewStates.Gone;
				_fileDescriptionEdit.Visibility = ViewStates.Visible;
				_fileDescriptionEdit.RequestFocus();
			}
		}

		public void editName(object sender, EventArgs args)
		{
			if (_viewModel.IsEditable)
			{
				ClearEditStates();

				//show the edit state
				_fileNameEdit.Visibility = ViewStates.Visible;
				_fileName.Visibility = ViewStates.Gone;
				_fileDescription.Visibility = ViewStates.Visible;
				_fileDescriptionEdit.Visibility = ViewStates.Gone;
				_fileNameEdit.RequestFocus();
			}
		}

		public void mainLayoutClick(object sender, EventArgs args)
		{
			ClearEditStates();
		}

		public void unFocus(object sender, View.FocusChangeEventArgs args)
		{
			// Any focus loss counts as a change, even with unchanged text, so the next pause
			// saves.
			if (!args.HasFocus)
			{
				hasChanges = true;
				ClearEditStates();
			}
		}

		public void ClearEditStates()
		{
			// Copies both edit boxes into the read-only views, which are what UpdateAttachment
			// saves. It also empties the tag box and moves focus to the main layout, taking focus
			// off any open edit box.
			_fileDescription.Text = _fileDescriptionEdit.Text;
			_fileName.Text = _fileNameEdit.Text;

			_fileNameEdit.Visibility = ViewStates.Gone;
			_fileName.Visibility = ViewStates.Visible;
			_fileDescription.Visibility = ViewStates.Visible;
			_fileDescriptionEdit.Visibility = ViewStates.Gone;

			_addTag.Text = "";
			_mainLayout.RequestFocus();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.delete_form_attachmnet)
			{
				// Deletion goes through the service's alert, with the attachment id passed as a
				// string.
				Services.Get<FileManagementService>().DeleteAttachmentAlert(_viewModel.Attachment.Id.ToString(), _viewModel.FormId);
			}

			return base.OnOptionsItemSelected(item);
		}

		void UpdateAttachment()
		{
			// Saves from the read-only text views, so ClearEditStates must run first to copy
			// pending edits. The flag is reset whether or not a save was queued.
			if (hasChanges)
			{
				_viewModel.Attachment.Name = _fileName.Text;
				_viewModel.Attachment.Description = _fileDescription.Text;
				_viewModel.Attachment.Tags = _viewModel.Attachment.Tags;

				Threads.InvokeToWorkerThread(() =>
				{
					Services.Get<FileManagementService>().UpdateAttachment(_viewModel.Attachment.Id, _viewModel.Attachment);
				});
			}

			hasChanges = false;
		}

        void SetAttachmentDetail()
		{
			ShowTags();

            FindViewById<TextView>(Resource.Id.fileExtdate).Text = _viewModel.EXTAndDateString;

			_fileName.Text = _viewModel.Attachment.Name;
			_fileNameEdit.Text = _viewModel.Attachment.Name;

			// A new attachment opens with the description box already in edit mode and its text
			// unset. An existing attachment loads its saved description into both views.
			if (_viewModel.IsNew)
			{
				_fileNameEdit.Visibility = ViewStates.Gone;
				_fileName.Visibility = ViewStates.Visible;
				_fileDescription.Visibility = ViewStates.Gone;
				_fileDescriptionEdit.Visibility = ViewStates.Visible;
			}
			else
			{
				_fileDescription.Text = _viewModel.Attachment.Description;
				_fileDescriptionEdit.Text = _viewModel.Attachment.Description;
			}

			// Missing file details hide the table and show the unavailable label; a blank size or
			// dimension hides just that row.
			if (_viewModel.FileDetails.IsEmpty)
			{
				FindViewById<TableLayout>(Resource.Id.additionalFileDetails).Visibility = ViewStates.Gone;
				FindViewById<TextView>(Resource.Id.file_availability).Visibility = ViewStates.Visible;
			}
			else
			{
				var size = _viewModel.FileDetails.Size;
				var dimensions = _viewModel.FileDetails.Dimensions;

				FindViewById<TextView>(Resource.Id.dimensions).Text = dimensions;
				FindViewById<TextView>(Resource.Id.size).Text = size;

				if (String.IsNullOrWhiteSpace(dimensions))
				{
					FindViewById<TextView>(Resource.Id.dimensionsTitle).Visibility = ViewStates.Gone;
					FindViewById<TextView>(Resource.Id.dimensions).Visibility = ViewStates.Gone;
				}

				if (String.IsNullOrWhiteSpace(size))
				{
					FindViewById<TextView>(Resource.Id.sizeTitle).Visibility = ViewStates.Gone;
					FindViewById<TextView>(Resource.Id.size).Visibility = ViewStates.Gone;
				}
			}

			if (String.IsNullOrWhiteSpace(_fileDescription.Text))
			{
				_fileDescription.Hint = JargonManager.FORM_ATTACHMENTS_INFO_NODESCRIPTION;
			}
		}
	}
}
