using System;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// An audio field: the dialog records from the device's microphone until stopped, and Done
    /// puts the recording on the field.
    /// </summary>
    public class AudioJobTests : IDisposable
    {
        const string Field = ".page svg svg[x=\"300\"][y=\"364\"]";
        readonly AppDevice device = new();

        [Fact]
        public async Task ARecordingIsPutOnTheField()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await device.App.ClickAsync(Field);
            await device.WaitForAsync("!!document.querySelector('.audio-modal .primary-button')", "the record button");
            await device.App.ClickAsync(".audio-modal .primary-button");
            await device.WaitForAsync("!!document.querySelector('.audio-modal .recording-message')", "the recording to start");
            await device.WaitForAsync("document.querySelector('.audio-modal .time-display').innerText.startsWith('0:02')", "two seconds recorded");
            await device.App.ClickAsync(".audio-modal .primary-button");
            await device.WaitForAsync("!!document.querySelector('.audio-modal .file-row span')", "the recording's name");
            // The device is new: its downloads hold no folder of the app yet.
            await device.App.ClickAsync(".audio-modal .download");
            await device.WaitForTabAsync("/shared/");
            await device.App.ClickAsync(".modal .footer button:last-child");
            await device.WaitForAsync($"/0:0[2-9] - DrabeRiaAudio_/.test(document.querySelector('{Field}').textContent)", "the recording and its length on the field");
        }

        public void Dispose() => device.Dispose();
    }
}
