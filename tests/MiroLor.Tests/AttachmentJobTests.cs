using System;
using System.IO;
using System.Threading.Tasks;

namespace MiroLor.Tests
{
    /// <summary>
    /// A form's attachments as alice reaches them on the Android host, from the form's details: one added from the file
    /// picker, renamed and deleted.
    /// </summary>
    public class AttachmentJobTests : IDisposable
    {
        readonly AndroidDevice device = new();

        [Fact]
        public async Task AnAttachmentIsAddedRenamedAndDeleted()
        {
            var picked = Path.Combine(device.Home, "wall.txt");
            File.WriteAllText(picked, "north wall");
            device.SeededForm = "Main Street inspection";
            await device.SignInAsync("--AndroidHost:PickedFile", picked);
            await device.ScreenAsync("\"Main Street inspection\"");
            await device.FormActionAsync("Details and history", "formDetailsAttachmentsButton");
            device.Send("tap formDetailsAttachmentsButton");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormAttachmentsActivity", "This form has no attachments.");
            device.Send("menu FormAttachments_AddButton");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormAttachmentInfoActivity", "file_name TextView \"wall.txt\"");

            // The new name is typed and the screen closed while its box is still open.
            device.Send("tap file_name");
            device.Send("type file_name_edit North wall.txt");
            device.Send("back");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormAttachmentsActivity", "Text1 TextView \"North wall.txt\"");
            device.Send("tap North wall.txt");
            await device.ScreenAsync("file_name TextView \"North wall.txt\"");
            device.Send("menu delete_form_attachmnet");
            await device.ScreenAsync("-- dialog AlertDialog \"Delete attachment?\"");
            device.Send("tap positive");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormAttachmentsActivity", "This form has no attachments.");
        }

        public void Dispose() => device.Dispose();
    }
}
