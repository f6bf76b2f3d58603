/*
 * Contract for a client tied to one container in one storage account. It exposes the account
 * identity, hands out Azure SDK clients, builds SAS strings and SAS URIs, and reads, writes,
 * appends, copies, deletes and leases blobs addressed by path. Most data operations come in pairs,
 * one plain and one taking a lease id. Payloads come in four forms: a reference-type object T, a
 * string, a byte array and a Stream. Callback members hand a resource to a caller-supplied
 * function and return its Task.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;

namespace DrabeRia.Azure.Storage.Blob
{
    public interface IAzureBlobClient
    {
        /// <summary>
        /// This account name and key are the same pair that BlobHelper's signing overloads take as
        /// separate arguments.
        /// </summary>
        string AccountName { get; }
        string AccountKey { get; }
        Uri AccountUri { get; }
        string ContainerName { get; }

        /// <summary>
        /// Each factory returns an SDK client asynchronously; the blob and append-blob factories
        /// take a blob path.
        /// </summary>
        Task<BlobContainerClient> GetContainerClient();
        Task<BlobClient> GetBlobClient(string blobPath);
        Task<AppendBlobClient> GetAppendBlobClient(string blobPath);

        /// <summary>
        /// Overloads without startsOn take only an expiry. The container SAS has no default
        /// permission, while the blob SAS defaults to Read.
        /// </summary>
        string GetContainerSas(DateTimeOffset expiresOn, BlobContainerSasPermissions permissions);
        string GetContainerSas(DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobContainerSasPermissions permissions);
        string GetBlobSas(string blobPath, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read);
        string GetBlobSas(string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read);
        /// <summary>
        /// Takes the same inputs as GetBlobSas but returns a Uri instead of the bare SAS string.
        /// </summary>
        Uri GetBlobUriWithSas(string blobPath, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read);
        Uri GetBlobUriWithSas(string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions = BlobSasPermissions.Read);
        /// <summary>
        /// Takes no expiry or permissions, unlike the SAS variants above.
        /// </summary>
        Uri GetBlobUri(string blobPath);

        /// <summary>
        /// Each of the properties, metadata and header calls has a plain overload and an overload
        /// taking a lease id.
        /// </summary>
        Task<bool> BlobExists(string blobPath);
        Task<BlobProperties> GetBlobProperties(string blobPath);
        Task<BlobProperties> GetBlobProperties(string blobPath, string leaseId);

        Task SetBlobMetadata(string blobPath, IDictionary<string, string> metadata);
        Task SetBlobMetadata(string blobPath, IDictionary<string, string> metadata, string leaseId);

        Task SetBlobHttpHeaders(string blobPath, BlobHttpHeaders headers);
        Task SetBlobHttpHeaders(string blobPath, BlobHttpHeaders headers, string leaseId);

        /// <summary>
        /// prefix defaults to null, and the result holds names only.
        /// </summary>
        Task<IEnumerable<string>> ListBlobNames(string prefix = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Each write form has two overloads. This one has overwrite defaulting to true; the other
        /// takes a lease id and has no overwrite flag at all. T must be a reference type, and
        /// metadata and headers default to null. Every write and append member returns
        /// Task&lt;Uri&gt;.
        /// </summary>
        Task<Uri> WriteContent<T>(
            string blobPath,
            T content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
            where T : class;
        Task<Uri> WriteContent<T>(
            string blobPath,
            T content,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default)
            where T : class;
        Task<Uri> WriteString(
            string blobPath,
            string content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);
        Task<Uri> WriteString(
            string blobPath,
            string content,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> WriteBytes(
            string blobPath,
            byte[] bytes,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);
        Task<Uri> WriteBytes(
            string blobPath,
            byte[] bytes,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> WriteStream(
            string blobPath,
            Stream stream,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            bool overwrite = true,
            CancellationToken cancellationToken = default);
        Task<Uri> WriteStream(
            string blobPath,
            Stream stream,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);


        /// <summary>
        /// Append members mirror the writes, except that no overload of any append form has an
        /// overwrite parameter.
        /// </summary>
        Task<Uri> AppendContent<T>(
            string blobPath,
            T content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default)
            where T : class;
        Task<Uri> AppendContent<T>(
            string blobPath,
            T content,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default)
            where T : class;
        Task<Uri> AppendString(
            string blobPath,
            string content,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> AppendString(
            string blobPath,
            string content,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> AppendBytes(
            string blobPath,
            byte[] bytes,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> AppendBytes(
            string blobPath,
            byte[] bytes,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> AppendStream(
            string blobPath,
            Stream stream,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);
        Task<Uri> AppendStream(
            string blobPath,
            Stream stream,
            string leaseId,
            IDictionary<string, string> metadata = null,
            BlobHttpHeaders headers = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Four WithWriteStream overloads pass a Stream to the callback, and the generic ones
        /// return the callback's T. The overloads with a CancellationToken require it and also pass
        /// it to the callback. overwrite defaults to true, and options is the SDK's
        /// BlockBlobOpenWriteOptions, defaulting to null.
        /// </summary>
        Task WithWriteStream(string blobPath, Func<Stream, Task> func, bool overwrite = true, BlockBlobOpenWriteOptions options = null);
        Task<T> WithWriteStream<T>(string blobPath, Func<Stream, Task<T>> func, bool overwrite = true, BlockBlobOpenWriteOptions options = null);
        Task WithWriteStream(string blobPath, Func<Stream, CancellationToken, Task> func, CancellationToken cancellationToken, bool overwrite = true, BlockBlobOpenWriteOptions options = null);
        Task<T> WithWriteStream<T>(string blobPath, Func<Stream, CancellationToken, Task<T>> func, CancellationToken cancellationToken, bool overwrite = true, BlockBlobOpenWriteOptions options = null);
        /// <summary>
        /// Returns the stream itself instead of taking a callback; the token is optional here.
        /// </summary>
        Task<Stream> OpenWriteStream(string blobPath, bool overwrite = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Copies from an arbitrary source Uri into destBlobPath and returns a plain Task rather
        /// than a Uri.
        /// </summary>
        Task StartAsyncBlobCopy(string destBlobPath, Uri sourceBlobUri, BlobCopyFromUriOptions options = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads mirror the four write payload forms, each with and without a lease id; every read
        /// overload defaults the token.
        /// </summary>
        Task<T> ReadContent<T>(string blobPath, CancellationToken cancellationToken = default) where T : class;
        Task<T> ReadContent<T>(string blobPath, string leaseId, CancellationToken cancellationToken = default) where T : class;
        Task<string> ReadString(string blobPath, CancellationToken cancellationToken = default);
        Task<string> ReadString(string blobPath, string leaseId, CancellationToken cancellationToken = default);
        Task<byte[]> ReadBytes(string blobPath, CancellationToken cancellationToken = default);
        Task<byte[]> ReadBytes(string blobPath, string leaseId, CancellationToken cancellationToken = default);
        Task<Stream> ReadStream(string blobPath, CancellationToken cancellationToken = default);
        Task<Stream> ReadStream(string blobPath, string leaseId, CancellationToken cancellationToken = default);

        /// <summary>
        /// allowModifications defaults to true; the third overload takes a full SDK
        /// BlobOpenReadOptions instead.
        /// </summary>
        Task<Stream> OpenReadStream(string blobPath, bool allowModifications = true, CancellationToken cancellationToken = default);
        Task<Stream> OpenReadStream(string blobPath, string leaseId, bool allowModifications = true, CancellationToken cancellationToken = default);
        Task<Stream> OpenReadStream(string blobPath, BlobOpenReadOptions options, CancellationToken cancellationToken = default);

        /// <summary>
        /// Single overload in which leaseId is optional and defaults to null.
        /// </summary>
        Task Delete(string blobPath, string leaseId = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a lease duration and a separate maximum wait and returns Task&lt;string&gt;; the
        /// second overload also takes a lease id.
        /// </summary>
        Task<string> AcquireLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default);
        Task<string> AcquireLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, string leaseId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Append-lease members take the same parameters as the plain lease members.
        /// </summary>
        Task<string> AcquireAppendLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default);
        Task<string> AcquireAppendLease(string blobPath, TimeSpan duration, TimeSpan maxTimeToWait, string leaseId, CancellationToken cancellationToken = default);

        Task ReleaseLease(string blobPath, string leaseId, CancellationToken cancellationToken = default);

        Task ReleaseAppendLease(string blobPath, string leaseId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Callbacks receive two strings, and the generic overloads return the callback's T. The
        /// WithLease token overloads require a token, while the WithAppendLease token overloads
        /// default it.
        /// </summary>
        Task WithLease(string blobPath, Func<string, string, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait);
        Task<T> WithLease<T>(string blobPath, Func<string, string, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait);

        Task WithLease(string blobPath, Func<string, string, CancellationToken, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait, CancellationToken cancellationToken);
        Task<T> WithLease<T>(string blobPath, Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait, CancellationToken cancellationToken);

        Task WithAppendLease(string blobPath, Func<string, string, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait);
        Task<T> WithAppendLease<T>(string blobPath, Func<string, string, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait);

        Task WithAppendLease(string blobPath, Func<string, string, CancellationToken, Task> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default);
        Task<T> WithAppendLease<T>(string blobPath, Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default);
    }
}
