using Azure.Storage.Blobs;
using DrabeRia.Azure.Storage.Blob;
using Mobile.Common.Models;

namespace Mobile.Core.Helpers;

/// <summary>
/// A provider without a connection string: every blob is reached through a shared access
/// signature.
/// </summary>
public class CustomBlobClientProvider : BlobClientProvider, ICustomBlobClientProvider
{
    public BlobClient GetAzureBlobClient(string blobName, SharedAccessSignature sas, BlobClientOptions options) =>
        new BlobClient(new Uri($"{sas.ContainerUrl}/{blobName}{sas.Signature}"), options);
}
