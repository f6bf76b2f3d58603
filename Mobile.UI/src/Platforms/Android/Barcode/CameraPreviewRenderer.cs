using Android.Content;
using BarcodeQRCodeSDK;
using BarcodeQRCodeSDK.CustomerScannerView;
using Dynamsoft;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Mobile.UI.Pages.Barcode;
using SkiaSharp;

namespace Mobile.UI.Platforms.Android.Barcode;

/// <summary>
/// Draws a CameraPreview with the scanner's camera view and decodes each preview frame with the
/// licensed barcode reader, reporting what it finds to the CameraPreview.
/// </summary>
public class CameraPreviewRenderer : ViewRenderer<CameraPreview, ScannerView>
{
    private BarcodeQRCodeReader reader;

    public CameraPreviewRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
    {
        base.OnElementChanged(e);

        if (e.NewElement != null && Control == null)
        {
            // The reader needs the licence that DynamsoftBarcodeScanner set before the camera
            // page was shown.
            reader = BarcodeQRCodeReader.Create();
            SetNativeControl(new ScannerView(Context));
        }
    }

    /// <summary>
    /// Decodes one NV21 camera frame. A frame with no code reports a null result, so the page
    /// clears its outlines.
    /// </summary>
    public void OnPreviewFrame(byte[] frame, int width, int height)
    {
        var results = reader.DecodeBuffer(frame, width, height, width, ImagePixelFormat.IPF_NV21);
        BarcodeQrData[] data = results.Length == 0 ? null : results.Select(result => new BarcodeQrData
        {
            text = result.Text,
            format = result.Format,
            points = Enumerable.Range(0, 4).Select(i => new SKPoint(result.Points[2 * i], result.Points[2 * i + 1])).ToArray()
        }).ToArray();

        Element?.NotifyResultReady(data, width, height);
    }
}
