/*
 * Runs the web-service client end to end against a ServerStub process. A collection fixture starts
 * that server once on a free loopback port, and each test resets it. ClientApp boots the program's
 * services with in-memory platform classes pointed at the server's routes. Sign-in goes through
 * TestBrowser, which fills in the authorize form over HTTP and passes the app's redirect to
 * AppLaunchUrlProcessor, and WaitForSync hooks OnSyncEndEvent to know when syncs end. The fixture
 * can also act as a second client (PKCE sign-in, direct form reads and writes), so tests compare
 * the app's view with the server's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.Extensions.Options;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client.Core.Tests.WebServiceJobs
{
    /// <summary>
    /// The jobs of the web-service client, each through ServiceManager and SyncManager as the
    /// program wires them, against the server stand-in (stubs/ServerStub) started for the run.
    /// File bytes need Azurite at AZURITE_BLOB_ENDPOINT.
    /// </summary>
    [Collection(ServerStubCollection.Name)]
    public sealed class WebServiceJobTests : IDisposable
    {
        /// <summary>
        /// The template and version ids the tests expect the server to know; the fixture's SaveForm
        /// writes forms with the same two values.
        /// </summary>
        const string TemplateId = "44444444-0000-0000-0000-000000000001";
        const string TemplateVersionId = "44444444-0000-0000-0001-000000000001";

        readonly ServerStubFixture server;
        readonly ClientApp app;

        public WebServiceJobTests(ServerStubFixture server)
        {
            this.server = server;
            // xUnit builds this class afresh for each test while the fixture is shared. Resetting
            // here gives every test the server's starting data, and a new ClientApp re-registers
            // all static services.
            server.Reset();
            app = new ClientApp(server.BaseUrl);
        }

        /// <summary>
        /// Stops the app's services and deletes its folder; the server process lives until the
        /// collection ends.
        /// </summary>
        public void Dispose() => app.Dispose();

        [Fact]
        public void DownloadsTheConfiguration()
        {
            // WaitForConfiguration is synchronous, and its result carries both a status and the
            // parsed configuration.
            var result = Services.Get<ConfigurationManager>().WaitForConfiguration();

            Assert.Equal(WSResult.Success, result.Result);
            // The trailing slash is trimmed because the app's route is stored as the base URL plus
            // "/".
            Assert.Equal(server.BaseUrl, result.Configuration.AccountsUrl.TrimEnd('/'));
        }

        [Fact]
        public async Task SignInRunsTheLoginSync()
        {
            // SignIn returns only after the login sync and the full sync it starts have ended.
            await app.SignIn("alice@example.test", "alice-pass");

            var database = Services.Get<Database>();
            // These asserts check the client id and username the server returned, and that a
            // device id was assigned during sign-in.
            Assert.Equal(Guid.Parse("11111111-0000-0000-0000-000000000001"), app.CredentialStore.Client.Id);
            Assert.Equal("alice@example.test", app.CredentialStore.CurrentUser.Username);
            Assert.NotEqual(Guid.Empty, Services.Get<LoginManager>().Device.Id);
            // The template and item collection can only be in the local database if the login sync
            // downloaded them.
            Assert.NotNull(database.GetTemplateById(TemplateId));
            Assert.NotNull(database.GetItemCollectionById("bbbbbbbb-0000-0000-0000-000000000001"));
        }

        [Fact]
        public async Task WrongPasswordSignsNobodyIn()
        {
            // waitForLogin is false because a rejected sign-in starts no sync, so there is no end
            // event to wait for.
            await app.SignIn("alice@example.test", "not-her-password", waitForLogin: false);

            // LastPage is the body of the authorize response; with a bad password there is no
            // redirect, only this page.
            Assert.Contains("Wrong user name or password", TestBrowser.LastPage);
            Assert.False(app.CredentialStore.IsLoggedIn);
            Assert.Null(await app.CredentialStore.GetCredentials());
        }

        [Fact]
        public async Task FullAndBackgroundSyncBringFormsSavedByAnotherDevice()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var syncManager = Services.Get<SyncManager>();
            // The second account signs in through the fixture, not the app, and posts forms as
            // another device would.
            var bob = await server.SignIn("bob@example.test", "bob-pass");

            // Both forms go to the same group id, so the signed-in user is expected to receive
            // them on sync.
            var first = await server.SaveForm(bob, "33333333-0000-0000-0000-000000000001");
            await app.WaitForSync(() => syncManager.FullSync());
            Assert.NotNull(Services.Get<Database>().GetFormById(first));

            var second = await server.SaveForm(bob, "33333333-0000-0000-0000-000000000001");
            // The second form must come through a background sync started with the full type, not
            // through FullSync.
            await app.WaitForSync(() => syncManager.StartBackgroundSync(SyncManager.SyncType.Full, true));
            Assert.NotNull(Services.Get<Database>().GetFormById(second));
        }

        [Fact]
        public async Task DownloadsATemplateWithItsFiles()
        {
            await app.SignIn("alice@example.test", "alice-pass");

            // DownloadTemplate fetches the given version and returns the template definition the
            // asserts read.
            var template = await Services.Get<SyncManager>().DownloadTemplate(TemplateId, TemplateVersionId);

            Assert.Equal("Site inspection", template.Name);
            // LoadTemplateFiles reports true only when the template's files have been fetched.
            Assert.True(await Services.Get<FileManager>().LoadTemplateFiles(template.ToDef()));
            var pdf = await Services.Get<FileManager>().GetLocalFile(Guid.Parse("55555555-0000-0000-0000-000000000002"));
            // The file's text must begin with the PDF header.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        }

        [Fact]
        public async Task SavedFormAndItsFileReachTheServer()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var formManager = Services.Get<FormManager>();
            var form = await formManager.GetNewForm(TemplateId);
            // The form is saved locally first, so that SyncManager.SaveForm has a stored form to
            // upload.
            formManager.Save(form);
            var photo = Encoding.UTF8.GetBytes("photo bytes " + Guid.NewGuid());
            var location = await Services.Get<FileManager>().SaveLocalFile(photo, "photo.jpg", GfDirectory.Files);
            // Links the local file to the form, which makes it upload with the form; the returned
            // record carries the attachment id used below.
            var file = Services.Get<Database>().SaveFile(location, form.Id.ToString());

            await app.WaitForSync(() => Services.Get<SyncManager>().SaveForm(form.Id.ToString()));

            // The server is read back with a fresh token of the same user, so the check does not
            // depend on the app's own session.
            var onServer = await server.GetForm(await server.SignIn("alice@example.test", "alice-pass"), form.Id);
            // "t" is the template id inside the stored form JSON.
            Assert.Equal(TemplateId, (string)onServer["t"]);
            // The bytes are downloaded again by attachment id and must match the photo exactly.
            Assert.Equal(photo, await Services.Get<WebService>().GetFileByAttachmentId(file.AttachmentId));
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedAndARejectedOneStopsSyncing()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var stored = await app.CredentialStore.GetCredentials();
            // Issued two hours ago with a 3600 s life, so this token expired an hour ago while
            // keeping the real access and refresh tokens.
            var expired = new OAuthToken(DateTime.UtcNow.AddHours(-2), 3600, "Bearer", stored.AuthToken.AccessToken, stored.AuthToken.RefreshToken);
            await app.CredentialStore.SetCredentials(Credential.CreateCredential(stored.Username, expired));

            // GetTags succeeding shows that the expired token was refreshed before the call went
            // out.
            Assert.Equal(WSResult.Success, (await Services.Get<WebService>().GetTags()).ReturnStatus);
            var refreshed = await app.CredentialStore.RequestValidAuthCredentials();
            // A new refresh token is issued with each refresh.
            Assert.NotEqual(stored.AuthToken.RefreshToken, refreshed.AuthToken.RefreshToken);

            // The first refresh spent the stored refresh token, so the server now rejects it.
            await app.CredentialStore.SetCredentials(Credential.CreateCredential(stored.Username, expired));
            // With no valid refresh the call comes back Unauthorized; the wait that follows
            // requires background sync to stop within 30 s.
            Assert.Equal(WSResult.Unauthorized, (await Services.Get<WebService>().GetTags()).ReturnStatus);
            await ClientApp.WaitUntil(() => Services.Get<SyncManager>().IsBackgroundSyncStopped);
        }

        [Fact]
        public async Task TwoCallsWithAnExpiredTokenBothGetTheRefreshedOne()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            var stored = await app.CredentialStore.GetCredentials();
            var expired = new OAuthToken(DateTime.UtcNow.AddHours(-2), 3600, "Bearer", stored.AuthToken.AccessToken, stored.AuthToken.RefreshToken);
            await app.CredentialStore.SetCredentials(Credential.CreateCredential(stored.Username, expired));

            // Both refreshes start together against the same expired token.
            var both = await Task.WhenAll(app.CredentialStore.RequestValidAuthCredentials(), app.CredentialStore.RequestValidAuthCredentials());

            Assert.All(both, Assert.NotNull);
            // The two results must carry the same refresh token, and background sync must not have
            // stopped.
            Assert.Equal(both[0].AuthToken.RefreshToken, both[1].AuthToken.RefreshToken);
            Assert.False(Services.Get<SyncManager>().IsBackgroundSyncStopped);
        }

        [Fact]
        public async Task AJargonOverrideSentAsNotDeletedIsKept()
        {
            await app.SignIn("alice@example.test", "alice-pass");
            // The JSON uses the definition's short keys: id, key, value, locale and the deleted
            // flag set to false.
            var def = JsonConvert.DeserializeObject<JargonExceptionDef>("{\"i\":\"" + Guid.NewGuid() + "\",\"k\":\"DATE.LOCALIZATION.SHORTDATE\",\"v\":\"dd.MM.yyyy\",\"l\":\"en-US\",\"d\":false}");

            // As an incremental sync stores the overrides it receives.
            Services.Get<Database>().InsertOrUpdateJargonException(new Client.Core.DataAccessLayer.JargonException(def));
            // The short-date pattern is read after Clean and must be the stored override's value.
            JargonManager.Instance.Clean();

            Assert.Equal("dd.MM.yyyy", JargonManager.DATE_LOCALIZATION_SHORTDATE);
        }

        [Fact]
        public void AnUnreadableStoredConfigurationIsDownloadedAgain()
        {
            // Stores JSON that breaks off after its first key under the key the configuration is
            // kept at.
            app.CredentialStore.SetLocalStorageValue("MobileAppConfiguration", "{\"AccountsUrl\":");

            // Despite the broken stored copy, the call must succeed and return the server's
            // configuration.
            var result = Services.Get<ConfigurationManager>().WaitForConfiguration();

            Assert.Equal(WSResult.Success, result.Result);
            Assert.Equal(server.BaseUrl, result.Configuration.AccountsUrl.TrimEnd('/'));
        }
    }

    [CollectionDefinition(Name)]
    public class ServerStubCollection : ICollectionFixture<ServerStubFixture>
    {
        /// <summary>
        /// The collection name ties both test classes to one ServerStubFixture instance, so they
        /// share one server process.
        /// </summary>
        public const string Name = "Server stand-in";
    }

    /// <summary>
    /// Runs stubs/ServerStub on a free 127.0.0.1 port for the test run.
    /// </summary>
    public class ServerStubFixture : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// The temporary seed folder; it stays null when the seed is used as shipped.
        /// </summary>
        readonly string folder;
        /// <summary>
        /// Redirects are not followed, so SignIn can read the authorization code from the Location
        /// header of the first response.
        /// </summary>
        readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public string BaseUrl { get; }

        public ServerStubFixture() : this(null)
        {
        }

        /// <summary>
        /// Starts the stand-in from its seed, or, where changeSeed is given, from a copy of the seed
        /// (and its seed files) that changeSeed alters first.
        /// </summary>
        protected ServerStubFixture(Action<JObject> changeSeed)
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped right
            // after, so the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // The server dll is run from the test output folder. If AZURITE_BLOB_ENDPOINT is
            // unset, a local blob endpoint on port 10000 is used.
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "ServerStub.dll"), "--urls", BaseUrl, "--ServerStub:BlobEndpoint",
                         System.Environment.GetEnvironmentVariable("AZURITE_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/devstoreaccount1" })
            {
                start.ArgumentList.Add(argument);
            }
            // Only a fixture built with changeSeed copies the seed files and writes an altered
            // seed.json into its own temp folder, then points the server at it.
            if (changeSeed != null)
            {
                folder = Path.Combine(Path.GetTempPath(), "server-stub-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(folder, "SeedFiles"));
                foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "SeedFiles")))
                {
                    File.Copy(file, Path.Combine(folder, "SeedFiles", Path.GetFileName(file)));
                }
                var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
                changeSeed(seed);
                File.WriteAllText(Path.Combine(folder, "seed.json"), seed.ToString());
                start.ArgumentList.Add("--ServerStub:SeedFile");
                start.ArgumentList.Add(Path.Combine(folder, "seed.json"));
            }
            process = Process.Start(start);
            // Empty handlers plus the asynchronous reads keep draining the redirected output, so
            // the child never blocks on full pipes.
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls the configuration endpoint every 100 ms until it answers with success. Refused
            // connections surface through .Result as AggregateException and count as not ready;
            // after 30 s the wait throws TimeoutException.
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
            }, 30000).Wait();
        }

        /// <summary>
        /// POST /reset; any non-success status throws, which fails the test class constructor.
        /// </summary>
        public void Reset() => http.PostAsync(BaseUrl + "/reset", null).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// Signs in as another device would, returning its access token.
        /// </summary>
        public async Task<string> SignIn(string username, string password)
        {
            // Two 32-character hex GUIDs give a 64-character PKCE verifier, within the 43 to 128
            // characters PKCE allows.
            var verifier = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            // The S256 challenge: the SHA-256 of the verifier in base64url form, without "="
            // padding and with "+" and "/" swapped for "-" and "_".
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var redirectUri = BaseUrl + "/login?mobileredirect=true";
            // Username and password are posted straight to the authorize endpoint, which answers
            // with a redirect rather than a login page.
            var response = await http.PostAsync(BaseUrl + "/connect/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", "mobileapp" }, { "redirect_uri", redirectUri }, { "code_challenge", challenge }, { "username", username }, { "password", password }
            }));
            // Takes the code parameter from the redirect's query, for example "?code=abc&state=x"
            // gives "abc".
            var code = response.Headers.Location.Query.Split("code=")[1].Split('&')[0];
            // The code is exchanged together with the verifier, so the server can check it against
            // the challenge sent above.
            var token = await http.PostAsync(BaseUrl + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" }, { "code", code }, { "client_id", "mobileapp" }, { "client_secret", "mobileapp-secret" },
                { "redirect_uri", redirectUri }, { "code_verifier", verifier }
            }));
            return (string)JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"];
        }

        public async Task<string> SaveForm(string accessToken, string groupId)
        {
            var id = Guid.NewGuid().ToString();
            // A minimal form body using the server's short keys; the template and version ids
            // match the test class's constants.
            var form = new JObject { ["Id"] = id, ["n"] = "Form " + id, ["t"] = "44444444-0000-0000-0000-000000000001", ["templateVersionId"] = "44444444-0000-0000-0001-000000000001", ["g"] = groupId };
            await Send(HttpMethod.Put, "/mobileapp/forms/" + id, accessToken, new JObject { ["Form"] = form });
            return id;
        }

        public async Task<JObject> GetForm(string accessToken, Guid formId)
        {
            // The batch endpoint takes an array of ids; with one id, the form is the first entry's
            // Entity.
            var answer = await Send(HttpMethod.Post, "/mobileapp/forms/batch", accessToken, new JArray(formId.ToString()));
            return (JObject)answer["Entity"][0]["Entity"];
        }

        public async Task<JToken> Send(HttpMethod method, string path, string accessToken, JToken body = null)
        {
            // A null body sends no content at all.
            var request = new HttpRequestMessage(method, BaseUrl + path) { Content = body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            var response = await http.SendAsync(request);
            // Any non-success status throws before the body is read.
            response.EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync();
            // An empty answer becomes null instead of a parse error.
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        public void Dispose()
        {
            // true kills the whole process tree, then WaitForExit holds until the process has
            // ended.
            process.Kill(true);
            process.WaitForExit();
            if (folder != null)
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// The program's start (015 MauiProgram and Main) with plain in-memory platform parts, pointed
    /// at the stand-in through the HostingEnvironment routes.
    /// </summary>
    public class ClientApp : IDisposable
    {
        /// <summary>
        /// ThreadStatic, so only the thread running a dispatched UI action sees true.
        /// </summary>
        [ThreadStatic] static bool onUiThread;

        /// <summary>
        /// Each app gets its own temp folder for files and database, deleted on Dispose.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "client-core-tests-" + Guid.NewGuid().ToString("N"));

        public ServiceManager ServiceManager { get; }
        public TestCredentialStore CredentialStore { get; } = new TestCredentialStore();

        /// <summary>
        /// The public constructor registers logging, the routes and NullService proxies, runs
        /// nothing between Initialize and Start, and marks dispatched actions as on the UI thread.
        /// </summary>
        public ClientApp(string serverUrl) : this(() =>
        {
            Logger.LogManager = new LogManager();
            Services.Set<IOptions<HostingEnvironment>>(Options.Create(new HostingEnvironment
            {
                Routes = new Dictionary<string, string> { { "SyncService", serverUrl + "/" }, { "APIM", serverUrl + "/internal/mobile" } }
            }));
            foreach (var service in new[] { typeof(Mobile.Common.ISyncService), typeof(ISyncScheduler), typeof(IUserSettingsService),
                         typeof(IEventBroker), typeof(ISaveSync), typeof(IDataSourceService), typeof(IFormService) })
            {
                NullService.Register(service);
            }
        }, null, true)
        {
        }

        /// <summary>
        /// register: the services the run provides itself, set first; beforeStart: what runs between
        /// the service manager's Initialize and Start; marksUiThread: whether the actions sent to the
        /// UI thread count as on it (IsUIThread).
        /// </summary>
        protected ClientApp(Action register, Action beforeStart, bool marksUiThread)
        {
            Directory.CreateDirectory(root);
            // register runs before anything else, so the services it sets are in place when
            // ServiceManager is built.
            register?.Invoke();
            JargonManager.Instance = new JargonManager("en-US");
            EncapsulatedRegistry<Alert>.RegisterCreateInstanceType(typeof(TestAlert));
            EncapsulatedRegistry<FullScreenAlert>.RegisterCreateInstanceType(typeof(TestFullScreenAlert));
            // From here on, Alert, FullScreenAlert and Browser instances are created as the test
            // classes, which is how sign-in reaches TestBrowser.
            EncapsulatedRegistry<Browser>.RegisterCreateInstanceType(typeof(TestBrowser));
            Services.Set<NavigationManager>(new TestNavigationManager());
            Services.Set<NotificationManager>(new TestNotificationManager());
            Services.Set(new UserTrackingManager("Android"));

            ServiceManager = new ServiceManager(new TestFileManager(root), new TestDeviceManager(), new TestLocationManager(),
                action => Task.Run(() => { onUiThread = marksUiThread; try { action(); } finally { onUiThread = false; } }),
                CredentialStore, new TestConnectionManager(), Logger.LogManager);
            // The environment is cached statically; this applies this run's routes again.
            EnvironmentInfoManager.SetEnvironmentInfo(Client.Core.BusinessLayer.Environment.Production);
            // Initialize must finish before beforeStart runs, and both before Start.
            ServiceManager.Initialize().Wait();
            beforeStart?.Invoke();
            ServiceManager.Start().Wait();
        }

        public static bool OnUiThread => onUiThread;

        public async Task SignIn(string username, string password, bool waitForLogin = true)
        {
            // These statics are read by TestBrowser when the app opens the sign-in URL, so they
            // must be set before LoginFromButton.
            TestBrowser.Username = username;
            TestBrowser.Password = password;
            // A new TaskCompletionSource each time, so a wait never sees the finish of an earlier
            // sign-in.
            TestBrowser.Done = new TaskCompletionSource<bool>();
            if (!waitForLogin)
            {
                Services.Get<LoginManager>().LoginFromButton(false);
                // Throws TimeoutException if the browser flow has not finished within 30 s.
                await TestBrowser.Done.Task.WaitAsync(TimeSpan.FromSeconds(30));
                return;
            }
            // A login sync that succeeds starts a full sync; its end is the end of the sign-in.
            await WaitForSync(() => Services.Get<LoginManager>().LoginFromButton(false));
            Assert.True(CredentialStore.IsLoggedIn);
        }

        /// <summary>
        /// Starts a sync and waits until the sync manager reports its end.
        /// </summary>
        public async Task WaitForSync(Action start)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the sync
            // manager's event call.
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var syncManager = Services.Get<SyncManager>();
            Action onEnd = () => ended.TrySetResult(true);
            // The handler is attached before start runs, so a sync that ends at once is still
            // seen.
            syncManager.OnSyncEndEvent += onEnd;
            try
            {
                start();
                // Whichever comes first ends the wait; running out of 30 s does not throw, so the
                // asserts that follow decide.
                await Task.WhenAny(ended.Task, Task.Delay(30000));
            }
            finally
            {
                // Detached even when start throws, so later syncs do not complete this source.
                syncManager.OnSyncEndEvent -= onEnd;
            }
        }

        public static async Task WaitUntil(Func<bool> condition, int timeoutMilliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before each 100 ms delay, so one already true returns
            // without waiting.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    throw new TimeoutException("condition not met");
                }
                await Task.Delay(100);
            }
        }

        public virtual void Dispose()
        {
            ServiceManager.Stop();
            // Removes the SyncManager from the static registry, so the next ClientApp registers
            // its own.
            Services.Remove<SyncManager>();
            try
            {
                // Files still held open make the delete fail; that IOException is ignored and the
                // folder stays.
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The 013 services the new sync engine (014) provides, answering as a device that has not
    /// switched to it: no work, defaults, and a scheduler that starts.
    /// </summary>
    public class NullService : DispatchProxy
    {
        public static void Register(Type serviceType)
        {
            // Finds the DispatchProxy.Create overload with two type parameters and no arguments,
            // and closes it over the service interface and NullService.
            var create = typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes).MakeGenericMethod(serviceType, typeof(NullService));
            // Registers the proxy through the generic Services.Set for that interface type.
            typeof(Services).GetMethod(nameof(Services.Set)).MakeGenericMethod(serviceType).Invoke(null, new[] { create.Invoke(null, null), false });
        }

        /// <summary>
        /// The result depends only on the return type: Task is completed, Task&lt;bool&gt; is true,
        /// other Task&lt;T&gt; hold T's default, and other return types get their default. For
        /// example, Task&lt;int&gt; yields a completed task of 0.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var type = method.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0] == typeof(bool) ? true : DefaultOf(type.GetGenericArguments()[0]);
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { result });
            }
            return DefaultOf(type);
        }

        /// <summary>
        /// void is a value type, so it is excluded here, since Activator cannot create it; it and
        /// every reference type give null.
        /// </summary>
        static object DefaultOf(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    public class TestCredentialStore : CredentialStore
    {
        /// <summary>
        /// Guarded by lock in both accessors, since calls may come from several threads at once.
        /// </summary>
        readonly Dictionary<string, string> localStorage = new Dictionary<string, string>();
        /// <summary>
        /// The current credential as JSON of its username and token; null once cleared.
        /// </summary>
        string credential;

        protected override Task StoreCredentialsOnPlatform(Credential credentials)
        {
            credential = JsonConvert.SerializeObject(new { credentials.Username, credentials.AuthToken });
            return Task.CompletedTask;
        }

        protected override Task<Credential> RetrieveCredentialsFromPlatform()
        {
            if (credential == null)
            {
                return Task.FromResult<Credential>(null);
            }
            var stored = JObject.Parse(credential);
            // Rebuilds the credential from the stored username and token on each read.
            return Task.FromResult(Credential.CreateCredential((string)stored["Username"], stored["AuthToken"].ToObject<OAuthToken>()));
        }

        protected override Task ClearCredentialsOnPlatform()
        {
            credential = null;
            return Task.CompletedTask;
        }

        public override string GetBasicAuthCredentialUserNameFromPlatform() => null;

        public override void SetLocalStorageValue(string key, string value)
        {
            lock (localStorage)
            {
                localStorage[key] = value;
            }
        }

        public override string GetLocalStorageValue(string key)
        {
            lock (localStorage)
            {
                return localStorage.TryGetValue(key, out var value) ? value : null;
            }
        }
    }

    /// <summary>
    /// The sign-in page as a user would fill it in; the redirect back to the app goes to the
    /// program's launch-url handler.
    /// </summary>
    public class TestBrowser : Browser
    {
        public static string Username;
        public static string Password;
        public static string LastPage;
        public static TaskCompletionSource<bool> Done;

        public override void LaunchUrl(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                    // Every query field of the authorize URL the app opened is sent back as a form
                    // field, with the user's name and password added.
                    var fields = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query);
                    var form = fields.AllKeys.ToDictionary(x => x, x => fields[x]);
                    form["username"] = Username;
                    form["password"] = Password;
                    // Posted to /connect/authorize on the same scheme, host and port as the URL
                    // the app opened.
                    var response = await http.PostAsync(new Uri(new Uri(url), "/connect/authorize"), new FormUrlEncodedContent(form));
                    LastPage = await response.Content.ReadAsStringAsync();
                    // Redirects are followed one by one until none is left or one uses the app's
                    // formsapp scheme.
                    while (response.Headers.Location != null && response.Headers.Location.Scheme != "formsapp")
                    {
                        response = await http.GetAsync(response.Headers.Location);
                    }
                    // Only a redirect with the formsapp scheme is handed to the app; a rejected
                    // sign-in leaves no Location.
                    if (response.Headers.Location != null)
                    {
                        await Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(response.Headers.Location.ToString());
                    }
                }
                finally
                {
                    // Set in finally, so a sign-in that fails or throws still ends SignIn's wait.
                    Done.TrySetResult(true);
                }
            });
        }

        public override void Close()
        {
        }
    }

    public class TestAlert : Alert
    {
        /// <summary>
        /// Reported as not showing, so the app never waits on an alert.
        /// </summary>
        protected override bool IsShowingOnDevice => false;
    }

    public class TestFullScreenAlert : FullScreenAlert
    {
        public override bool IsShowing => false;
    }

    public class TestNavigationManager : NavigationManager
    {
        protected override bool IsContentPage(Page page) => false;
        protected override void GoToContentPage(Page page, bool exitAnimation = false) { }
        protected override void GoToPageOnPlatform(Page page, bool exitAnimation = false) { }
        public override void NavigateToFormRename(object sender, Client.Core.ViewModels.FormViewModel form) { }
        public override void NavigateToFormSetPinCode(Func<Task> pincodeSet) { }
        public override void NavigateToUnlockForm() { }
        public override void NavigateToPreSignup() { }
        public override Task LaunchDeepLink(string url) => Task.CompletedTask;
    }

    public class TestNotificationManager : NotificationManager
    {
        public override void ShowToast(string title, string text) { }
    }

    public class TestConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Always online, so the client never treats the server as unreachable.
        /// </summary>
        public override bool HasConnection() => true;
    }

    public class TestLocationManager : LocationManager
    {
        public override Task<Location> GetCurrentLocation(bool forceNew = false) => Task.FromResult<Location>(null);
    }

    public class TestDeviceManager : DeviceManager
    {
        /// <summary>
        /// A fresh serial for each device manager, so each ClientApp identifies as a separate
        /// device.
        /// </summary>
        readonly string serialNumber = Guid.NewGuid().ToString("N");
        /// <summary>
        /// True only inside actions run by ClientApp's UI dispatcher, and only when that app marks
        /// them.
        /// </summary>
        public override bool IsUIThread => ClientApp.OnUiThread;
        protected override string stackTrace => System.Environment.StackTrace;
        public override Platform Platform => Platform.Android;
        public override string GetName() => "test device";
        public override string GetModel() => "test model";
        public override string GetVersion() => "14";
        public override DeviceType GetDeviceType() => DeviceType.Phone;
        public override string GetAppVersion() => "1.0.0.0";
        public override Task<bool> ClearCookies() => Task.FromResult(true);
        protected override Task<string> generateDeviceToken() => Task.FromResult("device-token");
        protected override string generateSerialNumber() => serialNumber;
        public override string GetWiFiName() => "";
        public override string GetIPAddress() => "127.0.0.1";
        public override void ShowWaitingIndicator() { }
        public override void HideWaitingIndicator() { }
        public override void ShowOverlayWaitingIndicator() { }
        public override void HideOverlayWaitingIndicator() { }
        public override void CheckShouldUpgrade() { }
        public override Task<bool> HasCamera() => Task.FromResult(false);
        public override void ExitApplication() { }
    }

    /// <summary>
    /// Files under a temporary folder; the image and picker work of the platforms is not needed here.
    /// </summary>
    public class TestFileManager : FileManager
    {
        readonly string root;

        public TestFileManager(string root)
        {
            this.root = root;
        }

        /// <summary>
        /// All local storage resolves under the folder this manager was given.
        /// </summary>
        public override StandardStorage.IFolder LocalStorage => new StandardStorage.Folder(root);
        /// <summary>
        /// Image, picker and zip work throws NotSupportedException, so any test that reaches it
        /// fails at once.
        /// </summary>
        public override Task<string> GetImageClipping(string imageLocation, int x, int y, int w, int h, string saveName, GfDirectory dir = GfDirectory.Files) => throw new NotSupportedException();
        public override Task<bool> CompressDirectory(string zipPath, GfDirectory dir) => throw new NotSupportedException();
        public override bool OldDatabaseMigrationRequired() => false;
        public override Task<Stream> GetBitmapStream(string path, FileExtension fileExtension) => throw new NotSupportedException();
        public override void ShareFile(object sender, string path) { }
        public override void OpenFile(object sender, string path) { }
        public override Task<string> ResizeAndSaveImage(FileFromPicker image, float maxWidth, float maxHeight, DateStampOptions dateStampOptions, bool imageFromCamera) => throw new NotSupportedException();
        public override Task<Dictionary<string, string>> GetFileMetadata(string path, string fileName = "") => Task.FromResult(new Dictionary<string, string>());
        /// <summary>
        /// Size is the picked file's byte count.
        /// </summary>
        public override int GetFileSize(FileFromPicker image) => image.Data.Length;
        public override Task SetExifData(string path, string source = "") => Task.CompletedTask;
        public override Task<string> SaveImageFromPicker(string fileId, FileFromPicker file) => throw new NotSupportedException();
        public override Task<string> SaveFileFromPicker(string fileId, FileFromPicker file) => throw new NotSupportedException();
    }
}
