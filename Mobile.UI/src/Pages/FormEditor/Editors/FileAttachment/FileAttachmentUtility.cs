/*
 * Lets the user pick a file for a form field and passes the chosen file, with the field's value
 * view model, to the attachment helper. On iOS an action sheet first asks whether to browse the
 * photo library or files. Other platforms go straight to the general file picker. The picker call
 * and the hand-off run inside a delegate given to the worker-thread helper.
 */
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.Helpers;
using static Client.Core.ServiceAccessLayer.FileManager;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Mobile.UI.Pages.FormEditor.Editors.FileAttachment
{
    public class FileAttachmentUtility
    {
        public static async Task SelectFile(Client.Core.BusinessLayer.FormLayer.ViewModels.FieldView fieldView)
        {
            // Default used on every platform other than iOS, where the action sheet can replace
            // it.
            var filePickerType = FilePickerType.File;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var decision = await Application.Current.MainPage.DisplayActionSheet(JargonManager.FILE_ATTACHMENTS_CHOOSE,
                    JargonManager.FILE_ATTACHMENTS_CANCEL, null,
                    JargonManager.FILE_ATTACHMENTS_PHOTO_LIBRARY, JargonManager.FILE_ATTACHMENTS_FILES);

                if (decision == JargonManager.FILE_ATTACHMENTS_PHOTO_LIBRARY)
                    filePickerType = FilePickerType.Image;
                else if (decision == JargonManager.FILE_ATTACHMENTS_FILES)
                    filePickerType = FilePickerType.File;
                else
                    return;
            }
            
            Threads.InvokeToWorkerThread(async () =>
            {
                var fileFromPicker = await Services.Get<Client.Core.ServiceAccessLayer.FileManager>().GetFileFromPlatformFilePicker(filePickerType);

                // A null result skips the helper, so this code leaves the field value unchanged.
                if (fileFromPicker != null)
                    FileAttachmentHelper.OnSelectFile(fieldView.FieldValueViewModel, fileFromPicker);
            });
        }
    }
}
