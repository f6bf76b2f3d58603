/*
 * Contract for a client whose target blob is fixed when it is created, as BlobClientProvider does
 * from a Uri, so no member takes a path. Reads return bytes, an object T, a Stream or a string,
 * and writes accept the same four forms.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;

namespace DrabeRia.Azure.Storage.Blob
{
    public interface IAzureBlobUriClient
    {
        Task<bool> BlobExists(CancellationToken cancellationToken = default);

        /// <summary>
        /// Each read takes an optional lease id, defaulting to null, and an optional token.
        /// </summary>
        Task<byte[]> ReadBytes(string leaseId = null, CancellationToken cancellationToken = default);
        Task<T> ReadContent<T>(string leaseId = null, CancellationToken cancellationToken = default) where T : class;
        Task<Stream> ReadStream(string leaseId = null, CancellationToken cancellationToken = default);
        Task<string> ReadString(string leaseId = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike IAzureBlobClient, a single overload carries both leaseId and overwrite, with
        /// overwrite defaulting to true. Writes return a plain Task rather than a Uri.
        /// </summary>
        Task WriteBytes(
            byte[] bytes,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            string leaseId = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);

        Task WriteContent<T>(
            T content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            string leaseId = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default) where T : class;

        Task WriteStream(
            Stream stream,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            string leaseId = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);

        Task WriteString(
            string content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            string leaseId = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);
    }
}
