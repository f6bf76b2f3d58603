using System;
using System.Threading.Tasks;

namespace MiroLor.Tests
{
    /// <summary>
    /// Filling in a form on the Android host: a new form of the seed's template "Site inspection"
    /// (started by its link, as the template list does), its fields tapped on the drawn page and
    /// typed into, then completed. Page 1 is 612 points wide, drawn 412 pixels wide, so a point
    /// of the template is 412/612 of a pixel; the toolbar takes no height on the host.
    /// </summary>
    public class FormEditorJobTests : IDisposable
    {
        const string Inspector = "touch 149 89";
        const string Count = "touch 116 196";

        readonly AndroidDevice device = new();

        [Fact]
        public async Task AFilledInFormIsCompletedAndThenOffersReopen()
        {
            await OpenNewFormAsync();
            // The page's picture and fields come in off the main thread once the page is on screen.
            await Task.Delay(TimeSpan.FromSeconds(5));
            device.Send(Inspector);
            device.Send("type focused Ada Lovelace");
            await device.ScreenAsync("TextMegaViewHelperEditText \"Ada Lovelace\"");
            device.Send(Count);
            device.Send("type focused 7");
            device.Send(Inspector);
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Reopen\"");
        }

        [Fact]
        public async Task CompletingWithTheRequiredInspectorEmptyListsItAndLeavesTheFormOpen()
        {
            await OpenNewFormAsync();
            device.Send("tap CompleteSwitch");
            var screen = await device.ScreenAsync("-- dialog", "Fill in these required fields", "Inspector");
            Assert.Contains("CompleteSwitch TextView \"Complete\"", screen);
        }

        async Task OpenNewFormAsync()
        {
            await device.StartAsync("MiroLor.UI.Activities.LoginActivity");
            device.Send("tap loginButton");
            await device.ScreenAsync("-- browser http://127.0.0.1:5080/connect/authorize");
            device.Send("signin alice@example.test alice-pass");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity");
            device.Send("open formsapp://template?id=44444444-0000-0000-0000-000000000001");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity", "CompleteSwitch TextView \"Complete\"");
        }

        public void Dispose() => device.Dispose();
    }
}
