/*
 * Hands out blob clients for one storage account whose connection string is fixed at construction.
 * The container-name and URI GetBlobClient overloads need that string and throw
 * InvalidOperationException when it is null or blank. URI overloads read the container from the
 * first path segment, then join and unescape the remaining segments into the blob path. URI-client
 * and container-SAS overloads never read the connection string.
 */
using System;
using System.Linq;
using System.Net;

namespace DrabeRia.Azure.Storage.Blob
{
    public class BlobClientProvider : IBlobClientProvider
    {
        /// <summary>
        /// Stays null when built with the parameterless constructor, which makes the container-name
        /// and URI GetBlobClient overloads throw.
        /// </summary>
        private readonly string _storageAccountConnectionString;

        public BlobClientProvider()
        {
        }

        /// <summary>
        ///     Create a BlobClientProvider specifying a connection string. This string provides
        ///     the information to be able to connect to an Azure Storage account.
        /// </summary>
        /// <param name="storageAccountConnectionString"></param>
        public BlobClientProvider(string storageAccountConnectionString)
        {
            _storageAccountConnectionString = storageAccountConnectionString;
        }

        public IAzureBlobClient GetBlobClient(string containerName)
        {
            if (string.IsNullOrWhiteSpace(_storageAccountConnectionString))
                throw new InvalidOperationException("GetBlobClient requires a connection string - register the provider with services.AddBlobClientProvider(connection string)");

            return new AzureBlobClient(_storageAccountConnectionString, containerName);
        }

        public IAzureBlobClient GetBlobClient(Uri blobUri, out string blobPath)
        {
            if (string.IsNullOrWhiteSpace(_storageAccountConnectionString))
                throw new InvalidOperationException("GetBlobClient requires a connection string - register the provider with services.AddBlobClientProvider(connection string)");
            if (blobUri.Segments.Length < 2)
                throw new ArgumentException("Uri has too few segments");
            var containerName = blobUri.Segments[1];

            blobPath = string.Join(string.Empty,blobUri.Segments.Skip(2));
            blobPath = Uri.UnescapeDataString(blobPath);

            return new AzureBlobClient(_storageAccountConnectionString, containerName);
        }

        public IAzureBlobClient GetBlobClient(Uri blobUri)
        {
            // Discards the parsed path, but runs the same checks and throws the same exceptions as
            // the two-argument overload.
            return GetBlobClient(blobUri, out string path);
        }

        public IAzureBlobClient GetBlobClientWithContainerSas(Uri blobContainerUri, string containerSas)
        {
            return new AzureBlobClient(blobContainerUri, containerSas);
        }

        /// <summary>
        /// Needs no connection string; the path is parsed only for the out value, and the whole URI
        /// goes to the client.
        /// </summary>
        public IAzureBlobUriClient GetBlobUriClient(Uri blobUri, out string blobPath)
        {
            if (blobUri.Segments.Length < 2)
                throw new ArgumentException("Uri has too few segments");

            blobPath = string.Join(string.Empty, blobUri.Segments.Skip(2));
            blobPath = Uri.UnescapeDataString(blobPath);

            return new AzureBlobUriClient(blobUri);
        }

        public IAzureBlobUriClient GetBlobUriClient(Uri blobUri)
        {
            return GetBlobUriClient(blobUri, out string path);
        }


        /// <summary>
        ///     Creates and returns a client that works against the specified container.
        /// </summary>
        public IAzureBlobClient GetBlobClient(string connectionString, string containerName)
        {
            // Uses the argument, not this instance's string, so it works on a provider built
            // without one; a blank argument still throws.
            var provider = new BlobClientProvider(connectionString);
            return provider.GetBlobClient(containerName);
        }
    }
}
