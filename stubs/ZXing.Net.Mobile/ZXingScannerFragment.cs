// Stand-in for ZXing.Net.Mobile's scanner fragment (no registry serves it): the stand-in device
// has no camera, so the host shows the scanner pictures (ShowPicture, or CameraPicture when
// scanning starts, as the camera would see them); each is decoded with ZXing.Net and a found code
// goes to the scan callback.
using System;
using Android.OS;
using Android.Views;
using SkiaSharp;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? TryHarder { get; set; }
    }

    public class ZXingScannerFragment : Android.Support.V4.App.Fragment
    {
        private Action<Result> scanCallback;
        private MobileBarcodeScanningOptions options;

        public bool UseCustomOverlayView { get; set; }

        public View CustomOverlayView { get; set; }

        public bool IsScanning => scanCallback != null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var frame = new Android.Widget.FrameLayout(Activity);
            if (UseCustomOverlayView && CustomOverlayView != null)
                frame.AddView(CustomOverlayView);
            return frame;
        }

        /// <summary>What the device's camera sees (an encoded picture, set by the host), or null.</summary>
        internal static byte[] CameraPicture { get; set; }

        /// <summary>Scanning starts: the camera's picture is shown once the caller is done.</summary>
        public void StartScanning(Action<Result> scanResultHandler, MobileBarcodeScanningOptions options = null)
        {
            scanCallback = scanResultHandler;
            this.options = options;
            var picture = CameraPicture;
            if (picture != null)
                new Handler(Looper.MainLooper).Post(() => ShowPicture(picture));
        }

        public void StopScanning() => scanCallback = null;

        /// <summary>What the camera sees now: an encoded picture. Answers the code found, or null.</summary>
        internal Result ShowPicture(byte[] picture)
        {
            var callback = scanCallback;
            if (callback == null)
                return null;
            using var bitmap = SKBitmap.Decode(picture)?.Copy(SKColorType.Bgra8888);
            if (bitmap == null)
                return null;
            var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var reader = new BarcodeReaderGeneric { Options = { TryHarder = options?.TryHarder ?? false } };
            var result = reader.Decode(source);
            if (result != null)
                callback(result);
            return result;
        }
    }
}
