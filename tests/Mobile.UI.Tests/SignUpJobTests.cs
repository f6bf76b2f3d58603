using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A new user's start: the welcome screen's START YOUR FREE ACCOUNT opens the sign-in service's
    /// sign-up form, and the new account's first log-in leads to the new-signup tour.
    /// </summary>
    public class SignUpJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task SignUpFromTheWelcomeScreenLeadsToTheNewSignupTourAndOnToTheTour()
        {
            await device.StartAsync();
            await device.SignUpAsync("nora@example.test", "nora-pass");

            // The button on shows once "I have watched the video" is ticked, and leads to the tour.
            await device.WaitForAsync("!!document.querySelector('.newsignup-checkbox input') && !document.querySelector('.new-signup-button')", "the new-signup tour's check box");
            await device.App.EvaluateAsync("document.querySelector('.newsignup-checkbox input').click()");
            await device.App.ClickAsync(".new-signup-button");
            await device.WaitForAsync("location.pathname === '/tour' && !!document.querySelector('.tour .glide__bullet')", "the tour");
        }

        public void Dispose() => device.Dispose();
    }
}
