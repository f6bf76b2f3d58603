/*
 * Renders the attachments of one form field as a Blazor list, hand-building the render tree with
 * MudBlazor buttons and a loading overlay. It shows the allowed file count and accepted types,
 * then one row per attachment with its name, readable size, a download button and, while the field
 * is enabled, a delete button. Button clicks go to worker threads that call the injected managers
 * and then log a tracking event. The downloadingFile flag links the download work to the overlay;
 * only UI-thread callbacks clear it and re-render.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.Editors.FileAttachment;

public class FileAttachmentList : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component renders.
    /// </summary>
    const string ScopeAttribute = "b-8btofia57k";
    const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
    const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] FileManager fileManager { get; set; }
    [Inject] FormManager formManager { get; set; }
    [Inject] UserTrackingManager userTrackingManager { get; set; }
    [Parameter] public FieldView FieldView { set; get; }
    [Parameter] public List<DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment> FileAttachments { set; get; }

    bool downloadingFile = false;

    /// <summary>
    /// Falls back to 10 when the field sets no maximum file count.
    /// </summary>
    int maxFileCount => FieldView.FieldValueViewModel.Field.MaxFileCount ?? 10;

    /// <summary>
    /// Sequence numbers are fixed per source position, so each loop pass reuses 15 to 30 for its
    /// row rather than counting up.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var allowedFileTypes = FieldView.FieldValueViewModel.Field.AllowedFileTypes;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fileattachment-list");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "file-types");
        builder.AddAttribute(5, ScopeAttribute);
        // The first block shows the maximum file count; the accepted types follow in the next
        // block.
        builder.AddContent(6, string.Format(JargonManager.FILE_ATTACHMENTS_MAX_FILES_ALLOWED, maxFileCount));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "max-files");
        builder.AddAttribute(10, ScopeAttribute);
        // A comma list such as "pdf,docx" is shown as "pdf, docx"; a null or empty value shows the
        // all-types text instead.
        builder.AddContent(11, string.Format(JargonManager.FILE_ATTACHMENTS_FILE_TYPES_ACCEPTED,
            string.IsNullOrEmpty(allowedFileTypes) ? JargonManager.FILE_ATTACHMENTS_ALL_FILE_TYPES : string.Join(", ", allowedFileTypes.Split(','))));
        builder.CloseElement();

        // With a null list, no file-list container is rendered, but the count and type text and
        // the overlay still are.
        if (FileAttachments != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "file-list");
            builder.AddAttribute(14, ScopeAttribute);

            foreach (var fileAttachment in FileAttachments)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "file-item");
                builder.AddAttribute(17, ScopeAttribute);

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "file-name-wrapper");
                builder.AddAttribute(20, ScopeAttribute);

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "file-name");
                builder.AddAttribute(23, ScopeAttribute);
                builder.AddContent(24, fileAttachment.Name);
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                        ");

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "file-size");
                builder.AddAttribute(28, ScopeAttribute);
                builder.AddContent(29, GetFileSizeDisplay(fileAttachment.Size));
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(30, "\r\n                    ");

                builder.OpenComponent<MudIconButton>(31);
                builder.AddComponentParameter(32, nameof(MudIconButton.Icon), DownloadIcon);
                // The lambda captures this pass's loop variable, so each button acts on its own
                // attachment.
                builder.AddComponentParameter(33, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Download_Clicked(fileAttachment)));
                builder.CloseComponent();

                // The delete button is left out unless the field state is Enabled, so disabled
                // fields can only be downloaded from.
                if (FieldView.FieldValueViewModel.FieldState == FieldStates.Enabled)
                {
                    builder.OpenComponent<MudIconButton>(34);
                    builder.AddComponentParameter(35, nameof(MudIconButton.Icon), DeleteIcon);
                    builder.AddComponentParameter(36, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete_Clicked(fileAttachment)));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenComponent<MudOverlay>(37);
        builder.AddComponentParameter(38, nameof(MudOverlay.LightBackground), true);
        builder.AddComponentParameter(39, nameof(MudOverlay.Absolute), true);
        // The overlay shows while downloadingFile is true; VisibleChanged writes any change the
        // overlay makes back into the flag.
        builder.AddComponentParameter(40, nameof(MudOverlay.Visible), downloadingFile);
        builder.AddComponentParameter(41, nameof(MudOverlay.VisibleChanged), EventCallback.Factory.Create<bool>(this, value => { downloadingFile = value; }));
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<MudProgressCircular>(43);
            childBuilder.AddComponentParameter(44, nameof(MudProgressCircular.Color), Color.Primary);
            childBuilder.AddComponentParameter(45, nameof(MudProgressCircular.Indeterminate), true);
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Removal runs off the UI thread; the tracking event is sent only after the removal has been
    /// awaited, and only if it does not throw.
    /// </summary>
    void Delete_Clicked(DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment fileAttachment)
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.FieldValueViewModel.RemoveFileAttachment(fileAttachment);

            // The view is "List View" only for the ListView type; every other view type is
            // reported as "Form View".
            var properties = new Dictionary<string, object> {
                        { "view", formManager.CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        { "templateId", FieldView.FieldValueViewModel.ParentForm.TemplateId },
                        { "templateName", FieldView.FieldValueViewModel.ParentForm.Template.Name },
                        { "formId", FieldView.FieldValueViewModel.ParentForm.Id },
                        { "formName", FieldView.FieldValueViewModel.ParentForm.Name },
                        { "fieldId", FieldView.FieldValueViewModel.FieldId },
                        { "fieldName", FieldView.FieldValueViewModel.Name },
                        { "fileName", fileAttachment.Name },
                        { "fileType", fileAttachment.Type },
                        { "fileSize", fileAttachment.Size }
                    };
            userTrackingManager.TrackEvent(UserTrackingEvent.AttachmentRemoved, properties);
        });
    }

    void Download_Clicked(DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment fileAttachment)
    {
        // Set before the background work starts, so a re-render during the download shows the
        // overlay.
        downloadingFile = true;
        Threads.InvokeToWorkerThread(async () =>
        {
            // This outer try covers the download, the path lookup and the tracking call; a failure
            // while opening the file is caught by the inner handler instead.
            try
            {
                // The manager returns a file id, not a path, and the next call turns that id into
                // a full path under the Files directory.
                var fileId = await fileManager.GetOrDownloadFileLocation(fileAttachment.FileId, Path.GetExtension(fileAttachment.Name));                   // download or get from cache, returns fileId
                var localFileFullPath = await fileManager.GetFullFilePath(fileId, GfDirectory.Files); // get actual path of the file to open

                // Opening the file and changing component state are passed to the UI thread, since
                // the launcher and StateHasChanged run there.
                Threads.InvokeToUIThread(async () =>
                {
                    try
                    {
                        // Hands the local file to the platform launcher through MAUI, which opens
                        // it with whatever app the device chooses.
                        await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest
                        {
                            File = new Microsoft.Maui.Storage.ReadOnlyFile(localFileFullPath)
                        });
                    }
                    catch (Exception openEx)
                    {
                        Logger.LogExceptionIfConnected(openEx);
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE, JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG, JargonManager.BUTTON_OK);
                    }

                    // Runs whether or not the open succeeded, so the overlay is always hidden once
                    // this callback ends.
                    downloadingFile = false;
                    StateHasChanged();
                });

                var properties = new Dictionary<string, object> {
                            { "view", formManager.CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                            { "templateId", FieldView.FieldValueViewModel.ParentForm.TemplateId },
                            { "templateName", FieldView.FieldValueViewModel.ParentForm.Template.Name },
                            { "formId", FieldView.FieldValueViewModel.ParentForm.Id },
                            { "formName", FieldView.FieldValueViewModel.ParentForm.Name },
                            { "fieldId", FieldView.FieldValueViewModel.FieldId },
                            { "fieldName", FieldView.FieldValueViewModel.Name },
                            { "fileName", fileAttachment.Name },
                            { "fileType", fileAttachment.Type },
                            { "fileSize", fileAttachment.Size }
                        };
                // Reached as soon as the UI-thread work has been handed off, with the same
                // property set as the removal event.
                userTrackingManager.TrackEvent(UserTrackingEvent.AttachmentAccessed, properties);
            }
            catch (Exception ex)
            {
                Logger.LogExceptionIfConnected(ex);

                Threads.InvokeToUIThread(() =>
                {
                    // Clears the flag and re-renders before the alert is shown, so the spinner
                    // does not stay over the list.
                    downloadingFile = false;
                    StateHasChanged();

                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE, JargonManager.FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG, JargonManager.BUTTON_OK);
                });
            }
        });
    }

    /// <summary>
    /// Uses integer division, so values round down: 1536 gives "1 KB", 5,000,000 gives 5,000,000 /
    /// 1024 = 4882, then 4882 / 1024 = 4, so "4 MB".
    /// </summary>
    public static string GetFileSizeDisplay(int fileSize)
    {
        if (fileSize >= 1024 && fileSize < 1024 * 1024)
        {
            return (fileSize / 1024).ToString() + " KB";
        }
        else if (fileSize >= 1024 * 1024)
        {
            return (fileSize / 1024 / 1024).ToString() + " MB";
        }
        // Reached for sizes below 1024, zero and negative values included, such as "1023 B".
        return fileSize.ToString() + " B";
    }
}
