using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using Newtonsoft.Json;

namespace DrabeRia.Azure.Storage.Blob
{
    public static class AzureBlobExtensions
    {
        /// <summary>
        /// Lists blobs in the container, optionally matching a prefix.
        /// </summary>
        /// <param name="containerClient"></param>
        /// <param name="prefix"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<string>> ListBlobNames(this BlobContainerClient containerClient,
            string prefix = default, CancellationToken cancellationToken = default)
        {
            // Enumerates every page before returning, so memory grows with the number of matches.
            // A null prefix lists the whole container.
            var result = new List<string>();
            var blobList = containerClient.GetBlobsAsync(prefix: prefix, cancellationToken: cancellationToken);
            await foreach (var blob in blobList)
            {
                result.Add(blob.Name);
            }

            return result;
        }
        
        /// <summary>
        /// Checks to see if a blob exists at the specified path.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <returns></returns>
        public static async Task<bool> BlobExists(this BlobContainerClient containerClient, string blobPath)
        {
            var client = containerClient.GetBlobClient(blobPath);

            return await client.ExistsAsync();
        }
        
        /// <summary>
        /// Gets the properties of the blob, including metadata, at the specified blob path.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">A lease id, if the blob is leased.</param>
        /// <returns></returns>
        public static async Task<BlobProperties> GetBlobProperties(this BlobContainerClient containerClient, string blobPath, string leaseId = default)
        {
            var client = containerClient.GetBlobClient(blobPath);
            // The existence check makes a missing blob raise BlobNotFoundException. Without it,
            // the caller would get the library's request failure instead.
            if (!await client.ExistsAsync())
                throw new BlobNotFoundException(containerClient.Name, blobPath);

            // A blank or whitespace-only leaseId sends no condition. Any non-blank id is sent and
            // must match the active lease, or the request fails.
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };
            
            var props = await client.GetPropertiesAsync(conditions);

