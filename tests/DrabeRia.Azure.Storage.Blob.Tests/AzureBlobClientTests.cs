using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;

namespace DrabeRia.Azure.Storage.Blob.Tests
{
    public class AzureBlobClientTests
    {
        private class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Fifteen seconds is the shortest finite lease the blob service grants. The same value is
        /// also passed as the maximum wait, because WithLease refuses a wait shorter than the
        /// lease.
        /// </summary>
        private static readonly TimeSpan Lease = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task Content_round_trips_as_json_with_metadata_and_headers()
        {
            var client = Azurite.NewClient();
            var metadata = new Dictionary<string, string> { ["kind"] = "form" };

            await client.WriteContent("a.json", new Item { Name = "x", Count = 3 }, metadata,
                new BlobHttpHeaders { ContentType = "application/json" });

            var item = await client.ReadContent<Item>("a.json");
            Assert.Equal(("x", 3), (item.Name, item.Count));
            var props = await client.GetBlobProperties("a.json");
            Assert.Equal("form", props.Metadata["kind"]);
            Assert.Equal("application/json", props.ContentType);
        }

        [Fact]
        public async Task Bytes_and_streams_round_trip()
        {
            var client = Azurite.NewClient();
            // Values wrap at 256 when cast, e.g. 300 becomes 44, giving a repeating 0 to 255
            // pattern.
            var bytes = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();

            await client.WriteBytes("a.bin", bytes);
            await client.WriteStream("b.bin", new MemoryStream(bytes));

            Assert.Equal(bytes, await client.ReadBytes("a.bin"));
            using var read = new MemoryStream();
            await (await client.ReadStream("b.bin")).CopyToAsync(read);
            Assert.Equal(bytes, read.ToArray());
        }

        [Fact]
        public async Task Appends_add_to_the_end_of_an_append_blob_with_or_without_a_lease()
        {
            var client = Azurite.NewClient();

            await client.AppendString("log.txt", "one\r\n");
            await client.WithAppendLease("log.txt", (path, leaseId) => client.AppendContent(path, new Item { Name = "two" }, leaseId),
                Lease, Lease);

            // AppendContent writes the item as JSON followed by CRLF, and the unset Count still
            // appears as 0.
            Assert.Equal("one\r\n{\"Name\":\"two\",\"Count\":0}\r\n", await client.ReadString("log.txt"));
        }

        [Fact]
        public async Task Lease_blocks_other_writers_until_released()
        {
            var client = Azurite.NewClient();
            var leaseId = await client.AcquireLease("a.txt", Lease, TimeSpan.Zero);

            // While the lease is held, a write without its id is refused by the service.
            await Assert.ThrowsAsync<RequestFailedException>(() => client.WriteString("a.txt", "no lease"));
            await client.WriteString("a.txt", "leased", leaseId);
            Assert.Equal("leased", await client.ReadString("a.txt"));

            await client.ReleaseLease("a.txt", leaseId);
            await client.WriteString("a.txt", "free");
            Assert.Equal("free", await client.ReadString("a.txt"));
        }

        [Fact]
        public async Task Acquiring_a_held_lease_waits_for_release_or_gives_up_after_max_wait()
        {
            var client = Azurite.NewClient();
            var leaseId = await client.AcquireLease("a.txt", Lease, TimeSpan.Zero);

            var watch = Stopwatch.StartNew();
            await Assert.ThrowsAsync<BlobLeaseException>(() => client.AcquireLease("a.txt", Lease, TimeSpan.FromSeconds(1)));
            // Giving up must not happen before the one-second maximum wait has passed.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1));

            // This acquire may wait up to the full lease length. After one second it must still be
            // pending behind the lease taken above, and only the release lets it finish.
            var waiting = client.AcquireLease("a.txt", Lease, Lease);
            await Task.Delay(1000);
            Assert.False(waiting.IsCompleted);
            await client.ReleaseLease("a.txt", leaseId);
            Assert.False(string.IsNullOrEmpty(await waiting));
        }

        [Fact]
        public async Task WithLease_releases_after_the_work_and_refuses_a_wait_shorter_than_the_lease()
        {
            var client = Azurite.NewClient();

            await client.WithLease("a.txt", (path, leaseId) => client.WriteString(path, "inside", leaseId), Lease, Lease);
            await client.WriteString("a.txt", "after");

            Assert.Equal("after", await client.ReadString("a.txt"));
            // A one-second wait against a fifteen-second lease is rejected before any work runs,
            // so b.txt is never created.
            await Assert.ThrowsAsync<ArgumentException>(() =>
                client.WithLease("b.txt", (path, leaseId) => Task.CompletedTask, Lease, TimeSpan.FromSeconds(1)));
            Assert.False(await client.BlobExists("b.txt"));
        }

