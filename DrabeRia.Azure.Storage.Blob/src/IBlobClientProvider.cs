/*
 * Contract for getting IAzureBlobClient and IAzureBlobUriClient instances from a container name, a
 * blob URI, a container URI with SAS, or an explicit connection string; overloads with an out
 * parameter also return the blob path.
 */
using System;

namespace DrabeRia.Azure.Storage.Blob
{
    public interface IBlobClientProvider
    {
        IAzureBlobClient GetBlobClient(string containerName);
        IAzureBlobClient GetBlobClient(Uri blobUri, out string blobPath);
        IAzureBlobClient GetBlobClient(Uri blobUrih);
        IAzureBlobClient GetBlobClientWithContainerSas(Uri bloContainerbUri, string containerSas);
        IAzureBlobUriClient GetBlobUriClient(Uri blobUri, out string blobPath);
        IAzureBlobUriClient GetBlobUriClient(Uri blobUri);
        /// <summary>
        ///     Creates and returns a client that works against the specified container.
        /// </summary>
        IAzureBlobClient GetBlobClient(string connectionString, string containerName);
    }
}
