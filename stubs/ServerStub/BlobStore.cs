// Stand-in for the product's file storage side: file bytes live in the blob store the client is
// pointed at (Azurite, the Azure blob stand-in), under "filestorage/{fileId}" in one container.
// The server hands out SAS signatures for it and puts the seeded files there at start and reset.
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;

namespace ServerStub;

public class BlobStore
{
    public const string Prefix = "filestorage";

    private readonly StorageSharedKeyCredential credential;
    private readonly BlobServiceClient service;
    private readonly BlobContainerClient container;

    public BlobStore(string endpoint, string accountKey, string containerName)
    {
        var options = new BlobClientOptions();
        options.Retry.MaxRetries = 1;
        options.Retry.NetworkTimeout = TimeSpan.FromSeconds(10);
        credential = new StorageSharedKeyCredential(new Uri(endpoint).AbsolutePath.Trim('/'), accountKey);
        service = new BlobServiceClient(new Uri(endpoint), credential, options);
        container = service.GetBlobContainerClient(containerName);
    }

    public string AccountUrl => container.Uri.ToString().Substring(0, container.Uri.ToString().Length - container.Name.Length);
    public string ContainerName => container.Name;
    public string ContainerUrl => container.Uri.ToString();

    public string BlobUrl(Guid fileId) => $"{ContainerUrl}/{Prefix}/{fileId}";

    /// <summary>
    /// Container SAS query string, with its leading '?'.
    /// </summary>
    public string Signature(BlobContainerSasPermissions permissions, DateTimeOffset expiresOn)
    {
        var builder = new BlobSasBuilder { BlobContainerName = container.Name, Resource = "c", ExpiresOn = expiresOn };
        builder.SetPermissions(permissions);
        return "?" + builder.ToSasQueryParameters(credential);
    }

    /// <summary>
    /// A container a device may write its zipped data to for data recovery, with a signature
    /// that lets it create and write blobs for an hour.
    /// </summary>
    public async Task<string> DataRecoveryContainerUrl()
    {
        var recovery = service.GetBlobContainerClient("datarecovery");
        await recovery.CreateIfNotExistsAsync();
        var builder = new BlobSasBuilder { BlobContainerName = recovery.Name, Resource = "c", ExpiresOn = DateTimeOffset.UtcNow.AddHours(1) };
        builder.SetPermissions(BlobContainerSasPermissions.Create | BlobContainerSasPermissions.Write);
        return recovery.Uri + "?" + builder.ToSasQueryParameters(credential);
    }

    public async Task Upload(Guid fileId, byte[] data, string contentType)
    {
        await container.CreateIfNotExistsAsync();
        await container.GetBlobClient($"{Prefix}/{fileId}").UploadAsync(new MemoryStream(data),
            new BlobUploadOptions { HttpHeaders = new BlobHttpHeaders { ContentType = contentType } });
    }

    public async Task<bool> Exists(Guid fileId) => (await container.GetBlobClient($"{Prefix}/{fileId}").ExistsAsync()).Value;

    public async Task<byte[]> Download(Guid fileId)
    {
        var stream = new MemoryStream();
        await container.GetBlobClient($"{Prefix}/{fileId}").DownloadToAsync(stream);
        return stream.ToArray();
    }
}
