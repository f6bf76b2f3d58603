using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace DrabeRia.Azure.Storage.Blob
{
    /// <summary>
    /// Works on the one blob named by a full URI, which carries its own access (a SAS). Every
    /// call delegates to the BlobClient extension methods in AzureBlobExtensions.
    /// </summary>
    public class AzureBlobUriClient : IAzureBlobUriClient
    {
        private readonly BlobClient _blobClient;

        /// <summary>
        /// A BlobClient built from a bare URI has no credential of its own, so access rests
        /// entirely on the SAS in the URI. Nothing is sent until a method is called, so a bad or
        /// expired URI fails there, not here.
        /// </summary>
        public AzureBlobUriClient(Uri blobUri)
        {
            _blobClient = new BlobClient(blobUri);
        }

        public async Task<bool> BlobExists(CancellationToken cancellationToken = default)
        {
            // ExistsAsync yields Response<bool>. Returning it as bool uses its implicit conversion
            // to the value.
            return await _blobClient.ExistsAsync(cancellationToken);
        }

        public async Task<byte[]> ReadBytes(string leaseId = null, CancellationToken cancellationToken = default)
        {
            return await _blobClient.ReadBytes(leaseId, cancellationToken);
        }

        public async Task<T> ReadContent<T>(string leaseId = null, CancellationToken cancellationToken = default) where T : class
        {
            return await _blobClient.ReadContent<T>(leaseId, cancellationToken);
        }

        public async Task<Stream> ReadStream(string leaseId = null, CancellationToken cancellationToken = default)
        {
            return await _blobClient.ReadStream(leaseId, cancellationToken);
        }

        public async Task<string> ReadString(string leaseId = null, CancellationToken cancellationToken = default)
        {
            return await _blobClient.ReadString(leaseId, cancellationToken);
        }

        /// <summary>
        /// overwrite defaults to true, so callers that must not replace an existing blob have to
        /// pass false. leaseId is passed through, and a blob under lease needs the matching id.
        /// </summary>
        public async Task WriteBytes(byte[] bytes, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            string leaseId = null, bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await _blobClient.WriteBytes(bytes, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        public async Task WriteContent<T>(T content, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            string leaseId = null, bool overwrite = true, CancellationToken cancellationToken = default) where T : class
        {
            await _blobClient.WriteContent(content, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        public async Task WriteStream(Stream stream, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            string leaseId = null, bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await _blobClient.WriteStream(stream, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        public async Task WriteString(string content, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            string leaseId = null, bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await _blobClient.WriteString(content, metadata, headers, leaseId, overwrite, cancellationToken);
        }
    }
}
