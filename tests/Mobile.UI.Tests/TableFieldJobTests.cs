using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// The table field as a user fills it: a new form of the seeded template lays out the table's
    /// cells in form view; a cell entered there is the first row in list view, where a second row
    /// is added and entered; the form opened again from the recent forms holds both rows.
    /// </summary>
    public class TableFieldJobTests : IDisposable
    {
        // The seed places only the table (3 rows of 2 columns) right of the page's first third.
        const string TableCells = "[...document.querySelectorAll('.page input')].filter(x => parseFloat(x.style.left) > parseFloat(x.closest('.page').style.width) / 3)";
        readonly AppDevice device = new();

        [Fact]
        public async Task CellsEnteredInFormViewAndInAnAddedListViewRowAreSaved()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            await device.WaitForAsync(TableCells + ".length === 6", "the table's cells in form view", 60);
            await EnterAsync(TableCells + "[0]", "Bolt");

            await device.App.ClickAsync("footer img[src$=\"formEditor_listview.svg\"]");
            await device.WaitForAsync("document.querySelectorAll('.table-row').length === 1 && document.querySelector('.table-row').innerText.includes('Bolt')", "the first row in list view");
            await device.App.EvaluateAsync("document.querySelector('.add-row').click()");
            await device.WaitForAsync("document.querySelectorAll('.table-row')[1]?.querySelector('.table-cell input') != null", "the added row's cells");
            await EnterAsync("document.querySelectorAll('.table-row')[1].querySelector('.table-cell input')", "Nut");

            // Back (Escape) straight after typing leaves the form with the typed cell; the recent forms open it again, in list view as last used.
            await device.BackAsync();
            await device.WaitForAsync("!location.pathname.startsWith('/formeditor')", "the form to close");
            await device.App.SendAsync("Page.navigate", new JsonObject { ["url"] = await device.App.EvaluateAsync("location.origin") + "/recents" });
            await device.WaitForAsync("!!document.querySelector('.forms .item')", "the form in the recent forms");
            await device.App.ClickAsync(".forms .item");
            await device.WaitForAsync("[...document.querySelectorAll('.table-row-header')].map(x => x.querySelector('.preview-values').innerText).join() === 'Bolt,Nut'", "the saved rows", 60);
        }

        async Task EnterAsync(string input, string text)
        {
            await device.App.EvaluateAsync(input + ".focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = text });
        }

        public void Dispose() => device.Dispose();
    }
}