        [Fact]
        public async Task List_exists_properties_copy_and_delete()
        {
            var client = Azurite.NewClient();
            await client.WriteString("a/1.txt", "one");
            await client.WriteString("a/2.txt", "two");
            await client.WriteString("b/3.txt", "three");

            // Listing order is not asserted, so names are sorted. The "a/" prefix leaves out
            // b/3.txt.
            Assert.Equal(new[] { "a/1.txt", "a/2.txt" }, (await client.ListBlobNames("a/")).OrderBy(x => x));
            // The exact count holds only because this client's container contains just the three
            // blobs written here.
            Assert.Equal(3, (await client.ListBlobNames()).Count());

            await client.SetBlobMetadata("a/1.txt", new Dictionary<string, string> { ["m"] = "1" });
            await client.SetBlobHttpHeaders("a/1.txt", new BlobHttpHeaders { ContentType = "text/plain" });
            var props = await client.GetBlobProperties("a/1.txt");
            Assert.Equal(("1", "text/plain"), (props.Metadata["m"], props.ContentType));

            // The source is addressed by a SAS URI valid for an hour. The read below expects the
            // copy to have finished once this returns.
            await client.StartAsyncBlobCopy("c.txt", client.GetBlobUriWithSas("a/1.txt", DateTimeOffset.UtcNow.AddHours(1)));
            Assert.Equal("one", await client.ReadString("c.txt"));

            await client.Delete("a/1.txt");
            Assert.False(await client.BlobExists("a/1.txt"));
        }

        [Fact]
        public async Task Account_container_and_blob_sas_grant_their_scope()
        {
            var client = Azurite.NewClient();
            await client.WriteString("a.txt", "data");
            var name = client.ContainerName;
            var expires = DateTimeOffset.UtcNow.AddHours(1);
            // Start is set five minutes back so the SAS is already valid if the emulator's clock
            // lags the test host's.
            var start = DateTimeOffset.UtcNow.AddMinutes(-5);

            var accountSas = BlobHelper.GetAccountSas(Azurite.ConnectionString, start, expires, AccountSasPermissions.Read | AccountSasPermissions.List);
            var containerSas = BlobHelper.GetContainerSas(Azurite.ConnectionString, name, start, expires, BlobContainerSasPermissions.List);
            var blobSas = client.GetBlobSas("a.txt", expires);

            Assert.True((await new BlobServiceClient(new Uri($"{Azurite.Endpoint}?{accountSas}")).GetBlobContainerClient(name).ExistsAsync()).Value);
            Assert.Equal("a.txt", (await new BlobContainerClient(new Uri($"{Azurite.Endpoint}/{name}?{containerSas}")).ListBlobNames()).Single());
            var blob = new BlobClient(new Uri($"{Azurite.Endpoint}/{name}/a.txt?{blobSas}"));
            Assert.Equal("data", await blob.ReadString());
            // The SAS from GetBlobSas without a permission argument allows reading this blob but
            // not writing it.
            await Assert.ThrowsAsync<RequestFailedException>(() => blob.WriteString("read only"));
        }

        [Fact]
        public async Task Writing_over_an_existing_blob_without_overwrite_or_reading_a_missing_one_throws()
        {
            var client = Azurite.NewClient();
            await client.WriteString("a.txt", "first");

            await Assert.ThrowsAsync<BlobAlreadyExistsException>(() => client.WriteString("a.txt", "second", overwrite: false));
            Assert.Equal("first", await client.ReadString("a.txt"));
            await Assert.ThrowsAsync<BlobNotFoundException>(() => client.ReadString("missing.txt"));
            await Assert.ThrowsAsync<BlobNotFoundException>(() => client.GetBlobProperties("missing.txt"));
            // Appending with a lease id to a missing blob reports not found, and the message names
            // the container.
            var leased = await Assert.ThrowsAsync<BlobNotFoundException>(() => client.AppendString("missing.log", "x", Guid.NewGuid().ToString()));
            Assert.Contains($"container = {client.ContainerName}", leased.Message);
        }
    }
}
