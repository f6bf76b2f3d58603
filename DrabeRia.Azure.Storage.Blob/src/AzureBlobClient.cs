using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace DrabeRia.Azure.Storage.Blob
{
    /// <summary>
    /// Wraps one container. Every blob operation first makes sure the container exists, then
    /// delegates to extension methods on BlobContainerClient. Most operations come in two
    /// overloads: one without a lease, which passes null as the lease id, and one taking a lease id
    /// for blobs currently leased.
    /// </summary>
    public class AzureBlobClient : IAzureBlobClient
    {
        private readonly string _connectionString;

        private BlobContainerClient _containerClient;
        private bool _exists;

        /// <summary>
        /// The connection string is kept so AccountKey can be read from it later for SAS signing.
        /// The container client is built at once, but nothing is sent to the service until the
        /// first operation.
        /// </summary>
        public AzureBlobClient(string connectionString, string containerName)
        {
            _connectionString = connectionString;
            ContainerName = containerName;
            _containerClient = new BlobContainerClient(_connectionString, ContainerName);
        }

        /// <summary>
        /// Builds a client scoped to one container through a SAS token. No connection string is
        /// kept, so AccountKey is null and every SAS-generating method on this instance throws.
        /// </summary>
        public AzureBlobClient(Uri blobContainerUri, string containerSas)
        {
            _containerClient = new BlobContainerClient(blobContainerUri, new AzureSasCredential(containerSas));
            ContainerName = blobContainerUri.Segments[1];
            // The container is taken to exist, so EnsureContainerExists never calls ExistsAsync or
            // CreateIfNotExistsAsync through this instance. Operations against a missing container
            // fail at the blob call instead.
            _exists = true;
        }

        public string ContainerName { get; }

        /// <summary>
        /// Gets a BlobContainerClient asynchronously, ensuring that the container exists
        /// </summary>
        /// <returns></returns>
        public async Task<BlobContainerClient> GetContainerClient()
        {
            // The container is ensured before the client is handed out, so callers can use it
            // directly.
            await EnsureContainerExists();
            return _containerClient;
        }

        public Uri AccountUri
        {
            get
            {
                var uri = _containerClient.Uri;
                return new Uri(uri.Scheme + "://" + uri.Host);
            }
        }

        public string AccountName => _containerClient.AccountName;

        /// <summary>
        /// Null whenever the instance was built from a SAS, because only the connection-string
        /// constructor sets _connectionString. The SAS methods use that null to tell the two modes
        /// apart.
        /// </summary>
        public string AccountKey
        {
            get
            {
                if (_connectionString != null)
                {
                    // Parsed again on every read. Each SAS method reads it twice: once for the
                    // null check and once for signing.
                    return BlobHelper.GetAccountKey(_connectionString);
                }

                return null;
            }
        }

        /// <summary>
        /// gets a blob client using the container client.  Ensures container exists.  
        /// using operations.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <returns></returns>
        public async Task<BlobClient> GetBlobClient(string blobPath)
        {
            await EnsureContainerExists();
            // Only builds a client for the path. The blob itself is not checked or created.
            return _containerClient.GetBlobClient(blobPath);
        }

        /// <summary>
        /// Gets the append blob client.  Ensures container exists.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <returns></returns>
        public async Task<AppendBlobClient> GetAppendBlobClient(string blobPath)
        {
            await EnsureContainerExists();
            return _containerClient.GetAppendBlobClient(blobPath);
        }

        /// <summary>
        /// Checks for the existence of a blob at the provided path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <returns></returns>
        public async Task<bool> BlobExists(string blobPath)
        {
            await EnsureContainerExists();
            // A missing container is created here rather than reported, so this returns false for
            // it instead of failing.
            return await _containerClient.BlobExists(blobPath);
        }

        /// <summary>
        /// Gets the metadata etc for the blob
        /// </summary>
        /// <param name="blobPath"></param>
        /// <returns></returns>
        public async Task<BlobProperties> GetBlobProperties(string blobPath)
        {
            await EnsureContainerExists();
            // A null lease id means the properties are read without lease conditions.
            return await _containerClient.GetBlobProperties(blobPath, null);
        }


        /// <summary>
        /// Gets the metadata etc for the blob
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <returns></returns>
        public async Task<BlobProperties> GetBlobProperties(string blobPath, string leaseId)
        {
            await EnsureContainerExists();
            return await _containerClient.GetBlobProperties(blobPath, leaseId);
        }

        /// <summary>
        /// sets the metadata on the blob
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public async Task SetBlobMetadata(string blobPath, IDictionary<string, string> metadata)
        {
            await EnsureContainerExists();
            await _containerClient.SetBlobMetadata(blobPath, metadata, null);
        }

        /// <summary>
        /// sets the metadata on the blob using the lease id
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="metadata"></param>
        /// <param name="leaseId"></param>
        /// <returns></returns>
        public async Task SetBlobMetadata(string blobPath, IDictionary<string, string> metadata, string leaseId)
        {
            await EnsureContainerExists();
            await _containerClient.SetBlobMetadata(blobPath, metadata, leaseId);
        }

        /// <summary>
        /// sets the HttpHeaders on a blob...content-disposition, content-type, etc
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public async Task SetBlobHttpHeaders(string blobPath, BlobHttpHeaders headers)
        {
            await EnsureContainerExists();
            await _containerClient.SetBlobHttpHeaders(blobPath, headers, null);
        }

        /// <summary>
        /// sets the HttpHeaders on a blob...content-disposition, content-type, etc, using
        /// provided lease id.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="headers"></param>
        /// <param name="leaseId"></param>
        /// <returns></returns>
        public async Task SetBlobHttpHeaders(string blobPath, BlobHttpHeaders headers, string leaseId)
        {
            await EnsureContainerExists();
            await _containerClient.SetBlobHttpHeaders(blobPath, headers, leaseId);
        }

        /// <summary>
        /// Uses the blob's container client to create a container sas with the given permissions, unitl the given expiration offset
        /// </summary>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public string GetContainerSas(DateTimeOffset expiresOn, BlobContainerSasPermissions permissions)
        {
            // Signing needs the account key. An instance built from a SAS cannot issue new SAS
            // tokens, so this throws InvalidOperationException instead of producing an unsigned
            // token.
            if (AccountKey == null)
            {
                throw new InvalidOperationException("Cannot generate SAS with a blob created from a SAS.");
            }

            // The start time is set five minutes in the past, so the token is accepted at once
            // even if the service's clock is slightly behind this machine's. Issued at 12:00 UTC,
            // it is valid from 11:55 UTC until expiresOn.
            return _containerClient.GetContainerSas(AccountKey, DateTimeOffset.UtcNow.AddMinutes(-5), expiresOn, permissions);
        }

        /// <summary>
        /// Uses the blob's container client to create a container sas with the given permissions, for a given time period
        /// </summary>
        /// <param name="startsOn"></param>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public string GetContainerSas(DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobContainerSasPermissions permissions)
        {
            if (AccountKey == null)
            {
                throw new InvalidOperationException("Cannot generate SAS with a blob created from a SAS.");
            }

            // The caller's startsOn is used exactly as given, with no backdating. A start at the
            // current time can be rejected briefly if the clocks differ.
            return _containerClient.GetContainerSas(AccountKey, startsOn, expiresOn, permissions);
        }

        /// <summary>
        /// gets a sas for a blob
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public string GetBlobSas(string blobPath, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read)
        {
            if (AccountKey == null)
            {
                throw new InvalidOperationException("Cannot generate SAS with a blob created from a SAS.");
            }

            // Same five-minute backdating as the container SAS. The default permission is
            // read-only, so a link made without naming permissions can only download.
            return _containerClient.GetBlobSas(blobPath, AccountKey, DateTimeOffset.UtcNow.AddMinutes(-5), expiresOn, permissions);
        }

        /// <summary>
        /// gets a sas for a blob
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="startsOn"></param>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public string GetBlobSas(string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read)
        {
            if (AccountKey == null)
            {
                throw new InvalidOperationException("Cannot generate SAS with a blob created from a SAS.");
            }

            // startsOn is passed through unchanged. Both times are DateTimeOffset, so the offset
            // decides the instant, not the local clock.
            return _containerClient.GetBlobSas(blobPath, AccountKey, startsOn, expiresOn, permissions);
        }

        /// <summary>
        /// Gets a Uri with sas embedded that can be used.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public Uri GetBlobUriWithSas(string blobPath, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read)
        {
            // Neither the blob nor the container is checked or created here. The link can be
            // issued for a path that does not exist yet, which suits upload links made with write
            // permissions.
            var blobClient = _containerClient.GetBlobClient(blobPath);
            var sas = GetBlobSas(blobPath, expiresOn, permissions);
            // The SAS string is appended after a single "?". This assumes the normalized blob URI
            // carries no query string of its own. Throws InvalidOperationException through
            // GetBlobSas when built from a SAS.
            return new Uri(string.Format("{0}?{1}", blobClient.Uri.NormalizeBlobPath(), sas));
        }

        /// <summary>
        /// Gets a Uri with sas embedded that can be used.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="startsOn"></param>
        /// <param name="expiresOn"></param>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public Uri GetBlobUriWithSas(string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read)
        {
            var blobClient = _containerClient.GetBlobClient(blobPath);
            var sas = GetBlobSas(blobPath, startsOn, expiresOn, permissions);
            // Same composition as the overload above, but with the caller's start time.
            return new Uri(string.Format("{0}?{1}", blobClient.Uri.NormalizeBlobPath(), sas));
        }

        /// <summary>
        /// Gets a Uri to given blob path
        /// </summary>
        /// <param name="blobPath"></param>
        /// <returns></returns>
        public Uri GetBlobUri(string blobPath)
        {
            // Synchronous and makes no service call, so the container is not ensured. The URI is
            // only built locally.
            var blobClient = _containerClient.GetBlobClient(blobPath);
            return blobClient.Uri.NormalizeBlobPath();
        }

        /// <summary>
        /// Gets all of the blob names from the BlobClient container, by passing <b>null</b> as the prefix
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> ListBlobNames(string prefix = null, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // A null prefix lists every blob name in the container.
            return await _containerClient.ListBlobNames(prefix, cancellationToken);
        }
        /// <summary>
        /// Writes the blob type content provided to the specified blob path.  This will use the blob container url
        /// from the BlobClient.  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="overwrite"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteContent<T>(string blobPath, T content, IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null, bool overwrite = true, CancellationToken cancellationToken = default) where T : class
        {
            await EnsureContainerExists();
            // The lease id is null and overwrite is taken from the caller. With overwrite false,
            // writing to an existing blob is left to the extension to reject.
            return await _containerClient.WriteContent(blobPath, content, metadata, headers, null, overwrite, cancellationToken);
        }


        /// <summary>
        ///  Writes the blob type content provided to the specified blob path.  Using a lease Id
        /// this will use the blob container url
        /// from the BlobClient.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteContent<T>(string blobPath, T content, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default) where T : class
        {
            await EnsureContainerExists();
            // Overwrite is always true on the leased path, because a leased blob already exists
            // and is being replaced by its lease holder. Unlike the leased string, bytes and
            // stream writes, this overload does not reject a blank lease id before calling.
            return await _containerClient.WriteContent(blobPath, content, metadata, headers, leaseId, true, cancellationToken);
        }

        /// <summary>
        /// Writes a string to the blob at the path provided.  This will use the blob container url
        /// from the BlobClient
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="overwrite"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteString(string blobPath, string content, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            return await _containerClient.WriteString(blobPath, content, metadata, headers, null, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes a string to the given blob path using the lease id provided.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteString(string blobPath, string content, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default)
        {
            // A blank or whitespace lease id is rejected before any network call. Without the
            // check, the call would quietly go through as an unleased write. The exception message
            // is the parameter name.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            // Overwrite is fixed to true, as in the other leased writes.
            return await _containerClient.WriteString(blobPath, content, metadata, headers, leaseId, true, cancellationToken);
        }

        /// <summary>
        /// Writes byte[] to the blob at the path provided.  This will use the blob container url
        /// from the BlobClient
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="bytes"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="overwrite"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteBytes(string blobPath, byte[] bytes, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            return await _containerClient.WriteBytes(blobPath, bytes, metadata, headers, null, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes bytes to the blob at the path provided using lease id.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="bytes"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteBytes(string blobPath, byte[] bytes, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            // Same blank lease-id guard as the leased string write. It runs before the container
            // check, so bad input makes no service call.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }
            await EnsureContainerExists();
            return await _containerClient.WriteBytes(blobPath, bytes, metadata, headers, leaseId, true, cancellationToken);
        }

        /// <summary>
        /// Writes a Stream (assumed at position=0)  to the blob at the path provided.  This will use the blob container url
        /// from the BlobClient
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="stream"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="overwrite"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteStream(string blobPath, Stream stream, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // The stream is uploaded from its current position. Callers should rewind it to 0
            // first, or only the remainder is written.
            return await _containerClient.WriteStream(blobPath, stream, metadata, headers, null, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes a Stream (assumed at position=0) to the blob at the path provided using a lease id.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="stream"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> WriteStream(string blobPath, Stream stream, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            // Same blank lease-id guard. The stream position rule from the unleased overload also
            // applies.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }
            await EnsureContainerExists();
            return await _containerClient.WriteStream(blobPath, stream, metadata, headers, leaseId, true, cancellationToken);
        }

        /// <summary>
        /// Created to replace other WriteStream methods which accepted a func.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public async Task WithWriteStream(string blobPath, Func<Stream, Task> func, bool overwrite = true, BlockBlobOpenWriteOptions options = null)
        {
            await EnsureContainerExists();
            // The callback receives a writable blob stream. The extension owns opening it and
            // handing it over. With overwrite false, an existing blob is not replaced.
            await _containerClient.WithWriteStream(blobPath, func, overwrite, options);
        }

        /// <summary>
        /// Created to replace other WriteStream methods which accepted a func.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public async Task<T> WithWriteStream<T>(string blobPath, Func<Stream, Task<T>> func, bool overwrite = true, BlockBlobOpenWriteOptions options = null)
        {
            await EnsureContainerExists();
            // Same as above, but the callback's result is passed back to the caller.
            return await _containerClient.WithWriteStream(blobPath, func, overwrite, options);
        }

        /// <summary>
        /// Created to replace other WithStream methods which accepted a func.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task WithWriteStream(string blobPath, Func<Stream, CancellationToken, Task> func, CancellationToken cancellationToken, bool overwrite = true, BlockBlobOpenWriteOptions options = null)
        {
            await EnsureContainerExists();
            // The caller's token is handed to the callback along with the stream, so the callback
            // can stop writing on cancellation.
            await _containerClient.WithWriteStream(blobPath, func, cancellationToken, overwrite, options);
        }

        /// <summary>
        /// Created to replace other WriteStream methods which accepted a func.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> WithWriteStream<T>(string blobPath, Func<Stream, CancellationToken, Task<T>> func, CancellationToken cancellationToken, 
            bool overwrite = true, BlockBlobOpenWriteOptions options = null)
        {
            await EnsureContainerExists();
            // Token-aware version that returns the callback's result.
            return await _containerClient.WithWriteStream(blobPath, func, cancellationToken, overwrite, options);
        }

        /// <summary>
        /// Opens a writable stream to the block blob at the given path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="overwrite"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> OpenWriteStream(string blobPath, bool overwrite = true, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // The caller owns the returned stream and must dispose it, since the blob content is
            // committed when the stream is flushed and closed. No metadata or headers are set
            // here.
            return await _containerClient.GetBlockBlobClient(blobPath).OpenWriteAsync(overwrite, null, cancellationToken);
        }

        /// <summary>
        /// Appends the generic type (T) content to an append blob at the given path.  If the blob
        /// doesn't exist then it will be created.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendContent<T>(string blobPath, T content, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default) where T : class
        {
            await EnsureContainerExists();
            // No lease id. The append extension creates the append blob when it is missing, as the
            // summary above states.
            return await _containerClient.AppendContent(blobPath, content, metadata, headers, null, cancellationToken);
        }

        /// <summary>
        /// Appends the content to an append blob, using a lease id for the append blob.  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendContent<T>(string blobPath, T content, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default) where T : class
        {
            // Blank lease ids are rejected up front, like the leased writes.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            return await _containerClient.AppendContent(blobPath, content, metadata, headers, leaseId, cancellationToken);
        }

        /// <summary>
        /// Appends the content to an append blob.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendString(string blobPath, string content, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Unleased string append. Each call adds a block to the end. It does not replace the
            // blob.
            return await _containerClient.AppendString(blobPath, content, metadata, headers, null, cancellationToken);
        }

        /// <summary>
        /// Appends to an append blob, but uses a leaseId to control the blob
        /// during the process.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="content"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendString(string blobPath, string content, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            // Same blank lease-id guard before any service call.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }
            await EnsureContainerExists();
            return await _containerClient.AppendString(blobPath, content, metadata, headers, leaseId, cancellationToken);
        }


        /// <summary>
        /// Appends bytes to an append blob.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="bytes"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendBytes(string blobPath, byte[] bytes, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Unleased bytes append, with the lease argument passed as null.
            return await _containerClient.AppendBytes(blobPath, bytes, metadata, headers, null, cancellationToken);
        }

        /// <summary>
        /// Appends bytes to an append blob, but uses the leaseId in the process.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="bytes"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendBytes(string blobPath, byte[] bytes, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            // Same blank lease-id guard.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }
            await EnsureContainerExists();
            return await _containerClient.AppendBytes(blobPath, bytes, metadata, headers, leaseId, cancellationToken);
        }

        /// <summary>
        /// Appends a stream to an append blob at the given path
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="stream"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendStream(string blobPath, Stream stream, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // This extension takes no lease argument at all. The leased path uses a separately
            // named extension instead.
            return await _containerClient.AppendStream(blobPath, stream, metadata, headers, cancellationToken);
        }

        /// <summary>
        /// Appends a stream to an append blob at the given path using the leaseId given
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="stream"></param>
        /// <param name="leaseId"></param>
        /// <param name="metadata"></param>
        /// <param name="headers"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Uri> AppendStream(string blobPath, Stream stream, string leaseId, IDictionary<string, string> metadata = null, BlobHttpHeaders headers = null, 
            CancellationToken cancellationToken = default)
        {
            // Same blank lease-id guard before the leased stream append.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }
            await EnsureContainerExists();
            // Routed to AppendStreamWithLease rather than AppendStream, since the unleased
            // extension has no lease parameter.
            return await _containerClient.AppendStreamWithLease(blobPath, stream, leaseId, metadata, headers, cancellationToken);
        }

        /// <summary>
        /// Starts an async blob copy from the source blob uri, to the destination blob path.
        /// using source blob uri that is available publicly (regardless of destination blob container restrictions).
        /// options will control how the blob is handled during the copy.
        /// <see cref="BlobCopyFromUriOptions"/>
        /// </summary>
        /// <param name="destBlobPath"></param>
        /// <param name="sourceBlobUri"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StartAsyncBlobCopy(string destBlobPath, Uri sourceBlobUri, BlobCopyFromUriOptions options = null, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Only starts the copy. The returned task completes once the service accepts the
            // request, not when the copy finishes. The source URI must be readable by the service,
            // for example through a SAS link from GetBlobUriWithSas. Only the destination
            // container is ensured.
            await _containerClient.StartAsyncBlobCopy(destBlobPath, sourceBlobUri, options, cancellationToken);
        }

        /// <summary>
        /// Reads content as JSON from the given blob path, deserializes the content to the provided type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> ReadContent<T>(string blobPath, CancellationToken cancellationToken = default) where T : class
        {
            await EnsureContainerExists();
            // The content is read as JSON and deserialized to T. T is restricted to reference
            // types.
            return await _containerClient.ReadContent<T>(blobPath, null, cancellationToken);
        }


        /// <summary>
        /// reads the content as JSON from the given blob path using the provided leaseid.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> ReadContent<T>(string blobPath, string leaseId, CancellationToken cancellationToken = default) where T : class
        {
            // Blank lease ids are rejected before reading.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            return await _containerClient.ReadContent<T>(blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Reads the content as a string from the given blob path
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> ReadString(string blobPath, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            return await _containerClient.ReadString(blobPath, null, cancellationToken);
        }

        /// <summary>
        /// Reads the content as a string from the given blob path using the provided leaseid.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> ReadString(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // Same guard for the leased string read.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            return await _containerClient.ReadString(blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Reads the content as a byte[] from the given blob path
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<byte[]> ReadBytes(string blobPath, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            return await _containerClient.ReadBytes(blobPath, null, cancellationToken);
        }


        /// <summary>
        /// Reads the content as a byte[] from the given blob path using the provided leaseid.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<byte[]> ReadBytes(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // Same guard for the leased byte read.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            return await _containerClient.ReadBytes(blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Reads the content as a stream from the given blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> ReadStream(string blobPath, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // The returned stream belongs to the caller, who must dispose it.
            return await _containerClient.ReadStream(blobPath, null, cancellationToken);
        }

        /// <summary>
        /// Reads the content as a stream from the given blob path using the provided leaseid.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> ReadStream(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // Same guard for the leased stream read.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            return await _containerClient.ReadStream(blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Opens a stream from the given blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="allowModifications"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> OpenReadStream(string blobPath, bool allowModifications = true, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // When allowModifications is true, reads continue even if the blob changes while the
            // stream is open. When false, that case is left to the extension and the service to
            // reject.
            return await _containerClient.OpenReadStream(blobPath, null, allowModifications, cancellationToken);
        }

        /// <summary>
        /// Opens a stream from the given blob path using the provided leaseid.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="allowModifications"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> OpenReadStream(string blobPath, string leaseId, bool allowModifications = true, CancellationToken cancellationToken = default)
        {
            // Unlike the other leased reads, this overload has no blank lease-id check, so a null
            // lease id goes through as an unleased open.
            await EnsureContainerExists();
            return await _containerClient.OpenReadStream(blobPath, leaseId, allowModifications, cancellationToken);
        }


        /// <summary>
        /// Opens a stream from the given blob path using the provided options.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Stream> OpenReadStream(string blobPath, BlobOpenReadOptions options, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // All read behaviour, including any lease conditions, comes from the options object.
            return await _containerClient.OpenReadStream(blobPath, options, cancellationToken);
        }

        /// <summary>
        /// Deletes the blob at the given path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task Delete(string blobPath, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Deleting a leased blob without its lease id is left to the service to refuse.
            await _containerClient.Delete(blobPath, null, cancellationToken);
        }

        /// <summary>
        /// deletes the blob at the given path using the provided leaseid.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task Delete(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // No blank lease-id check here, so a null lease id behaves like the unleased Delete.
            await EnsureContainerExists();
            await _containerClient.Delete(blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for the blob at the given path.  Use this to control concurrency for the given blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="duration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> AcquireLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // A null lease id is passed, so the extension chooses the id. duration is how long the
            // lease is held. maxTimeToWait limits how long the extension keeps trying while
            // another holder has the lease. The returned string is the id to use in leased calls
            // and ReleaseLease.
            return await _containerClient.AcquireLease(blobPath, duration, maxTimeToWait, null, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for the blob at the given path using the provided lease id.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="duration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> AcquireLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, string leaseId, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Lets the caller choose the lease id, so several cooperating calls can share a known
            // id.
            return await _containerClient.AcquireLease(blobPath, duration, maxTimeToWait, leaseId, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for the append blob at the given path.  Use this to control concurrency for the given blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="duration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> AcquireAppendLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Same as AcquireLease but for append blobs, matching the AppendBlobClient used by
            // ReleaseAppendLease.
            return await _containerClient.AcquireAppendLease(blobPath, duration, maxTimeToWait, null, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for the append blob at the given path using the provided lease id.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="duration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> AcquireAppendLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, string leaseId, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Caller-chosen id for an append-blob lease.
            return await _containerClient.AcquireAppendLease(blobPath, duration, maxTimeToWait, leaseId, cancellationToken);
        }

        /// <summary>
        /// Release a lease for the given blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>

        public async Task ReleaseLease(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // Getting the client also ensures the container. The helper ensures it again before
            // releasing.
            var blobClient = await GetBlobClient(blobPath);
            await ReleaseLease(blobClient, blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Release a lease for the given blob path at the given append blob path.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="leaseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>

        public async Task ReleaseAppendLease(string blobPath, string leaseId, CancellationToken cancellationToken = default)
        {
            // Goes through the append-blob client, so it pairs with AcquireAppendLease. The
            // release itself is the same shared helper.
            var blobClient = await GetAppendBlobClient(blobPath);
            await ReleaseLease(blobClient, blobPath, leaseId, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for a blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <returns></returns>

        public async Task WithLease(string blobPath, Func<string, string, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait)
        {
            await EnsureContainerExists();
            // The two-argument callback is adapted to the three-argument form the extension
            // expects. The token handed to the wrapper is ignored by func.
            await _containerClient.WithLease(blobPath, async (x, leaseId, ct) =>
            {
                await func(x, leaseId);

                // The extension needs a result type. The constant true is discarded.
                return true;
            }, leaseDuration, maxTimeToWait, CancellationToken.None);
        }


        /// <summary>
        /// Acquire a lease for a blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <returns></returns>
        public async Task<T> WithLease<T>(string blobPath, Func<string, string, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait)
        {
            await EnsureContainerExists();
            // The token from the extension is dropped before func. Only the lease path and lease
            // id reach the caller's code.
            return await _containerClient.WithLease(blobPath, async (x, leaseId, ct) =>
            {
                return await func(x, leaseId);
            }, leaseDuration, maxTimeToWait, CancellationToken.None);
        }

        /// <summary>
        /// Acquire a lease for a blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task WithLease(string blobPath, Func<string, string, CancellationToken, Task> func, TimeSpan leaseDuration, 
            TimeSpan maxTimeToWait, CancellationToken cancellationToken)
        {
            await EnsureContainerExists();
            await _containerClient.WithLease(blobPath, async (x, leaseId, ct) =>
            {
                // The extension's token, not the caller's original, is passed on. It can also be
                // cancelled when lease handling ends, as the summary describes.
                await func(x, leaseId, ct);
                return true;
            }, leaseDuration, maxTimeToWait, cancellationToken);
        }


        /// <summary>
        /// Acquire a lease for a blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> WithLease<T>(string blobPath, Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, 
            TimeSpan maxTimeToWait, CancellationToken cancellationToken)
        {
            await EnsureContainerExists();
            // Signatures already match, so the callback is passed without a wrapper.
            return await _containerClient.WithLease(blobPath, func, leaseDuration, maxTimeToWait, cancellationToken);
        }

        /// <summary>
        /// Acquire a lease for an append blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <returns></returns>
        public async Task WithAppendLease(string blobPath, Func<string, string, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait)
        {
            await EnsureContainerExists();
            // Append-blob version of the token-less WithLease. The lease is taken on the append
            // blob at the path.
            await _containerClient.WithAppendLease(blobPath, async (x, leaseId, ct) =>
            {
                await func(x, leaseId);

                return true;
            }, leaseDuration, maxTimeToWait, CancellationToken.None);
        }
        /// <summary>
        /// Acquire a lease for a blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <returns></returns>
        public async Task<T> WithAppendLease<T>(string blobPath, Func<string, string, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait)
        {
            await EnsureContainerExists();
            return await _containerClient.WithAppendLease(blobPath, async (x, leaseId, ct) =>
            {
                // The result of func is returned to the caller. The extension's token is not
                // passed on.
                return await func(x, leaseId);
            }, leaseDuration, maxTimeToWait, CancellationToken.None);
        }
        /// <summary>
        /// Acquire a lease for an append blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds
        /// </summary>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task WithAppendLease(string blobPath, Func<string, string, CancellationToken, Task> func, TimeSpan leaseDuration, 
            TimeSpan maxTimeToWait, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            await _containerClient.WithAppendLease(blobPath, async (x, leaseId, ct) =>
            {
                // Forwards the extension's token so func can stop when the lease work is
                // cancelled. The caller's token is optional here, unlike in WithLease.
                await func(x, leaseId, ct);
                return true;
            }, leaseDuration, maxTimeToWait, cancellationToken);
        }
        /// <summary>
        /// Acquire a lease for an append blob then run the passed in func.  
        /// Will release the lease after func if finished.
        /// Will release after cancellation token is cancelled
        /// Will auto renew and release the lease after maxTimeToWait but will cancel the cancellation token within 10 seconds.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="blobPath"></param>
        /// <param name="func"></param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> WithAppendLease<T>(string blobPath, Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, 
            TimeSpan maxTimeToWait, CancellationToken cancellationToken = default)
        {
            await EnsureContainerExists();
            // Passed through unwrapped, as in the matching WithLease overload.
            return await _containerClient.WithAppendLease(blobPath, func, leaseDuration, maxTimeToWait, cancellationToken);
        }



        //Helpers

        private async Task EnsureContainerExists()
        {
            // The flag only skips the remote check once this instance has created the container
            // itself, or when it was built from a SAS. If the container already existed, the flag
            // stays false and the next call checks again. Every public method that touches blobs
            // runs this first, so a new container is created on first use rather than at
            // construction.
            if (!_exists)
            {
                if (!await _containerClient.ExistsAsync())
                {
                    // Using CreateIfNotExists rather than Create means another process creating
                    // the same container between the exists check and this call does not make this
                    // call fail.
                    await _containerClient.CreateIfNotExistsAsync();
                    // Set only after the create call returns, so if the create throws, the next
                    // call tries again.
                    _exists = true;
                }
            }
        }

        private async Task ReleaseLease(BlobBaseClient blobClient, string blobPath, string leaseId, CancellationToken cancellationToken)
        {
            // Validation happens after the container check done by the caller. A blank lease id
            // still reaches the container check before failing.
            if (string.IsNullOrWhiteSpace(leaseId))
            {
                throw new ArgumentException(nameof(leaseId));
            }

            await EnsureContainerExists();
            // The literal true is passed through to the extension. Its meaning is defined there.
            await blobClient.ReleaseLease(blobPath, leaseId, true, cancellationToken);
        }
    }
}
