using System;
using System.Threading.Tasks;

// The devices share the server stand-in's port, where the app's settings point: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiroLor.Tests
{
    /// <summary>
    /// The app's start and sign-in as a user sees them on the Android host: the sign-in page opens
    /// in the device's browser, its answer comes back to the app as a link.
    /// </summary>
    public class SignInJobTests : IDisposable
    {
        readonly AndroidDevice device = new();

        [Fact]
        public async Task SignInAsAliceWithLoginSyncShowsTheSeededFormsInTheFormList()
        {
            device.SeededForm = "Main Street inspection";
            await OpenSignInPageAsync();
            device.Send("signin alice@example.test alice-pass");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "\"Main Street inspection\"");
            // The sync over, the drawer opened by the home button tells so at once.
            await device.LoggedAsync("End full sync");
            await Task.Delay(TimeSpan.FromSeconds(1));
            device.Send("menu home");
            Assert.Contains("syncStatusTitle TextView \"All files synced\"", await device.ScreenAsync("syncStatusTitle"));
        }

        [Fact]
        public async Task AWrongPasswordShowsTheSignInPagesError()
        {
            var first = await OpenSignInPageAsync();
            device.Send("signin alice@example.test wrong-pass");
            var screen = await device.ScreenAsync("Wrong user name or password.");
            Assert.StartsWith(first.Split('\n')[0], screen);
        }

        /// <summary>A new device's first screen, and its log-in button, which opens the sign-in page in the browser.</summary>
        async Task<string> OpenSignInPageAsync()
        {
            var first = await device.StartAsync("loginButton Button");
            device.Send("tap loginButton");
            await device.ScreenAsync("-- browser http://127.0.0.1:5080/connect/authorize");
            return first;
        }

        public void Dispose() => device.Dispose();
    }
}
