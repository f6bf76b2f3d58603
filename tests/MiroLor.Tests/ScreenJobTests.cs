using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MiroLor.Tests
{
    /// <summary>
    /// The screens around the form list as alice reaches them on the Android host: the template picker,
    /// share and settings.
    /// </summary>
    public class ScreenJobTests : IDisposable
    {
        readonly AndroidDevice device = new();

        [Fact]
        public async Task PickingTheTemplateInItsFolderStartsAForm()
        {
            await SignInAsync();
            await StartFormAsync();
        }

        [Fact]
        public async Task ShareGivesThePdfOfTheForm()
        {
            device.SeededForm = "Main Street inspection";
            device.SeededValue = "Ann Surveyor";
            await SignInAsync();
            await device.ScreenAsync("\"Main Street inspection\"");
            device.Send("tap list_form_item_action_container");
            await device.ScreenAsync("-- dialog BottomSheet");
            device.Send("tap Share");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormShareActivity", "PagesToPrint");
            device.Send("type PagesToPrint 1");
            device.Send("menu shareButton");
            var shared = Regex.Match(await device.ScreenAsync("-- shared application/pdf"), "-- shared application/pdf (.*)").Groups[1].Value.Trim();
            var text = Process.Start(new ProcessStartInfo("pdftotext", $"\"{shared}\" -") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
            Assert.Contains("Ann Surveyor", text);
        }

        [Fact]
        public async Task SettingsLogOutReturnsToTheFirstScreen()
        {
            await SignInAsync();
            device.Send("menu home");
            await device.ScreenAsync("navigation_drawer");
            device.Send("menu navigation_item_settings");
            await device.ScreenAsync("== MiroLor.UI.Activities.SettingsActivity", "FirstNameEditText");
            device.Send("tap settingsLogoutButton");
            await device.ScreenAsync("loginButton Button");
        }

        async Task SignInAsync(params string[] hostSettings)
        {
            await device.StartAsync(hostSettings, "loginButton Button");
            device.Send("tap loginButton");
            await device.ScreenAsync("-- browser http://127.0.0.1:5080/connect/authorize");
            device.Send("signin alice@example.test alice-pass");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "create_form_fab");
        }

        /// <summary>From the form list, the new-form button; on its first way there a new device shows the upgrade screen.</summary>
        async Task OpenTemplatesAsync()
        {
            device.Send("tap create_form_fab");
            await device.ScreenAsync("== MiroLor.UI.Activities.UpgradeActivity", "upgradeNotNowButton");
            device.Send("tap upgradeNotNowButton");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity");
            device.Send("tap create_form_fab");
            await device.ScreenAsync("== MiroLor.UI.Activities.SelectTemplateActivity", "Examples");
        }

        /// <summary>From the form list: the new-form button, the template's folder, the template.</summary>
        async Task StartFormAsync()
        {
            await OpenTemplatesAsync();
            device.Send("tap Examples");
            await device.ScreenAsync("templateName TextView \"Site inspection\"");
            device.Send("tap Site inspection");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
        }

        public void Dispose() => device.Dispose();
    }
}
