// Stands in for BitMiracle.Jpeg2k (the JPEG 2000 codec the JPXDecode filter of Mivoza.Pdf
// calls), which NuGet does not serve. Decoding is handed on to Sdcb.SimdCodecs.Jpeg2000.

namespace BitMiracle.Jpeg2k
{
    /// <summary>
    /// The codec's licence registration. No key is accepted: every call leaves the codec
    /// unlicensed.
    /// </summary>
    public static class LicenseManager
    {
        public static bool IsLicensed
        {
            get { return false; }
        }

        public static void SetLicense(string key, string owner)
        {
        }
    }
}
