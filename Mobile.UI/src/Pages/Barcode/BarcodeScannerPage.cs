/*
 * Enums that choose rear or front camera, and single or multiple scans.
 */
namespace Mobile.UI.Pages.Barcode
{
    public enum CameraOptions
    {
        Rear,
        Front
    }

    public enum ScanOptions
    {
        Single,
        Multiple
    }
}
