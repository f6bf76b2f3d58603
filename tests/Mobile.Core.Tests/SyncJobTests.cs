using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.Tests.WebServiceJobs;
using Microsoft.Extensions.Configuration;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using Mobile.Core;
using Mobile.Core.Clients;
using Mobile.Core.Services;
using Newtonsoft.Json.Linq;

namespace Mobile.Core.Tests
{
    using Services = Client.Core.Helpers.Services;

    /// <summary>
    /// The jobs of the new sync engine, each through AppStartup's container and Client.Core's
    /// ServiceManager as the program wires them, against the server stand-in with the newsync
    /// feature on. File bytes need Azurite at AZURITE_BLOB_ENDPOINT.
    /// </summary>
    [Collection(MobileServerCollection.Name)]
    public sealed class SyncJobTests : IDisposable
    {
        const string TemplateId = "44444444-0000-0000-0000-000000000001";
        const string GroupId = "33333333-0000-0000-0000-000000000001";

        readonly MobileServer server;
        readonly MobileApp app;

        public SyncJobTests(MobileServer server)
        {
            this.server = server;
            server.Reset();
            app = new MobileApp();
        }

        public void Dispose() => app.Dispose();

        [Fact]
        public async Task SignInRunsTheFullSync()
        {
            await app.SignIn("alice@example.test", "alice-pass");

            Assert.True(Services.Get<ISyncService>().IsFullSyncCompleted());
            Assert.Contains(Services.Get<ITemplateService>().GetAllTemplates(), x => x.Id == Guid.Parse(TemplateId));
            Assert.NotEqual(Guid.Empty, Services.Get<IDeviceService>().GetDbDevice().Id);
        }

        [Fact]
        public async Task IncrementalSyncBringsAChangedTemplateAndANewForm()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var bob = await server.SignIn("bob@example.test", "bob-pass");
            var formId = await server.SaveForm(bob, GroupId);
            var template = (JObject)(await server.Send(HttpMethod.Get, "/internal/mobile/templates/sync/templates", bob))[0];
            template["Name"] = "Site inspection v2";
            await server.Send(HttpMethod.Put, "/internal/mobile/templates/" + TemplateId, bob, template);

            await app.Sync(ExecuteSyncType.Incremental);

            Assert.Equal("Site inspection v2", Services.Get<ITemplateService>().Get(Guid.Parse(TemplateId)).Name);
            Assert.NotNull(Services.Get<IFormService>().Get(formId)?.Value);
        }

        [Fact]
        public async Task SavedFormReachesTheServer()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var formManager = Services.Get<FormManager>();
            var form = await formManager.GetNewForm(TemplateId);

            await app.Sync(() => formManager.Save(form, trySync: true));

