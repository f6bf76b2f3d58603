/*
 * URL file kinds; None is last, so the default zero value is GFZ.
 */
namespace Client.Core.ServiceAccessLayer
{
    public enum UrlFileType
    {
        GFZ,
		PDF,
		None
    }
}
