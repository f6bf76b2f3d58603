using System;
using System.Threading.Tasks;

// The devices share the server stand-in's port, where the app's settings point: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mobile.UI.Tests
{
    /// <summary>
    /// The program's start as a user sees it: MauiProgram.CreateMauiApp in its host
    /// (stubs/MauiBrowserHost) shows Main in headless Chromium, against the server stand-in
    /// (stubs/ServerStub) at 127.0.0.1:5080, where the app's settings point.
    /// </summary>
    public class StartJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task FirstScreenShowsMainAndSignInWithLoginSyncGoesOnToTheTour()
        {
            await device.StartAsync();
            await device.WaitForAsync("document.querySelector('.login-button').innerText === 'Log in'", "the log-in button in words");
            await device.SignInAsync();
        }

        public void Dispose() => device.Dispose();
    }
}
