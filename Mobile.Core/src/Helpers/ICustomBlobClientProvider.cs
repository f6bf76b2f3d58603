/*
 * Extends the blob client provider with a method that builds an Azure BlobClient from a blob name,
 * a shared access signature and client options.
 */
using Azure.Storage.Blobs;
using DrabeRia.Azure.Storage.Blob;
using Mobile.Common.Models;

namespace Mobile.Core.Helpers;

public interface ICustomBlobClientProvider : IBlobClientProvider
{
    BlobClient GetAzureBlobClient(string blobName, SharedAccessSignature sas, BlobClientOptions options);
}
