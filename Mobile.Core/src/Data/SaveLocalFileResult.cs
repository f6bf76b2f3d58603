/*
 * Holds a saved file's bytes together with the filename it was saved under.
 */
namespace Mobile.Core.Data;

public class SaveLocalFileResult
{
    public byte[] FileContent { get; set; }
    public string SavedFilename { get; set; }
}
