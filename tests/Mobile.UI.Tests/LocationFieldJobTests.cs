using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// The location field (FieldType.GPS, "Where" in the seed's template) takes the device's
    /// position: the host grants the app's permissions and reports the position it is set to.
    /// </summary>
    public class LocationFieldJobTests : IDisposable
    {
        const string Where = "svg[x=\"72\"][y=\"718\"]";
        readonly AppDevice device = new();

        [Fact]
        public async Task TheLocationFieldTakesTheDevicesPosition()
        {
            await device.StartAsync("--MauiBrowserHost:Latitude", "52.5163", "--MauiBrowserHost:Longitude", "13.3777");
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            await device.App.ClickAsync(Where);
            await device.WaitForAsync("document.querySelector('.location-modal')?.innerText.includes('52.5163')", "the position in the location editor");
            await device.App.ClickAsync(".modal .footer button:last-of-type");
            await device.WaitForAsync($"document.querySelector('{Where}').textContent.trim() === '{52.5163}, {13.3777}'", "the position in the field");
        }

        public void Dispose() => device.Dispose();
    }
}
