using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A checkbox group in the form view: each item is a box of its own on the page (the seed's
    /// group "Options" has items A, B, C side by side at y 364); a tap checks that item.
    /// </summary>
    public class CheckBoxGroupJobTests : IDisposable
    {
        const string ItemB = ".page svg svg[x=\"100\"][y=\"364\"]";
        readonly AppDevice device = new();

        [Fact]
        public async Task TappingAnItemOfTheGroupChecksIt()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await device.App.ClickAsync(ItemB);
            // A checked box draws its mark (a drawing, not text) over its background.
            await device.WaitForAsync($"!!document.querySelector('{ItemB} g svg') && !document.querySelector('{ItemB} text')", "item B to be checked");
        }

        public void Dispose() => device.Dispose();
    }
}
