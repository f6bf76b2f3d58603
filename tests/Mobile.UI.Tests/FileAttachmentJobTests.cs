using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A file attachment field: the platform's file picker hands in the file the host setting
    /// PickedFile names; the file is listed in the field's dialog, opens from there in a new tab
    /// (MAUI's launcher, the host's), and is counted on the field.
    /// </summary>
    public class FileAttachmentJobTests : IDisposable
    {
        readonly AppDevice device = new();
        readonly string file = Path.Combine(Path.GetTempPath(), "inspection-notes.txt");

        [Fact]
        public async Task AFilePickedIsListedAndCountedOnTheField()
        {
            File.WriteAllText(file, "pump 7 checked");
            await device.StartAsync("--MauiBrowserHost:PickedFile", file);
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await device.App.ClickAsync(".page svg svg[x=\"72\"][y=\"746\"]");
            await device.WaitForAsync("!!document.querySelector('.modal .header button')", "the field's dialog");
            await device.App.ClickAsync(".modal .header button");
            await device.WaitForAsync("document.querySelector('.fileattachment-modal').innerText.includes('inspection-notes.txt')", "the picked file in the list");
            await device.App.ClickAsync(".fileattachment-modal .file-item button");
            using (var http = new HttpClient())
            {
                Assert.Equal("pump 7 checked", await http.GetStringAsync(await device.WaitForTabAsync("/shared/1/")));
            }
            await device.App.ClickAsync(".modal .footer button");
            await device.WaitForAsync("document.querySelector('.page svg svg[x=\"72\"][y=\"746\"]').textContent.includes('1 Attachment')", "the field to count the file");
        }

        public void Dispose()
        {
            device.Dispose();
            File.Delete(file);
        }
    }
}
