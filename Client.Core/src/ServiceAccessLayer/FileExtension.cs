/*
 * Image file extensions; Unknown is zero, so unset values read as Unknown.
 */
namespace Client.Core.ServiceAccessLayer;

public enum FileExtension
{
    Unknown,
    Png,
    Jpeg
}
