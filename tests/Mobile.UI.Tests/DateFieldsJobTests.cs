using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Date, time and date-time fields without a format of their own show their value in the
    /// device's short patterns (the host and this test share the machine's culture).
    /// </summary>
    public class DateFieldsJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task DateTimeAndDateTimeFieldsShowTheChosenValueInTheDevicesFormat()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            // Day, Clock and When in the seed's template; each editor opens on today or now.
            var values = new string[3];
            for (var i = 0; i < 3; i++)
            {
                var y = 392 + 28 * i;
                var field = $"svg[x=\"72\"][y=\"{y}\"]";
                await device.WaitForAsync($"!!document.querySelector('{field}')", "the field at " + y);
                await device.App.ClickAsync(field);
                await device.WaitForAsync("!!document.querySelector('.modal .footer')", "the editor of the field at " + y);
                await device.App.ClickAsync(".modal .footer button:last-of-type");
                await device.WaitForAsync($"document.querySelector('{field}').textContent.trim() !== '' && !document.querySelector('.modal')", "the value of the field at " + y);
                values[i] = await device.App.EvaluateAsync($"document.querySelector('{field}').textContent.trim()");
            }
            var today = DateTime.Now.ToString("d");
            Assert.Equal(today, values[0]);
            Assert.True(DateTime.TryParseExact(values[1], "t", null, DateTimeStyles.None, out _), values[1]);
            Assert.StartsWith(today + " ", values[2]);
            Assert.True(DateTime.TryParseExact(values[2].Substring(today.Length + 1), "t", null, DateTimeStyles.None, out _), values[2]);
        }

        public void Dispose() => device.Dispose();
    }
}
