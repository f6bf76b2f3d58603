using Microsoft.Maui.Controls;
using SkiaSharp;

namespace Mobile.UI.Pages.Barcode;

/// <summary>
/// The camera view of the barcode page; its platform renderer decodes the frames and reports
/// each result through ResultReady.
/// </summary>
public class CameraPreview : View
{
    public static readonly BindableProperty CameraProperty =
        BindableProperty.Create(nameof(Camera), typeof(CameraOptions), typeof(CameraPreview), CameraOptions.Rear);

    public static readonly BindableProperty ScanModeProperty =
        BindableProperty.Create(nameof(ScanMode), typeof(ScanOptions), typeof(CameraPreview), ScanOptions.Single);

    public CameraOptions Camera
    {
        get => (CameraOptions)GetValue(CameraProperty);
        set => SetValue(CameraProperty, value);
    }

    public ScanOptions ScanMode
    {
        get => (ScanOptions)GetValue(ScanModeProperty);
        set => SetValue(ScanModeProperty, value);
    }

    public event EventHandler<ResultReadyEventArgs> ResultReady;

    public void NotifyResultReady(object result, int previewWidth, int previewHeight)
    {
        ResultReady?.Invoke(this, new ResultReadyEventArgs(result, previewWidth, previewHeight));
    }
}

/// <summary>
/// One decoded code: its text, its format name and its four corners in frame pixels.
/// </summary>
public class BarcodeQrData
{
    public string text;
    public string format;
    public SKPoint[] points;
}
