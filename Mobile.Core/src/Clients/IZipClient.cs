/*
 * Declares extracting the first entry of a zip stream to a filespec.
 */
using System.IO;
using System.IO.Compression;

namespace Mobile.Core.Clients;

public interface IZipClient
{
    void UnzipFirstEntry(Stream stream, string filespec);
}
