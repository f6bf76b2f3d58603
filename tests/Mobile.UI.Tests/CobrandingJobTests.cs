using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Cobranding: the login sync keeps the client's branding image (the seed's BrandingImageUrl,
    /// served by the server stand-in), and the app, started again signed in, shows it before the
    /// landing page.
    /// </summary>
    public class CobrandingJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task SignedInAppStartsOnTheClientsBrandingImageThenGoesOn()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.RestartAppAsync();
            await device.WaitForAsync("location.pathname === '/cobranding' && document.querySelector('.cobranding img')?.naturalWidth === 360", "the branding image");
            await device.WaitForAsync("location.pathname === '/gettingstarted'", "the landing page after the branding");
        }

        public void Dispose() => device.Dispose();
    }
}
