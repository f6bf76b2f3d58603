/*
 * Shows the file attachments of one form field value, lets the user add or delete them when the
 * field is enabled, and opens a tapped attachment with the device's own handler. The list is
 * filled once when the page is built. After that it is reloaded when the field value raises
 * PropertyChanged for "Value" while the page is showing; the handler is attached in OnAppearing
 * and detached in OnDisappearing. Picking, removing and downloading files run on worker threads.
 * Changes to controls are sent back to the UI thread. Usage events are sent through TrackEvent
 * when the page opens, a file is removed, or a file is accessed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using DrabeRia.Common.Contracts.Shared.Types;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FileAttachment = DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment;

namespace QuaviZa.SharedUI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileAttachmentsPage : ContentPage, IContentPageWithNavButtons
    {
        public List<NavigationBarButton> NavigationBarButtons { get; private set; }
        /// <summary>
        /// The field value whose attachments the page shows, fixed at construction; every handler
        /// reads and changes attachments only through it.
        /// </summary>
        private readonly FieldValueViewModel fieldValue;

        /// <summary>
        /// Resolves UserTrackingManager from Services on each call and passes the event and
        /// properties through unchanged; being virtual, a subclass can override how events are
        /// sent.
        /// </summary>
        public virtual void TrackEvent(UserTrackingEvent formEvent, Dictionary<string, object> properties = null)
        {
            var um = Services.Get <UserTrackingManager>();
            um.TrackEvent(formEvent, properties);
        }

        public FileAttachmentsPage(FieldValueViewModel fieldValue)
        {
            InitializeComponent();
            this.fieldValue = fieldValue;

            // Add and Delete are offered only for Enabled fields. For any other state
            // NavigationBarButtons stays null and cells get no context actions.
            if (fieldValue.FieldState == FieldStates.Enabled) {
                NavigationBarButtons = new List<NavigationBarButton>() {
                    new NavigationBarButton() { Title = JargonManager.FILE_ATTACHMENTS_ADD_FILE, Handler = () => {

                        // The only button calls the same handler as a direct click, passing null
                        // EventArgs, which addFileButton_Clicked never reads.
                        addFileButton_Clicked(this, null);
                    } }
                };
            }
            FieldNameLabel.Text = fieldValue.Field.Name;
            // The limit is only displayed here; this page runs no count check before handing a
            // picked file to OnSelectFile.
            MaximumFilesLabel.Text = String.Format(JargonManager.FILE_ATTACHMENTS_MAX_FILES_ALLOWED, fieldValue.Field.MaxFileCount);
            // An empty or unset AllowedFileTypes shows the "all file types" text. Otherwise a comma list is
            // shown with a space after each comma: "pdf,png" becomes "pdf, png".
            FileTypesLabel.Text = String.Format(JargonManager.FILE_ATTACHMENTS_FILE_TYPES_ACCEPTED,(string.IsNullOrEmpty(fieldValue.Field.AllowedFileTypes) ? JargonManager.FILE_ATTACHMENTS_ALL_FILE_TYPES : string.Join(", ", fieldValue.Field.AllowedFileTypes.Split(','))));

            // Loaded here because the PropertyChanged handler is not attached until OnAppearing,
            // so nothing else would fill the list the first time.
            UpdateList();

            // "view" is "Form View" only when the current form's view is FormView, and "List View"
            // for any other view type.
            TrackEvent(UserTrackingEvent.FileAttachmentFieldOpened, new Dictionary<string, object> {
                {"view" , (Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.FormView) ?"Form View" :"List View" },
                {"templateId",fieldValue.ParentForm.TemplateId },
                {"templateName",fieldValue.ParentForm.Template.Name },
                {"formId",fieldValue.ParentForm.Id },
                {"formName",fieldValue.ParentForm.Name },
                {"fieldId",fieldValue.FieldId },
                {"fieldName",fieldValue.Name }
            });
        }

        /// <summary>
        /// Expects a ViewCell as sender, so it must be wired to a cell's binding-context event; any
        /// other sender makes the cast throw. Clearing ContextActions first means a cell whose
        /// context changes again does not gain a second Delete item.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            if (fieldValue.FieldState == FieldStates.Enabled) {
                var viewCell = (ViewCell) sender;
                var attachment = viewCell.BindingContext as FileAttachment;
                viewCell.ContextActions.Clear();
                // A null context, or one that is not a FileAttachment, leaves the cell with no
                // context actions.
                if(attachment != null)
                {
                    var removeFileContextButton = new MenuItem();
                    removeFileContextButton.Clicked += removeFileButton_Clicked;
                    removeFileContextButton.Text = "Delete";
                    removeFileContextButton.IsDestructive = true;
                    // Carries the attachment to removeFileButton_Clicked, which casts
                    // CommandParameter back to FileAttachment.
                    removeFileContextButton.CommandParameter = attachment;
                    viewCell.ContextActions.Add(removeFileContextButton);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the field value holds this page's
            // handler only while the page is showing.
            fieldValue.PropertyChanged += FieldValueViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            fieldValue.PropertyChanged -= FieldValueViewModel_PropertyChanged;
        }

        void FieldValueViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Value" changes reload the list; every other property name is ignored.
            if (e.PropertyName == "Value")
            {
                // The event can follow work done on a worker thread, such as OnSelectFile or
                // RemoveFileAttachment, so the ItemsSource assignment is marshalled to the UI
                // thread.
                Threads.InvokeToUIThread(() => UpdateList());
            }
        }


        private void UpdateList()
        {
            // Replaces the whole ItemsSource with a fresh result instead of editing the shown list
            // in place.
            fileAttachmentsView.ItemsSource = fieldValue.GetFileAttachmentValue();
        }   

        async void addFileButton_Clicked(object sender, EventArgs e)
        {
            // Other platforms go straight to the general file picker; only iOS first asks whether
            // to pick from the photo library or from files.
            var filePickerType = FileManager.FilePickerType.File;
            if (Device.RuntimePlatform == "iOS")
            {
                var actionSheetResponse = await DisplayActionSheet(JargonManager.FILE_ATTACHMENTS_CHOOSE, JargonManager.FILE_ATTACHMENTS_CANCEL, null,
                    JargonManager.FILE_ATTACHMENTS_PHOTO_LIBRARY, JargonManager.FILE_ATTACHMENTS_FILES);
                // The chosen button's localized title decides the picker: the photo library gives
                // Image, files gives File, and Cancel or a dismissed sheet (null) ends the
                // handler.
                if (actionSheetResponse == JargonManager.FILE_ATTACHMENTS_PHOTO_LIBRARY)
                {
                    filePickerType = FileManager.FilePickerType.Image;
                }
                else if (actionSheetResponse == JargonManager.FILE_ATTACHMENTS_FILES)
                {
                    filePickerType = FileManager.FilePickerType.File;
                }
                else
                {
                    // User canceled on the action sheet
                    return;
                }
            }

            // A null selectedFile means nothing was picked, and nothing happens.
            Threads.InvokeToWorkerThread(async () =>
            {
                var selectedFile = await Services.Get<FileManager>()
                                           .GetFileFromPlatformFilePicker(filePickerType);
                // PERF: force not to run on the main thread
                if (selectedFile != null)
                {
                    // The list is not reloaded here; it refreshes only if the field value then
                    // raises a "Value" change.
                    FileAttachmentHelper.OnSelectFile(fieldValue, selectedFile);
                }
            });
        }

        void removeFileButton_Clicked(object sender, EventArgs e)
        {
            // The sender must be the Delete MenuItem built in OnBindingContextChanged, whose
            // CommandParameter holds the attachment.
            var attachment = (FileAttachment)((MenuItem)sender).CommandParameter;
            Threads.InvokeToWorkerThread(async () =>
            {
                await fieldValue.RemoveFileAttachment(attachment);
                // Sent only after RemoveFileAttachment completes without throwing; a failed
                // removal sends no event.
                TrackEvent(UserTrackingEvent.AttachmentRemoved, new Dictionary<string, object> {
                        {"view" , (Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.FormView) ?"Form View" :"List View" },
                        {"templateId",fieldValue.ParentForm.TemplateId },
                        {"templateName",fieldValue.ParentForm.Template.Name },
                        {"formId",fieldValue.ParentForm.Id },
                        {"formName",fieldValue.ParentForm.Name },
                        {"fieldId",fieldValue.FieldId },
                        {"fieldName",fieldValue.Name },
                        {"fileName",attachment.Name },
                        {"fileType",attachment.Type },
                        {"fileSize",attachment.Size }
                    });
            });
        }

        void fileAttachmentsView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var attachment = (FileAttachment)e.Item;
            // The indicator is turned on at once on the UI thread. It is turned off either after
            // the launch attempt or in the catch below.
            LoadingIndicator.IsEnabled = true;
            LoadingIndicator.IsVisible = true;
            LoadingIndicator.IsRunning = true;

            Threads.InvokeToWorkerThread(async () =>
            {
                try
                {
                    // The extension is taken from the attachment's name. For example, "report.pdf"
                    // gives ".pdf", and a name with no dot gives an empty string.
                    var fileName = await Services.Get<FileManager>().GetOrDownloadFileLocation(attachment.FileId, Path.GetExtension(attachment.Name));
                    // Resolves the returned file name to a full path inside GfDirectory.Files,
                    // which the launcher then opens.
                    var localFileFullPath = await Services.Get<FileManager>()
                                                    .GetFullFilePath(fileName, GfDirectory.Files);
                    // Opening the file and hiding the indicator must run on the UI thread. The
                    // indicator is hidden only after OpenAsync returns, so a launch that throws
                    // is caught inside this block, which shows the alert and then hides it.
                    Threads.InvokeToUIThread(async () =>
                    {
                        try
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(localFileFullPath)
                            });
                        }
                        catch (Exception openEx)
                        {
                            Logger.LogExceptionIfConnected(openEx);
                            var openAlert = EncapsulatedSingleton<Client.Core.ServiceAccessLayer.Alert>.SingletonInstance;
                            openAlert.Show(
                                JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE,
                                JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG,
                                JargonManager.BUTTON_OK);
                        }
                        LoadingIndicator.IsEnabled = false;
                        LoadingIndicator.IsVisible = false;
                        LoadingIndicator.IsRunning = false;
                    });

                    // Because the UI-thread lambda yields at its await, this event does not wait
                    // for the launch result. It can be sent even when opening fails and the alert
                    // is shown.
                    TrackEvent(UserTrackingEvent.AttachmentAccessed, new Dictionary<string, object> {
                        {"view" , (Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.FormView) ?"Form View" :"List View" },
                        {"templateId",fieldValue.ParentForm.TemplateId },
                        {"templateName",fieldValue.ParentForm.Template.Name },
                        {"formId",fieldValue.ParentForm.Id },
                        {"formName",fieldValue.ParentForm.Name },
                        {"fieldId",fieldValue.FieldId },
                        {"fieldName",fieldValue.Name },
                        {"fileName",attachment.Name },
                        {"fileType",attachment.Type },
                        {"fileSize",attachment.Size }
                    });

                }
                catch (Exception ex)
                {
                    // Covers failures in locating or downloading the file before any launch is
                    // attempted. It hides the indicator and shows the same alert as a failed
                    // launch.
                    Logger.LogExceptionIfConnected(ex);
                    Threads.InvokeToUIThread(() => {
                        LoadingIndicator.IsEnabled = false;
                        LoadingIndicator.IsVisible = false;
                        LoadingIndicator.IsRunning = false;

                        var alert = EncapsulatedSingleton<Client.Core.ServiceAccessLayer.Alert>.SingletonInstance;
                        alert.Show(
                            JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE,
                            JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG,
                            JargonManager.BUTTON_OK);
                    });
                }
            });
        }
    }
}
