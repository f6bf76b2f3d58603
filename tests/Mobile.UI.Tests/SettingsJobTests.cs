using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Settings, from the footer after the tour: the sync tab shows the last sync, and log out
    /// leads back to the welcome screen.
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
            await device.WaitForAsync("location.pathname === '/forms' && !!document.querySelector('.footer-nav-item')", "the form list");

            // The footer runs past the window's width here, so its last item is pressed by script.
            await device.App.EvaluateAsync("document.querySelector('.footer-nav-item:last-child').click()");
            await device.WaitForAsync("location.pathname === '/settings' && !!document.querySelector('.status-dot') && document.querySelector('.status-title').innerText !== ''"
                + " && / \\d{1,2}:\\d{2}/.test(document.querySelector('.mud-tabs-panels').innerText)", "the sync tab with the last sync");

            await device.App.ClickAsync(".mud-appbar button.mud-button");
            await device.WaitForAsync("location.pathname === '/login' && !!document.querySelector('.login-button')", "the welcome screen");
        }

        public void Dispose() => device.Dispose();
    }
}
