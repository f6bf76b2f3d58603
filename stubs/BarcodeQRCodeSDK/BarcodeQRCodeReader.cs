// Stand-in for the BarcodeQRCodeSDK package (a licensed Dynamsoft barcode scanner, not served):
// the licence server is out of reach, so InitLicense always refuses; the reader has no decoding
// engine, so a decode finds nothing; the scanner view is a plain Android view.
using System;

namespace BarcodeQRCodeSDK
{
    public enum ImagePixelFormat
    {
        IPF_GRAYSCALED = 0,
        IPF_NV21 = 1,
        IPF_ARGB_8888 = 2
    }
}

namespace BarcodeQRCodeSDK.CustomerScannerView
{
    /// <summary>The native view the camera preview is shown in.</summary>
    public class ScannerView : Android.Views.View
    {
        public ScannerView(Android.Content.Context context) : base(context)
        {
        }
    }
}

namespace Dynamsoft
{
    public class BarcodeQRCodeReader
    {
        public class Result
        {
            public string Text { get; set; }

            public string Format { get; set; }

            /// <summary>Corners as x0, y0, x1, y1, x2, y2, x3, y3.</summary>
            public int[] Points { get; set; }
        }

        private static bool licensed;

        private BarcodeQRCodeReader()
        {
        }

        /// <summary>The licence cannot be checked here, so every key is refused.</summary>
        public static void InitLicense(string license)
        {
            licensed = false;
            throw new InvalidOperationException("License validation failed: the license server cannot be reached.");
        }

        public static BarcodeQRCodeReader Create()
        {
            if (!licensed)
                throw new InvalidOperationException("The barcode reader is not licensed.");
            return new BarcodeQRCodeReader();
        }

        public Result[] DecodeBuffer(byte[] buffer, int width, int height, int stride, BarcodeQRCodeSDK.ImagePixelFormat format)
        {
            if (buffer == null || buffer.Length < stride * height)
                throw new ArgumentException("The buffer is smaller than stride x height.");
            return Array.Empty<Result>();
        }
    }
}
