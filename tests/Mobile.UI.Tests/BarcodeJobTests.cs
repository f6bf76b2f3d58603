using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZXing;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A barcode field: tapping it opens the scanner on the device's camera, and a code the camera
    /// sees goes into the scanner's text box and, with Done, into the field.
    /// </summary>
    public class BarcodeJobTests : IDisposable
    {
        const string Field = ".page svg svg[x=\"300\"][y=\"392\"]";
        readonly AppDevice device = new();
        readonly string camera = Path.Combine(Path.GetTempPath(), "barcode-camera.y4m");

        [Fact]
        public async Task ACodeBeforeTheCameraIsScannedIntoTheField()
        {
            // The camera sees a Code 128 barcode: one raw YUV 4:2:0 frame, black or white, with neutral colour.
            var code = new MultiFormatWriter().encode("PUMP-7-OK", BarcodeFormat.CODE_128, 640, 480);
            var luma = Enumerable.Range(0, 640 * 480).Select(i => code[i % 640, i / 640] ? (byte)0 : (byte)255);
            File.WriteAllBytes(camera, [.. Encoding.ASCII.GetBytes("YUV4MPEG2 W640 H480 F1:1 Ip A1:1 C420jpeg\nFRAME\n"), .. luma, .. Enumerable.Repeat((byte)128, 640 * 240)]);
            device.CameraCapture = camera;
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await device.App.ClickAsync(Field);
            await device.WaitForAsync("document.querySelector('.barcode-modal input')?.value === 'PUMP-7-OK'", "the scanned code");
            await device.App.ClickAsync(".barcode-modal button.primary");
            await device.WaitForAsync($"document.querySelector('{Field}').textContent.includes('PUMP-7-OK')", "the code on the field");
        }

        public void Dispose()
        {
            device.Dispose();
            File.Delete(camera);
        }
    }
}
