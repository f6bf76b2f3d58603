using System;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Sas;
using Microsoft.Extensions.DependencyInjection;

namespace DrabeRia.Azure.Storage.Blob.Tests
{
    public class BlobClientProviderTests
    {
        [Fact]
        public async Task Provider_registered_with_a_connection_string_gives_a_working_container_client()
        {
            var provider = new ServiceCollection().AddBlobClientProvider(Azurite.ConnectionString)
                .BuildServiceProvider().GetRequiredService<IBlobClientProvider>();
            var client = provider.GetBlobClient(Azurite.NewContainer());

            await client.WriteString("a.txt", "hello");

            Assert.True(await client.BlobExists("a.txt"));
            Assert.Equal("hello", await client.ReadString("a.txt"));
        }

        [Fact]
        public async Task Provider_resolves_container_and_decoded_path_from_a_blob_uri()
        {
            var container = Azurite.NewContainer();
            var provider = new BlobClientProvider(Azurite.ConnectionString);
            await provider.GetBlobClient(container).WriteString("dir/a b.txt", "by uri");

            // The percent-encoded space in the URI comes back decoded in blobPath.
            var client = provider.GetBlobClient(Azurite.HostStyleUri(container, "dir/a%20b.txt"), out var blobPath);

            Assert.Equal("dir/a b.txt", blobPath);
            Assert.Equal("by uri", await client.ReadString(blobPath));

            // A plus in the path is a plus, not an encoded space.
            await provider.GetBlobClient(container).WriteString("dir/a+b.txt", "plus");
            client = provider.GetBlobClient(Azurite.HostStyleUri(container, "dir/a+b.txt"), out blobPath);
            Assert.Equal("dir/a+b.txt", blobPath);
            Assert.Equal("plus", await client.ReadString(blobPath));
        }

        [Fact]
        public void Provider_without_connection_string_refuses_container_clients()
        {
            var provider = new BlobClientProvider();

            Assert.Throws<InvalidOperationException>(() => provider.GetBlobClient("box"));
            // Without a connection string even a full blob URI is refused.
            Assert.Throws<InvalidOperationException>(() => provider.GetBlobClient(Azurite.HostStyleUri("box", "a.txt")));
        }

        [Fact]
        public async Task Container_sas_client_reads_and_writes_but_cannot_issue_sas()
        {
            var owner = Azurite.NewClient();
            await owner.WriteString("a.txt", "from owner");
            var sas = owner.GetContainerSas(DateTimeOffset.UtcNow.AddHours(1),
                BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Write | BlobContainerSasPermissions.Create);
            var containerUri = (await owner.GetContainerClient()).Uri;

            var client = new BlobClientProvider().GetBlobClientWithContainerSas(containerUri, sas);

            Assert.Equal("from owner", await client.ReadString("a.txt"));
            await client.WriteString("b.txt", "from sas");
            Assert.Equal("from sas", await owner.ReadString("b.txt"));
            // A client built from a SAS has no account key to sign with, so issuing a new SAS
            // throws.
            Assert.Throws<InvalidOperationException>(() => client.GetBlobSas("a.txt", DateTimeOffset.UtcNow.AddHours(1)));
        }

        [Fact]
        public async Task Blob_sas_uri_client_writes_and_reads_that_blob()
        {
            var owner = Azurite.NewClient();
            // Create and Write are both granted because the blob does not exist until the SAS
            // client writes it.
            var uri = owner.GetBlobUriWithSas("dir/file.bin", DateTimeOffset.UtcNow.AddHours(1),
                BlobSasPermissions.Read | BlobSasPermissions.Write | BlobSasPermissions.Create);
            // A blob SAS cannot create a container, so the owner's client is fetched first. Its
            // result is not used.
            await owner.GetContainerClient();

            // The URI carries both the blob path and the SAS, so the calls below take no path.
            var client = new BlobClientProvider().GetBlobUriClient(uri);
            await client.WriteBytes(Encoding.UTF8.GetBytes("bytes"));

            Assert.True(await client.BlobExists());
            Assert.Equal("bytes", Encoding.UTF8.GetString(await client.ReadBytes()));
            Assert.Equal("bytes", await owner.ReadString("dir/file.bin"));
        }
    }
}
