using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// The form editor's two views: a form of the seeded template, which has pages and a data
    /// layout, opens in form view; the footer's list button shows the data layout's tab with the
    /// fields, a value entered there is in form view when the user switches back.
    /// </summary>
    public class ListViewJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task FooterSwitchesToTheListViewAndBackWithTheEnteredValue()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            await device.WaitForAsync("document.querySelectorAll('.page input').length > 0", "the form view", 60);

            await device.App.ClickAsync("footer img[src$=\"formEditor_listview.svg\"]");
            await device.WaitForAsync("document.querySelector('main').innerText.startsWith('Inspection') && document.querySelector('.position-view .field-name')?.innerText === 'Inspector'", "the list view's tab and first field");
            await device.App.EvaluateAsync("document.querySelector('.position-view input').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Alice" });
            await device.App.EvaluateAsync("document.activeElement.blur()");

            await device.App.ClickAsync("footer img[src$=\"formEditor_formview.svg\"]");
            await device.WaitForAsync("[...document.querySelectorAll('.page input')].some(x => x.value === 'Alice')", "the value in form view");
        }

        public void Dispose() => device.Dispose();
    }
}
