// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): the barcode detector of
// the app's web view (the Shape Detection API's BarcodeDetector), which this browser may not have.
using SkiaSharp;
using ZXing;

namespace MauiBrowserHost;

/// <summary>
/// Reads the barcodes in a camera frame the page posts (wwwroot/platform.js): the codes found,
/// each with its text and format, as BarcodeDetector.detect answers them.
/// </summary>
internal static class HostBarcodeDetector
{
    public static async Task<object[]> Detect(Stream frame)
    {
        using var image = new MemoryStream();
        await frame.CopyToAsync(image);
        using var bitmap = SKBitmap.Decode(image.ToArray()).Copy(SKColorType.Bgra8888);
        var result = new BarcodeReaderGeneric { Options = { TryHarder = true } }
            .Decode(new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
        return result == null ? [] : [new { rawValue = result.Text, format = result.BarcodeFormat.ToString() }];
    }
}