            return props.Value;
        }
        
        /// <summary>
        /// Set metadata on an existing blob.
        /// </summary>
        /// <param name="containerClient"></param>
        /// <param name="blobPath"></param>
        /// <param name="metadata"></param>
        /// <param name="leaseId"></param>
        /// <returns></returns>
        public static async Task SetBlobMetadata(this BlobContainerClient containerClient, string blobPath, IDictionary<string, string> metadata, string leaseId = default)
        {
            var client = containerClient.GetBlobClient(blobPath);
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };

            // The metadata replaces the blob's whole metadata set rather than merging with it.
            await client.SetMetadataAsync(metadata, conditions);
        }
        
        /// <summary>
        /// Set HTTP headers on an existing blob.
        /// </summary>
        /// <param name="containerClient"></param>
        /// <param name="blobPath"></param>
        /// <param name="headers"></param>
        /// <param name="leaseId"></param>
        /// <returns></returns>
        public static async Task SetBlobHttpHeaders(this BlobContainerClient containerClient, string blobPath, BlobHttpHeaders headers, string leaseId = default)
        {
            var client = containerClient.GetBlobClient(blobPath);
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };
            
            // The headers replace all existing HTTP headers, and any left unset are cleared.
            await client.SetHttpHeadersAsync(headers, conditions);
        }
        
        #region WriteContent

        /// <summary>
        /// Writes content to a blob.
        /// </summary>
        /// <typeparam name="T">Type of content</typeparam>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="content">The content to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteContent<T>(this BlobContainerClient containerClient, string blobPath, T content,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
            where T:class
        {
            return await containerClient.GetBlobClient(blobPath).WriteContent(content, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes content to a blob.
        /// </summary>
        /// <typeparam name="T">Type of content</typeparam>
        /// <param name="client">Blob client</param>
        /// <param name="content">The content to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteContent<T>(this BlobClient client, T content,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
            where T:class
        {  
            // The trailing CRLF keeps the written format the same as AppendContent. ReadContent
            // still parses it, because JSON allows trailing whitespace.
            var stringToWrite = JsonConvert.SerializeObject(content) + "\r\n";
            return await client.WriteString(stringToWrite, metadata, headers, leaseId, overwrite, cancellationToken);
        }
        
        /// <summary>
        /// Writes a string to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="content">The content to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteString(this BlobContainerClient containerClient, string blobPath,
            string content,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath)
                .WriteString(content, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes a string to a blob.
        /// </summary>
        /// <param name="containerClient">Blob client</param>
        /// <param name="content">The content to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteString(this BlobClient containerClient,
            string content,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            return await containerClient.WriteBytes(bytes, metadata, headers, leaseId, overwrite, cancellationToken);
        }

        /// <summary>
        /// Writes bytes to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="bytes">Bytes to write to the blob.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteBytes(this BlobContainerClient containerClient, string blobPath, byte[] bytes,
            IDictionary<string, string> metadata,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath).WriteBytes(bytes, metadata, headers, leaseId, overwrite, cancellationToken);
        }
        
        /// <summary>
        /// Writes bytes to a blob.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="bytes">Binary data to write to the blob.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteBytes(this BlobClient client, byte[] bytes,
            IDictionary<string, string> metadata,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            // The MemoryStream wraps the array without copying it and starts at position 0. It is
            // disposed only after the upload finishes.
            using (var stream = new MemoryStream(bytes))
            {
                return await client.WriteStream(stream, metadata, headers, leaseId, overwrite, cancellationToken);
            }
        }

        /// <summary>
        /// Writes a stream to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="stream"></param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteStream(this BlobContainerClient containerClient, string blobPath,
            Stream stream,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath).WriteStream(stream, metadata, headers, leaseId, overwrite, cancellationToken);
        }
        
        /// <summary>
        /// Writes a stream to a blob.
        /// </summary>
        /// <param name="client">The blob client</param>
        /// <param name="stream"></param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> WriteStream(this BlobClient client,
            Stream stream,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            string leaseId = default,
            bool overwrite = true,
            CancellationToken cancellationToken = default)
        {
            var options = new BlobUploadOptions
            {
                HttpHeaders = headers,
                Metadata = metadata
            };

            if (!string.IsNullOrWhiteSpace(leaseId))
            {
                var conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId,
                };
                options.Conditions = conditions;
            }
          
            // The existence check runs only when overwrite is false, which saves a request in the
            // default case. The check and the upload are separate calls, so a blob created in
            // between is still overwritten.
            if (!overwrite && await client.ExistsAsync(cancellationToken))
            {
                throw new BlobAlreadyExistsException(client.BlobContainerName, client.Name);
            }
            
            // Uploads from the stream's current position, so a reused stream must be rewound by
            // the caller.
            await client.UploadAsync(stream, options, cancellationToken);

            var uri = client.Uri;
            // Returns the container-relative URI with slashes restored, without any SAS or query
            // from the client.
            return uri.NormalizeBlobPath();
        }
        
        /// <summary>
        /// Opens and writes to a stream to a blob.
        /// </summary>
        /// <param name="containerClient">The blob container</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="func">Lambda that uses the write stream.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task WithWriteStream(this BlobContainerClient containerClient, string blobPath, Func<Stream, Task> func,
            bool overwrite = true, BlockBlobOpenWriteOptions options = default)
        {
            
            // The stream is flushed before disposal so buffered blocks are sent. If func throws,
            // the flush is skipped and disposal alone decides what gets committed.
            using (var stream = await containerClient.OpenWriteStream(blobPath, overwrite, options))
            {
                await func(stream);
                // The flush does not take a token, so a cancelled token does not stop the final
                // flush.
                await stream.FlushAsync();
            }
        }
        
        /// <summary>
        /// Opens and writes a stream to the blob.
        /// </summary>
        /// <param name="containerClient">The blob container</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="func">Lambda that uses the write stream and cancellation token.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task WithWriteStream(this BlobContainerClient containerClient, string blobPath, Func<Stream, CancellationToken, Task> func,
            CancellationToken cancellationToken, bool overwrite = true, BlockBlobOpenWriteOptions options = default)
        {
            using (var stream = await containerClient.OpenWriteStream(blobPath, overwrite, options, cancellationToken))
            {
                await func(stream, cancellationToken);
                await stream.FlushAsync();
            }
        }
        
        /// <summary>
        /// Opens and writes to a stream to a blob.
        /// </summary>
        /// <param name="containerClient">The blob container</param>
        /// <param name="func">Lambda that uses the write stream.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<T> WithWriteStream<T>(this BlobContainerClient containerClient, string blobPath, Func<Stream, Task<T>> func,
            bool overwrite = true, BlockBlobOpenWriteOptions options = default)
        {
            T result;
            using (var stream = await containerClient.OpenWriteStream(blobPath, overwrite, options))
            {
                // The result is captured inside the using block and returned only after the stream
                // has been flushed and disposed.
                result = await func(stream);
                await stream.FlushAsync();
            }
            return result;
        }
        
        /// <summary>
        /// Opens and writes a stream to the blob.
        /// </summary>
        /// <param name="containerClient">The blob container</param>
        /// <param name="func">Lambda that uses the write stream and cancellation token.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="overwrite">Overwrite the blob if it already exists.</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<T> WithWriteStream<T>(this BlobContainerClient containerClient, string blobPath, Func<Stream, CancellationToken, Task<T>> func,
            CancellationToken cancellationToken, bool overwrite = true, BlockBlobOpenWriteOptions options = default)
        {
            T result;
            using (var stream = await containerClient.OpenWriteStream(blobPath, overwrite, options, cancellationToken))
            {
                result = await func(stream, cancellationToken);
                await stream.FlushAsync();
            }
            return result;
        }

        /// <summary>
        /// Open a write stream for a block blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="overwrite">By default, the writer is configured to overwrite any existing blob. By setting this to false, you can enable additional safeguards which will prevent you from unintentional modification of blobs.</param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenWriteStream(this BlobContainerClient containerClient, string blobPath, bool overwrite = true,
            BlockBlobOpenWriteOptions options = default,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlockBlobClient(blobPath).OpenWriteStream(overwrite, options, cancellationToken);
        }
        
        /// <summary>
        /// Open a write stream for a block blob.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="overwrite">By default, the writer is configured to overwrite any existing blob. By setting this to false, you can enable additional safeguards which will prevent you from unintentional modification of blobs.</param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenWriteStream(this BlockBlobClient client, bool overwrite = true,
            BlockBlobOpenWriteOptions options = default,
            CancellationToken cancellationToken = default)
        {
            // With overwrite false, the library's OpenWrite refuses to open the stream and fails
            // rather than overwriting.
            return await client.OpenWriteAsync(overwrite, options, cancellationToken);
        }

        #endregion
        
        #region AppendContent

                
        /// <summary>
        /// Appends content to a blob.
        /// </summary>
        /// <typeparam name="T">Type of content</typeparam>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="content">The content to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendContent<T>(this BlobContainerClient containerClient, string blobPath, T content, 
            IDictionary<string, string> metadata = default, 
            BlobHttpHeaders headers = default,
            string leaseId = default,
            CancellationToken cancellationToken = default)
            where T: class
        {
            // Each object is written as one JSON line ending in CRLF, so repeated appends build a
            // newline-delimited log. For example, two appends give two lines.
            var stringToWrite = JsonConvert.SerializeObject(content) + "\r\n";
            return await containerClient.AppendString(blobPath, stringToWrite, metadata, headers, leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Appends a string to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="content">The string to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendString(this BlobContainerClient containerClient, string blobPath,
            string content,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            CancellationToken cancellationToken = default)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            return await containerClient.AppendBytes(blobPath, bytes, metadata, headers, leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Appends a byte array to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="bytes">The bytes to write.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendBytes(this BlobContainerClient containerClient, string blobPath, byte[] bytes,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default,
            string leaseId = default,
            CancellationToken cancellationToken = default)
        {
            // The lease decides the path. Without a lease the blob is created if needed, while
            // with a lease it must already exist.
            using (var stream = new MemoryStream(bytes))
            {
                if (string.IsNullOrWhiteSpace(leaseId))
                    return await containerClient.GetAppendBlobClient(blobPath).AppendStream(stream, metadata, headers, cancellationToken);

                return await containerClient.AppendStreamWithLease(blobPath, stream, leaseId, metadata, headers, cancellationToken);
            }
        }
        
        /// <summary>
        /// Appends a stream to a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="stream"></param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendStream(this BlobContainerClient containerClient, string blobPath,
            Stream stream,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetAppendBlobClient(blobPath).AppendStream(stream, metadata, headers, cancellationToken);
        }

        /// <summary>
        /// Appends a stream to a blob.
        /// </summary>
        /// <param name="client">The blob client</param>
        /// <param name="stream"></param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendStream(this AppendBlobClient client,
            Stream stream,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            CancellationToken cancellationToken = default)
        {
            // Creates the append blob on first use. Headers and metadata apply only at creation
            // and are ignored when the blob already exists. The check and the create are separate
            // calls, so two concurrent first appends can race.
            if (!await client.ExistsAsync())
            {
                await client.CreateAsync(headers, metadata, cancellationToken:cancellationToken);
            }
            // Appends the stream from its current position. A single block has a service-imposed
            // size limit, and larger input fails here.
            await client.AppendBlockAsync(stream, cancellationToken: cancellationToken);

            return client.Uri.NormalizeBlobPath();
        }

        /// <summary>
        /// Appends a stream to the blob. Must be used within a lease.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="stream">Stream to be appended.</param>
        /// <param name="leaseId">The lease id.</param>
        /// <param name="metadata">Optional metadata name-value pairs to associate with the blob.</param>
        /// <param name="headers">Optional HTTP headers to associate with the blob.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Uri> AppendStreamWithLease(this BlobContainerClient containerClient, string blobPath,
            Stream stream, string leaseId,
            IDictionary<string, string> metadata = default,
            BlobHttpHeaders headers = default, 
            CancellationToken cancellationToken = default)
        {
            var client = containerClient.GetAppendBlobClient(blobPath);
            // Unlike the unleased path, a missing blob is never created here, because the lease
            // implies the blob already exists.
            if (!await client.ExistsAsync())
                throw new BlobNotFoundException(containerClient.Name, blobPath);

            var conditions = new AppendBlobRequestConditions
            {
                LeaseId = leaseId
            };
            
            // The metadata and headers parameters are not applied on this path.
            await client.AppendBlockAsync(stream, conditions: conditions, cancellationToken: cancellationToken);
            
            return client.Uri.NormalizeBlobPath();
        }

        #endregion AppendContent
        
        #region CopyBlob
        
        /// <summary>
        /// Start an async copy from another blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="destBlobPath">The destination blob path</param>
        /// <param name="sourceBlobUri">The full URI of the source blob.</param>
        /// <param name="options">Blob copy conditions.</param>
        /// <param name="cancellationToken"></param>
        public static async Task StartAsyncBlobCopy(this BlobContainerClient containerClient, string destBlobPath,
            Uri sourceBlobUri, BlobCopyFromUriOptions options = default, CancellationToken cancellationToken = default)
        {
            var client = containerClient.GetBlobClient(destBlobPath);
            
            // Only starts the copy and returns without waiting for it to finish. The destination
            // may still be pending when this call returns.
            await client.StartCopyFromUriAsync(sourceBlobUri, options, cancellationToken);
        }

        #endregion CopyBlob

        #region ReadContent
            
        /// <summary>
        /// Reads a blob as an object.
        /// </summary>
        /// <typeparam name="T">Type of content</typeparam>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<T> ReadContent<T>(this BlobContainerClient containerClient, string blobPath,
            string leaseId = default, CancellationToken cancellationToken = default)
            where T:class
        {
            return await containerClient.GetBlobClient(blobPath).ReadContent<T>(leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Reads a blob as an object.
        /// </summary>
        /// <typeparam name="T">Type of content</typeparam>
        /// <param name="client">Blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<T> ReadContent<T>(this BlobClient client, 
            string leaseId = default, CancellationToken cancellationToken = default)
            where T:class
        {
            // An empty or whitespace-only blob, such as one created by AcquireLease, deserializes
            // to null.
            return JsonConvert.DeserializeObject<T>(await client.ReadString(leaseId, cancellationToken));
        }

        /// <summary>
        /// Reads a blob as a string.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<string> ReadString(this BlobContainerClient containerClient, string blobPath,
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath).ReadString(leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Reads a blob as a string.
        /// </summary>
        /// <param name="client">Blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<string> ReadString(this BlobClient client, 
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            var bytes = await client.ReadBytes(leaseId, cancellationToken);
            // Decodes as UTF-8 to match WriteString. A leading byte-order mark, if present, is
            // kept in the string.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        
        /// <summary>
        /// Reads a blob as bytes.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<byte[]> ReadBytes(this BlobContainerClient containerClient, string blobPath,
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath).ReadBytes(leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Reads a blob as bytes.
        /// </summary>
        /// <param name="client">Blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<byte[]> ReadBytes(this BlobClient client, 
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            // Reads the whole blob into memory, so memory use grows with blob size.
            using (var stream = await client.ReadStream(leaseId, cancellationToken))
            {
                // 4096-byte chunk buffer. For example, a 10,000-byte blob takes reads of 4096,
                // 4096 and 1808 bytes.
                var bytes = new Byte[4096];
                int bytesRead;

                using (var memoryStream = new MemoryStream())
                {
                    // The loop stops on end of stream. Cancellation throws rather than returning
                    // the bytes read so far, so a partial result is never returned.
                    while ((bytesRead = stream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        memoryStream.Write(bytes, 0, bytesRead);
                    }

                    return memoryStream.ToArray();
                }
            }
        }
  
        /// <summary>
        /// Gets the content stream of the blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> ReadStream(this BlobContainerClient containerClient, string blobPath,
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlobClient(blobPath).ReadStream(leaseId, cancellationToken);
        }
        
        /// <summary>
        /// Gets the content stream of the blob.
        /// </summary>
        /// <param name="client">Blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> ReadStream(this BlobClient client, 
            string leaseId = default, CancellationToken cancellationToken = default)
        {
            // Turns a missing blob into BlobNotFoundException before the download. The blob can
            // still be deleted between this check and the download.
            if (!await client.ExistsAsync())
                throw new BlobNotFoundException(client.BlobContainerName, client.Name);
            
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };
            
            var blobDownloadInfo =
                await client.DownloadAsync(new HttpRange(), conditions, cancellationToken: cancellationToken);
            return blobDownloadInfo.Value.Content;
        }

        /// <summary>
        /// Open a read stream from the blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="allowModifications">True to allow modifications of the blob by the stream.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenReadStream(this BlobContainerClient containerClient, string blobPath,
            string leaseId = default,
            bool allowModifications = true,
            CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlockBlobClient(blobPath)
                .OpenReadStream(leaseId, allowModifications, cancellationToken);
        }
        
        /// <summary>
        /// Open a read stream from the blob.
        /// </summary>
        /// <param name="client">Block blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="allowModifications">True to allow modifications of the blob by the stream.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenReadStream(this BlockBlobClient client, 
            string leaseId = default,
            bool allowModifications = true,
            CancellationToken cancellationToken = default)
        {
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };
            
            // With allowModifications true the stream tolerates changes made to the blob while it
            // is being read. With false, a change during reading makes the read fail.
            var options = new BlobOpenReadOptions(allowModifications)
            {
                Conditions = conditions
            };

            return await client.OpenReadAsync(options, cancellationToken);
        }
        
        /// <summary>
        /// Open a read stream from the blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="options">Read stream options.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenReadStream(this BlobContainerClient containerClient, string blobPath,
            BlobOpenReadOptions options, CancellationToken cancellationToken = default)
        {
            return await containerClient.GetBlockBlobClient(blobPath)
                .OpenReadStream(options, cancellationToken);
        }
        
        /// <summary>
        /// Open a read stream from the blob.
        /// </summary>
        /// <param name="client">Block blob client</param>
        /// <param name="options">Read stream options.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<Stream> OpenReadStream(this BlockBlobClient client, BlobOpenReadOptions options,
            CancellationToken cancellationToken = default)
        {
            return await client.OpenReadAsync(options, cancellationToken);
        }

        #endregion ReadContent
        
        /// <summary>
        /// Deletes a blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task Delete(this BlobContainerClient containerClient, string blobPath, string leaseId = default, CancellationToken cancellationToken = default)
        {
            await containerClient.GetBlobClient(blobPath).Delete(leaseId, cancellationToken);
        }

        /// <summary>
        /// Deletes a blob.
        /// </summary>
        /// <param name="client">The blob client</param>
        /// <param name="leaseId">The lease id, if the blob has a lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task Delete(this BlobClient client, string leaseId = default, CancellationToken cancellationToken = default)
        {
            BlobRequestConditions conditions = null;
            if (!string.IsNullOrWhiteSpace(leaseId))
                conditions = new BlobRequestConditions
                {
                    LeaseId = leaseId
                };
            
            // Deleting a missing blob does nothing. On a leased blob the matching lease id is
            // required.
            await client.DeleteIfExistsAsync(conditions: conditions, cancellationToken: cancellationToken);
        }

        #region Lease

        /// <summary>
        /// Acquire a lease on a blob. If the blob does not exist, it will be created so that a lease can be placed on it.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="duration">
        /// Specifies the duration of the lease, in seconds, or specify -1 for a lease that never expires. 
        /// A non-infinite lease can be between 15 and 60 seconds.
        /// </param>
        /// <param name="maxTimeToWait">The maximum amount of time to attempt to acquire the lease.</param>
        /// <param name="leaseId">Lease ID to use if already leased.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<string> AcquireLease(this BlobContainerClient containerClient, string blobPath,
            TimeSpan duration, TimeSpan maxTimeToWait, string leaseId = default,
            CancellationToken cancellationToken = default)
        {
            // A lease can only be placed on an existing blob, so a missing blob is first written
            // as a zero-byte block blob.
            var blobClient = containerClient.GetBlobClient(blobPath);
            if (!await blobClient.ExistsAsync(cancellationToken))
            {
                // The existence check and the write are separate calls, so another writer can
                // create the blob in between. This write overwrites by default.
                await blobClient.WriteString(content: string.Empty, cancellationToken: cancellationToken);
            }

            // A null or default leaseId lets the lease client choose the id. Passing an existing
            // id reuses that id when acquiring.
            var leaseClient = blobClient.GetBlobLeaseClient(leaseId);

            return await leaseClient.AcquireLease(duration, maxTimeToWait, cancellationToken);
        }
        
        /// <summary>
        /// Acquire a lease on an append blob. If the blob does not exist, it will be created so that a lease can be placed on it.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="duration">
        /// Specifies the duration of the lease, in seconds, or specify -1 for a lease that never expires. 
        /// A non-infinite lease can be between 15 and 60 seconds.
        /// </param>
        /// <param name="maxTimeToWait">The maximum amount of time to attempt to acquire the lease.</param>
        /// <param name="leaseId">Lease ID to use if already leased.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<string> AcquireAppendLease(this BlobContainerClient containerClient, string blobPath,
            TimeSpan duration, TimeSpan maxTimeToWait, string leaseId = default,
            CancellationToken cancellationToken = default)
        {
            // The blob is created as an append blob so later AppendBlock calls under this lease
            // are accepted. A block blob at the same path would reject appends.
            var appendClient = containerClient.GetAppendBlobClient(blobPath);
            if (!await appendClient.ExistsAsync(cancellationToken))
            {
                // Called without the cancellation token, and with no headers or metadata.
                await appendClient.CreateAsync();
            }

            var leaseClient = appendClient.GetBlobLeaseClient(leaseId);

            return await leaseClient.AcquireLease(duration, maxTimeToWait, cancellationToken);
        }
        
        /// <summary>
        /// Acquire a lease on a blob, retrying until the lease is acquired or the wait time has elapsed.
        /// </summary>
        /// <param name="leaseClient">Blob lease client</param>
        /// <param name="duration">
        /// Specifies the duration of the lease, in seconds, or specify -1 for a lease that never expires. 
        /// A non-infinite lease can be between 15 and 60 seconds.
        /// </param>
        /// <param name="maxTimeToWait">The maximum amount of time to attempt to acquire the lease.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<string> AcquireLease(this BlobLeaseClient leaseClient,
            TimeSpan duration, TimeSpan maxTimeToWait, CancellationToken cancellationToken = default)
        {
            // Retries acquisition every 500 ms until the lease is taken, the wait budget runs out,
            // or cancellation is requested. The loop body always runs at least once, so a zero
            // maxTimeToWait still makes one attempt.
            string leaseId = null;
            var retryDelay = TimeSpan.FromMilliseconds(500);

            bool gotLease = false;
            var watch = new Stopwatch();
            watch.Start();

            Exception failureException;
            do
            {
                // Cleared at the start of each pass, so only the last attempt's failure decides
                // whether an exception is thrown. A failed attempt followed by a success returns
                // the lease id normally.
                failureException = null;
                // When cancellation ends the loop before any attempt fails, failureException stays
                // null and null is returned instead of a lease id. Callers must handle a null
                // lease id.
                if (cancellationToken.IsCancellationRequested)
                    break;
                
                try
                {
                    var leaseResult = await leaseClient.AcquireAsync(duration, cancellationToken: cancellationToken);
                    leaseId = leaseResult.Value.LeaseId;
                    gotLease = true;
                }
                catch (RequestFailedException e)
                {
                    failureException = e;
                }

                // No delay follows a success, so a lease that is taken is returned at once.
                if (!gotLease && !cancellationToken.IsCancellationRequested)
                {
                    // The delay ignores the token, so cancellation can take up to 500 ms to be
                    // noticed. The next loop check then ends the loop.
                    await Task.Delay(retryDelay);
                }
            } while ((!gotLease) && watch.Elapsed < maxTimeToWait && !cancellationToken.IsCancellationRequested);

            // Only the last RequestFailedException is wrapped. Other exception types from
            // AcquireAsync, such as cancellation, are not caught here and propagate unchanged.
            if (failureException != null)
                throw new BlobLeaseException("Unable to acquire lease.", failureException);

            return leaseId;
        }

        /// <summary>
        /// Releases a lease on a blob.
        /// </summary>
        /// <param name="blobClient">Blob client</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="leaseId">The lease id.</param>
        /// <param name="ignoreIfNotExist">If true, will not throw an exception if the blob does not exist.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task ReleaseLease(this BlobBaseClient blobClient, string blobPath, string leaseId,
            bool ignoreIfNotExist = true, CancellationToken cancellationToken = default)
        {
            // Releasing on a missing blob is treated as already released by default. When
            // ignoreIfNotExist is false, a missing blob raises BlobNotFoundException instead.
            if (!await blobClient.ExistsAsync(cancellationToken))
            {
                if (ignoreIfNotExist)
                    return;

                throw new BlobNotFoundException(blobClient.BlobContainerName, blobPath);
            }
            try
            {
                var leaseClient = blobClient.GetBlobLeaseClient(leaseId);
                await leaseClient.ReleaseAsync(cancellationToken: cancellationToken);
            }
            catch (RequestFailedException e)
            {
                // Wrapped so callers catch a single lease exception type for both acquire and
                // release failures.
                throw new BlobLeaseException("Unable to release lease.", e);
            }
        }
        
        /// <summary>
        /// Acquires a lease on a blob and executes an [async] lambda statement.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="func">Lambda that has Blob Path and Blob Lease parameters.</param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<T> WithLease<T>(this BlobContainerClient containerClient, string blobPath,
            Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait,
            CancellationToken cancellationToken)
        {
            // Validated before acquisition, so bad times fail without creating the blob or taking
            // a lease.
            CheckLeaseTimes(leaseDuration, maxTimeToWait);
            // Blocks up to maxTimeToWait. If the blob is missing it is created empty first, so
            // this call can create a blob as a side effect.
            var leaseId = await containerClient.AcquireLease(blobPath, leaseDuration, maxTimeToWait, cancellationToken: cancellationToken);

            // The lease is released in the finally block even when func throws, so a failed
            // operation does not hold the blob until the lease expires.
            try
            {
                return await func(blobPath, leaseId, cancellationToken);
            }
            finally
            {
                var blobClient = containerClient.GetBlobClient(blobPath);
                // Passes the caller's token. If that token is already cancelled, the release
                // itself can fail and leave the lease to time out.
                await blobClient.ReleaseLease(blobPath, leaseId, cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Acquires a lease on a append blob and executes an [async] lambda statement.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides.</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="func">Lambda that has Blob Path and Blob Lease parameters.</param>
        /// <param name="leaseDuration"></param>
        /// <param name="maxTimeToWait"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<T> WithAppendLease<T>(this BlobContainerClient containerClient, string blobPath,
            Func<string, string, CancellationToken, Task<T>> func, TimeSpan leaseDuration, TimeSpan maxTimeToWait,
            CancellationToken cancellationToken)
        {
            CheckLeaseTimes(leaseDuration, maxTimeToWait);
            // An explicit null lease id lets the lease client propose its own id.
            var leaseId = await containerClient.AcquireAppendLease(blobPath, leaseDuration, maxTimeToWait, null, cancellationToken);

            try
            {
                return await func(blobPath, leaseId, cancellationToken);
            }
            finally
            {
                // An append blob client is used for the release, matching the kind of blob the
                // lease was taken on.
                var blobClient = containerClient.GetAppendBlobClient(blobPath);
                await blobClient.ReleaseLease(blobPath, leaseId, cancellationToken: cancellationToken);
            }
        }

        #endregion Lease
        
        #region SAS

        /// <summary>
        /// Gets the full uri, including SAS, for the container.
        /// </summary>
        /// <param name="containerClient">The blob container.</param>
        /// <param name="accountKey">Account key for the storage account.</param>
        /// <param name="startsOn">Date/time the SAS becomes valid.</param>
        /// <param name="expiresOn">Date/time the SAS expires.</param>
        /// <param name="permissions">Container permissions to be granted to the user of the SAS.</param>
        /// <returns></returns>
        public static string GetContainerSas(this BlobContainerClient containerClient,
            string accountKey, 
            DateTimeOffset startsOn, DateTimeOffset expiresOn, 
            BlobContainerSasPermissions permissions)
        {
            // The SAS is signed with the account key passed in. The client's own credentials are
            // not used.
            return BlobHelper.GetContainerSas(containerClient.Name, containerClient.AccountName, accountKey, startsOn, expiresOn, permissions);
        }
        
        /// <summary>
        /// Gets the full uri, including SAS, for the container.
        /// </summary>
        /// <param name="client">The blob client.</param>
        /// <param name="accountKey">Account key for the storage account.</param>
        /// <param name="startsOn">Date/time the SAS becomes valid.</param>
        /// <param name="expiresOn">Date/time the SAS expires.</param>
        /// <param name="permissions">Container permissions to be granted to the user of the SAS.</param>
        /// <returns></returns>
        public static string GetContainerSas(this BlobClient client,
            string accountKey, 
            DateTimeOffset startsOn, DateTimeOffset expiresOn, 
            BlobContainerSasPermissions permissions)
        {
            return BlobHelper.GetContainerSas(client.BlobContainerName, client.AccountName, accountKey, startsOn, expiresOn, permissions);
        }
        
        /// <summary>
        /// Gets the full uri, including SAS, for the blob.
        /// </summary>
        /// <param name="containerClient">The container in which the blob resides</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="accountKey">Account key for the storage account.</param>
        /// <param name="startsOn">Date/time the SAS becomes valid.</param>
        /// <param name="expiresOn">Date/time the SAS expires.</param>
        /// <param name="permissions">Blob permissions to be granted to the user of the SAS.</param>
        /// <returns></returns>
        public static string GetBlobSas(this BlobContainerClient containerClient, string blobPath,
            string accountKey, 
            DateTimeOffset startsOn, DateTimeOffset expiresOn, 
            BlobSasPermissions permissions)
        {
            return BlobHelper.GetBlobSas(containerClient.Name, containerClient.AccountName, accountKey, blobPath, startsOn, expiresOn, permissions);
        }
        
        /// <summary>
        /// Gets the full uri, including SAS, for the blob.
        /// </summary>
        /// <param name="client">The blob client</param>
        /// <param name="blobPath">The path to the blob, including the blob name.</param>
        /// <param name="accountKey">Account key for the storage account.</param>
        /// <param name="startsOn">Date/time the SAS becomes valid.</param>
        /// <param name="expiresOn">Date/time the SAS expires.</param>
        /// <param name="permissions">Blob permissions to be granted to the user of the SAS.</param>
        /// <returns></returns>
        public static string GetBlobSas(this BlobClient client, string blobPath,
            string accountKey, 
            DateTimeOffset startsOn, DateTimeOffset expiresOn, 
            BlobSasPermissions permissions)
        {
            return BlobHelper.GetBlobSas(client.BlobContainerName, client.AccountName, accountKey, blobPath, startsOn, expiresOn, permissions);
        }

        #endregion SAS

        #region Utility Methods

        /// <summary>
        /// Percent-encoded slashes are turned back into real slashes so the returned URI shows the
        /// blob path as nested segments. For example, ".../box/a%2Fb.json" becomes
        /// ".../box/a/b.json". Every other escape sequence in the URI is left as it is.
        /// </summary>
        public static Uri NormalizeBlobPath(this Uri uri)
        {
            return new Uri(uri.ToString().Replace("%2F", "/"));
        }

        /// <summary>
        /// Guards the lease wrappers. The wait budget must be at least as long as the lease, and an
        /// infinite lease is refused so the lease always expires on its own even if the release in
        /// the finally block fails. For example, a 30 s lease with a 20 s wait throws, while a 30 s
        /// lease with a 30 s wait is accepted.
        /// </summary>
        private static void CheckLeaseTimes(TimeSpan leaseDuration, TimeSpan maxTimeToWait)
        {
            if (maxTimeToWait < leaseDuration)
                throw new ArgumentException("Lease wait time must be greater than duration.");
            // Checked after the comparison above. The order makes no difference to which inputs
            // are rejected, only to which message is shown.
            if (leaseDuration == BlobLeaseClient.InfiniteLeaseDuration)
                throw new ArgumentException("Lease duration may not be infinite.");
        }

        #endregion Utility Methods
    }
}
