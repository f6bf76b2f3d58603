// Stand-in for the product's server, which can't be had: one small program that serves, on
// 127.0.0.1 only, the mobile-app gateway (Gateway.cs, under /mobileapp), the sign-in service
// (SignIn.cs, /connect/authorize, /connect/token, /login) and keeps its data in memory, starting
// from seed.json beside it (POST /reset starts over). File bytes go to the blob store (Azurite);
// the clients' branding images (seed BrandingImageUrl) are served from SeedFiles/ under /branding.
//
// Settings (command line, e.g. --urls http://127.0.0.1:5080 --ServerStub:TokenLifetimeSeconds 120,
// or environment ServerStub__...):
//   urls                             default http://127.0.0.1:5080; loopback addresses only
//   ServerStub:SeedFile              default seed.json beside the program
//   ServerStub:BlobEndpoint          default $AZURITE_BLOB_ENDPOINT, else http://127.0.0.1:10000/devstoreaccount1
//   ServerStub:BlobAccountKey        default Azurite's published development account key
//   ServerStub:BlobContainer         default "files"
//   ServerStub:TokenLifetimeSeconds  default 3600
using System.Net;
using ServerStub;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("ServerStub");

var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
foreach (var url in urls.Split(';'))
{
    var host = new Uri(url.Replace("*", "0.0.0.0").Replace("+", "0.0.0.0")).Host;
    if (!IPAddress.TryParse(host, out var address) || !IPAddress.IsLoopback(address))
    {
        throw new ArgumentException($"The server stand-in listens on 127.0.0.1 only, not on {url}");
    }
}
builder.WebHost.UseUrls(urls);

var store = new DataStore(settings["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
var signIn = new SignIn(store) { TokenLifetimeSeconds = int.Parse(settings["TokenLifetimeSeconds"] ?? "3600") };
var blobs = new BlobStore(
    settings["BlobEndpoint"] ?? Environment.GetEnvironmentVariable("AZURITE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/devstoreaccount1",
    settings["BlobAccountKey"] ?? "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==",
    settings["BlobContainer"] ?? "files");
var seedFilesFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settings["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))), "SeedFiles");

// Puts the seeded files' bytes into blob storage; without storage the rest still works.
async Task SeedBlobs(ILogger logger)
{
    List<FileRecord> files;
    lock (store)
    {
        files = store.Data.Clients.SelectMany(c => c.Files).Where(f => f.SeedFile != null).ToList();
    }
    try
    {
        foreach (var file in files)
        {
            await blobs.Upload(file.Id, await File.ReadAllBytesAsync(Path.Combine(seedFilesFolder, file.SeedFile)), file.ContentType);
        }
    }
    catch (Exception e)
    {
        logger.LogWarning("Seed files not put into blob storage at {url}: {error}", blobs.ContainerUrl, e.Message);
    }
}

var app = builder.Build();
signIn.Map(app);
new Gateway(store, signIn, blobs).Map(app);
app.MapMobileCoreApi(store, signIn, blobs);
app.MapPost("/reset", async () =>
{
    store.Reset();
    await SeedBlobs(app.Logger);
    return Results.Ok();
});
// The app downloads a branding image without signing in.
app.MapGet("/branding/{name}", (string name) => Results.File(Path.Combine(seedFilesFolder, Path.GetFileName(name)), "image/png"));

await SeedBlobs(app.Logger);
app.Run();
