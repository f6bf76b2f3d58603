/*
 * Extracts only the first entry of a zip stream to the given path; an empty archive or an existing
 * target file throws.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Mobile.Core.Clients;

public class ZipClient : IZipClient
{
    public void UnzipFirstEntry(Stream stream, string filespec)
    {
        using (var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read))
        {
            zipArchive.Entries.First().ExtractToFile(filespec);
        }
    }
}
