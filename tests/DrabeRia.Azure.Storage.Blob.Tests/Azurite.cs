using System;

namespace DrabeRia.Azure.Storage.Blob.Tests
{
    /// <summary>
    /// The Azurite blob service the tests run against (AZURITE_BLOB_ENDPOINT, path-style, account last).
    /// </summary>
    internal static class Azurite
    {
        public static readonly string Endpoint =
            (Environment.GetEnvironmentVariable("AZURITE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/devstoreaccount1").TrimEnd('/');

        public static readonly string AccountName = new Uri(Endpoint).Segments[^1];

        // Azurite's published development account key.
        public const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public static readonly string ConnectionString =
            $"DefaultEndpointsProtocol=http;AccountName={AccountName};AccountKey={AccountKey};BlobEndpoint={Endpoint};";

        public static string NewContainer() => "t" + Guid.NewGuid().ToString("N");

        public static IAzureBlobClient NewClient() => new BlobClientProvider(ConnectionString).GetBlobClient(NewContainer());

        /// <summary>
        /// The host-style form of a blob URI, as Azure (and Azurite's production-style URLs) give it.
        /// </summary>
        public static Uri HostStyleUri(string container, string escapedPath)
        {
            var endpoint = new Uri(Endpoint);
            return new Uri($"{endpoint.Scheme}://{AccountName}.blob.localhost:{endpoint.Port}/{container}/{escapedPath}");
        }
    }
}