            var onServer = await server.Send(HttpMethod.Post, "/internal/mobile/forms/getbatch", await server.SignIn("alice@example.test", "alice-pass"),
                new JObject { ["FormIds"] = new JArray(form.Id.ToString()) });
            Assert.Equal(TemplateId, (string)onServer[0]["TemplateId"]);
        }

        [Fact]
        public async Task FileGoesUpAndComesBackThroughTheSas()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var fileSystem = Services.Get<IFileSystemClient>();
            var fileClient = Services.Get<IFileClient>();
            var fileId = Guid.NewGuid();
            var bytes = Encoding.UTF8.GetBytes("photo bytes " + fileId);
            await fileSystem.SaveFile(bytes, "upload.jpg");

            var url = await fileClient.UploadFileToBlob(new FileDbo { Id = fileId }, "upload.jpg", bytes, CancellationToken.None);
            var downloaded = await fileClient.DownloadIfNotExists(fileId);

            Assert.Contains(fileId.ToString(), url.ToString());
            Assert.Equal(bytes, downloaded.FileContent);
        }

        [Fact]
        public async Task DataSourceRowsAreDownloadedAndLookedUp()
        {
            await app.SignIn("alice@example.test", "alice-pass");

            var database = Services.Get<Database>();

            Assert.Contains("North depot", database.GetDataSourceRow("S1", "Sites").Value);
            Assert.Equal(new[] { "North depot", "North quay" }, database.GetDataSourceRowKeys("north", "Sites", null, "Index1", 10));
        }

        [Fact]
        public async Task RevokedDeviceIsSignedOut()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var device = Services.Get<IDeviceService>().GetDbDevice();
            var other = await server.SignIn("alice@example.test", "alice-pass");
            await server.Send(HttpMethod.Post, "/internal/mobile/sync/full", other, new JObject { ["SerialNumber"] = "other-device" });
            await server.Send(HttpMethod.Post, $"/mobileapp/devices/{device.Id}/replace", other, new JObject { ["SerialNumber"] = "other-device" });

            Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent { SyncType = ExecuteSyncType.Incremental, TriggeredBy = SyncTrigger.Manual });

            await ClientApp.WaitUntil(() => !app.CredentialStore.IsLoggedIn);
        }

        [Fact]
        public async Task FullSyncRequiredAnswerRunsAFullSync()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var serialNumber = Services.Get<IDeviceService>().GetDbDevice().SerialNumber;
            // After a reset the server knows the device only from a sign-in, not from a full sync.
            server.Reset();
            var login = await server.Send(HttpMethod.Post, "/mobileapp/sync/login", await server.SignIn("alice@example.test", "alice-pass"),
                new JObject { ["SerialNumber"] = serialNumber });
            var deviceId = Guid.Parse((string)login["Entity"]["Device"]["Id"]);

            Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent { SyncType = ExecuteSyncType.Incremental, TriggeredBy = SyncTrigger.Manual });

            await ClientApp.WaitUntil(() => Services.Get<IDeviceService>().GetDbDevice()?.Id == deviceId);
        }
    }

    [CollectionDefinition(Name)]
    public class MobileServerCollection : ICollectionFixture<MobileServer>
    {
        public const string Name = "Server stand-in with the new sync";
    }

    /// <summary>
    /// Runs stubs/ServerStub on a free 127.0.0.1 port, from its seed with the newsync and
    /// newdatasourcesync features on, and builds AppStartup's container pointed at it (once a
    /// process, as the program does).
    /// </summary>
    public sealed class MobileServer : IDisposable
    {
        readonly Process process;
        readonly string folder = Path.Combine(Path.GetTempPath(), "mobile-core-server-" + Guid.NewGuid().ToString("N"));
        readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public string BaseUrl { get; }

        public MobileServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            Directory.CreateDirectory(Path.Combine(folder, "SeedFiles"));
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "SeedFiles")))
            {
                File.Copy(file, Path.Combine(folder, "SeedFiles", Path.GetFileName(file)));
            }
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            foreach (var client in seed["Clients"])
            {
                client["Client"]["Features"]["NewSync"] = true;
                client["Client"]["Features"]["newdatasourcesync"] = true;
            }
            File.WriteAllText(Path.Combine(folder, "seed.json"), seed.ToString());

            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "ServerStub.dll"), "--urls", BaseUrl, "--ServerStub:SeedFile", Path.Combine(folder, "seed.json"),
                         "--ServerStub:BlobEndpoint", System.Environment.GetEnvironmentVariable("AZURITE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/devstoreaccount1" })
            {
                start.ArgumentList.Add(argument);
            }
            process = Process.Start(start);
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            ClientApp.WaitUntil(() =>
            {
                try
                {
                    return http.GetAsync(BaseUrl + "/mobileapp/configuration").Result.IsSuccessStatusCode;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }).Wait();

            Logger.LogManager ??= new LogManager();
            AppStartup.Initialize(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                { "HostingEnvironment:Routes:SyncService", BaseUrl + "/" },
                { "HostingEnvironment:Routes:APIM", BaseUrl + "/internal/mobile" },
                { "MaxRecentItems", "10" }
            }).Build());
        }

        public void Reset() => http.PostAsync(BaseUrl + "/reset", null).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// Signs in as another device would, returning its access token.
        /// </summary>
        public async Task<string> SignIn(string username, string password)
        {
            var verifier = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var redirectUri = BaseUrl + "/login?mobileredirect=true";
            var response = await http.PostAsync(BaseUrl + "/connect/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", "mobileapp" }, { "redirect_uri", redirectUri }, { "code_challenge", challenge }, { "username", username }, { "password", password }
            }));
            var code = response.Headers.Location.Query.Split("code=")[1].Split('&')[0];
            var token = await http.PostAsync(BaseUrl + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" }, { "code", code }, { "client_id", "mobileapp" }, { "client_secret", "mobileapp-secret" },
                { "redirect_uri", redirectUri }, { "code_verifier", verifier }
            }));
            return (string)JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"];
        }

        /// <summary>
        /// A form that another user saves through the gateway, as the older app does.
        /// </summary>
        public async Task<Guid> SaveForm(string accessToken, string groupId)
        {
            var id = Guid.NewGuid();
            var form = new JObject { ["Id"] = id, ["n"] = "Form " + id, ["t"] = "44444444-0000-0000-0000-000000000001", ["templateVersionId"] = "44444444-0000-0000-0001-000000000001", ["g"] = groupId };
            await Send(HttpMethod.Put, "/mobileapp/forms/" + id, accessToken, new JObject { ["Form"] = form });
            return id;
        }

        public async Task<JToken> Send(HttpMethod method, string path, string accessToken, JToken body = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path) { Content = body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync();
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The program's start (015 MauiProgram and Main) with the in-memory platform parts of the
    /// Client.Core tests: ServiceManager, then AppStartup.InitializeServices, then Start.
    /// </summary>
    public sealed class MobileApp : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "mobile-core-tests-" + Guid.NewGuid().ToString("N"));

        public ServiceManager ServiceManager { get; }
        public TestCredentialStore CredentialStore { get; } = new TestCredentialStore();

        public MobileApp()
        {
            Directory.CreateDirectory(root);
            JargonManager.Instance = new JargonManager("en-US");
            EncapsulatedRegistry<Alert>.RegisterCreateInstanceType(typeof(TestAlert));
            EncapsulatedRegistry<FullScreenAlert>.RegisterCreateInstanceType(typeof(TestFullScreenAlert));
            EncapsulatedRegistry<Browser>.RegisterCreateInstanceType(typeof(TestBrowser));
            Services.Set<NavigationManager>(new TestNavigationManager());
            Services.Set<NotificationManager>(new TestNotificationManager());
            Services.Set(new UserTrackingManager("Android"));

            ServiceManager = new ServiceManager(new TestFileManager(root), new TestDeviceManager(), new TestLocationManager(),
                action => Task.Run(action), CredentialStore, new TestConnectionManager(), Logger.LogManager);
            // The environment is cached statically; this applies the configured routes again.
            EnvironmentInfoManager.SetEnvironmentInfo(Client.Core.BusinessLayer.Environment.Production);
            ServiceManager.Initialize().Wait();
            AppStartup.InitializeServices().Wait();
            ServiceManager.Start().Wait();
        }

        /// <summary>
        /// Signs in through the sign-in page and waits for the full sync and the download after it.
        /// </summary>
        public async Task SignIn(string username, string password)
        {
            TestBrowser.Username = username;
            TestBrowser.Password = password;
            TestBrowser.Done = new TaskCompletionSource<bool>();
            await Sync(() =>
            {
                Services.Get<LoginManager>().LoginFromButton(false);
                TestBrowser.Done.Task.Wait(TimeSpan.FromSeconds(30));
            }, () => Services.Get<ISyncService>().IsFullSyncCompleted());
        }

        public Task Sync(ExecuteSyncType syncType) =>
            Sync(() => Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent { SyncType = syncType, TriggeredBy = SyncTrigger.Manual }));

        /// <summary>
        /// Starts a sync and waits for the next successful end of one (once the condition holds).
        /// </summary>
        public async Task Sync(Action start, Func<bool> condition = null)
        {
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var subscription = Services.Get<IEventBroker>().Subscribe<SyncEndedEvent>(x =>
            {
                if (x.State == Mobile.Common.Enums.SyncStatusStates.SyncSuccess && (condition?.Invoke() ?? true))
                {
                    ended.TrySetResult(true);
                }
            });
            start();
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The end is announced just before the sync clears its running flag; a sync asked for
            // in that moment would be put off by the scheduler.
            await Task.Delay(200);
        }

        public void Dispose()
        {
            Services.Get<ISyncScheduler>().Stop();
            ServiceManager.Stop();
            Services.Remove<SyncManager>();
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
