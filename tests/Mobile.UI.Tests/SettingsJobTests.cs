using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Settings, from the footer after the tour: the sync tab shows the last sync, and log out
    /// leads back to the welcome screen; the next user to sign in finds no search left by the one
    /// before, and no "No activity yet" card above forms.
    /// </summary>
    public class SettingsJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task SyncTabShowsTheLastSyncAndLogOutLeadsToTheWelcomeScreen()
        {
            await device.StartAsync();
            await device.SignInAsync();
            // The tour's last step, with "don't practise" ticked, leads to the form list.
            await device.App.ClickAsync(".getting-started-button");
            await device.WaitForAsync("document.querySelectorAll('.glide__bullet').length === 4", "the tour");
            await device.App.EvaluateAsync("document.querySelector('.glide__bullet:nth-child(4)').click()");
            await device.WaitForAsync("!!document.querySelector('.formstep-checkbox input')", "the tour's last step");
            await device.App.EvaluateAsync("document.querySelector('.formstep-checkbox input').click()");
            await device.WaitForAsync("!!document.querySelector('.formstep-checkbox .mud-checkbox-true')", "\"don't practise\" ticked");
            await device.App.EvaluateAsync("document.querySelector('.formstep-button-container button').click()");
            await device.WaitForAsync("location.pathname === '/forms' && !!document.querySelector('.footer-nav-item') && !!document.querySelector('.empty-form-container')", "the form list, empty");

            // Alice transfers a new form to Bob (who then has a form and no recent template), then searches for the template.
            await device.OpenNewFormAsync();
            await device.App.ClickAsync(".actions-button");
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the form's actions");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-action-sheet button')].find(b => b.textContent === 'Transfer').click()");
            await device.WaitForAsync("(x => !!x && (x.click(), true))([...document.querySelectorAll('.item')].find(x => x.innerText.includes('Bob Baker')))", "Bob among the transfer targets");
            await device.WaitForAsync("(b => !!b && (b.click(), true))([...document.querySelectorAll('.host-dialog button')].find(b => /yes/i.test(b.textContent)))", "the transfer's confirmation");
            await device.WaitForAsync("document.querySelector('.mud-snackbar')?.innerText.includes('Bob Baker')", "the form transferred");
            await OpenAsync("/search");
            await device.WaitForAsync("(b => { if (!b.className.includes('filled')) b.click(); return b.className.includes('filled'); })(document.querySelectorAll('.toggle-wrapper button')[1])", "the templates tab");
            await device.App.EvaluateAsync("document.querySelector('.search-wrapper input').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "inspect" });
            await device.WaitForAsync("!!document.querySelector('.template-item')", "the template among the results");
            await OpenAsync("/forms");
            await device.WaitForAsync("!!document.querySelector('.footer-nav-item')", "the form list");

            // The footer runs past the window's width here, so its last item is pressed by script.
            await device.App.EvaluateAsync("document.querySelector('.footer-nav-item:last-child').click()");
            await device.WaitForAsync("location.pathname === '/settings' && !!document.querySelector('.status-dot') && document.querySelector('.status-title').innerText !== ''"
                + " && / \\d{1,2}:\\d{2}/.test(document.querySelector('.mud-tabs-panels').innerText)", "the sync tab with the last sync");

            await device.App.ClickAsync(".mud-appbar button.mud-button");
            await device.WaitForAsync("location.pathname === '/login' && !!document.querySelector('.login-button')", "the welcome screen");

            // Bob, signed in next, has the form but no recent template: no "No activity yet" above it; Alice's search is gone.
            await device.SignInAsync("bob@example.test", "bob-pass", "/forms");
            await device.WaitForAsync("!!document.querySelector('.forms .item') && !document.querySelector('.empty-form-container')", "Bob's form without the empty card");
            await OpenAsync("/search");
            await device.WaitForAsync("!!document.querySelector('.search-wrapper input')", "the search page");
            Assert.Equal("|0", await device.App.EvaluateAsync("document.querySelector('.search-wrapper input').value + '|' + document.querySelectorAll('.template-item, .form-item').length"));
        }

        async Task OpenAsync(string path) => await device.App.SendAsync("Page.navigate", new JsonObject { ["url"] = await device.App.EvaluateAsync("location.origin") + path });

        public void Dispose() => device.Dispose();
    }
}
