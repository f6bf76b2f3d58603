using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A form's calculations in the form view: the seed's Total is =[Count]*[Price] and follows
    /// either number; the Notes box shows while Count is below 100 (its position's Visible formula).
    /// </summary>
    public class CalculationJobTests : IDisposable
    {
        const string Count = ".page input[style^=\"left:72px;top:280px;\"]";
        const string Price = ".page input[style^=\"left:72px;top:772px;\"]";
        const string Total = "document.querySelector('.page input[style^=\"left:176px;top:772px;\"]').value";
        const string NotesShown = "!!document.querySelector('.page textarea[style^=\"left:72px;top:308px;\"]')";
        readonly AppDevice device = new();

        [Fact]
        public async Task TotalFollowsCountAndPriceAndNotesHideForALargeCount()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await EnterAsync(Count, "3");
            await EnterAsync(Price, "4");
            await device.WaitForAsync(Total + " === '12'", "the total of 3 × 4");
            await EnterAsync(Price, "5");
            await device.WaitForAsync(Total + " === '15'", "the total to follow the price");
            Assert.Equal("true", await device.App.EvaluateAsync(NotesShown));

            await EnterAsync(Count, "100");
            await device.WaitForAsync("!" + NotesShown + " && " + Total + " === '500'", "the notes to hide");
            await EnterAsync(Count, "2");
            await device.WaitForAsync(NotesShown, "the notes to show again");
        }

        /// <summary>Types the text over the input's value and leaves the field.</summary>
        async Task EnterAsync(string input, string text)
        {
            await device.App.EvaluateAsync($"document.querySelector('{input}').focus(); document.querySelector('{input}').select()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = text });
            await device.App.EvaluateAsync("document.activeElement.blur()");
        }

        public void Dispose() => device.Dispose();
    }
}
