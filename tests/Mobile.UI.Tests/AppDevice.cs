using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A device for the UI job tests: MauiProgram.CreateMauiApp in its host (stubs/MauiBrowserHost)
    /// shows Main in headless Chromium, against the server stand-in (stubs/ServerStub) at
    /// 127.0.0.1:5080, where the app's settings point. The device's data lives under its own home,
    /// new for each device: the app starts as installed.
    /// </summary>
    public sealed class AppDevice : IDisposable
    {
        const string ServerUrl = "http://127.0.0.1:5080";
        readonly List<Process> processes = new();
        readonly string deviceHome = Directory.CreateTempSubdirectory("mobileui-device").FullName;
        readonly string browserProfile = Directory.CreateTempSubdirectory("mobileui-chromium").FullName;
        readonly HttpClient http = new();
        string devTools;
        string hostUrl;

        /// <summary>The source tree's root, where EnterpriseApplications.slnx is.</summary>
        public static string Root { get; } = FindRoot();

        /// <summary>A video (.y4m or .mjpeg) the device's camera sees; without it the device has no camera.</summary>
        public string CameraCapture { get; set; }

        /// <summary>The app's page in the browser.</summary>
        public CdpSession App { get; private set; }

        /// <summary>Starts the server stand-in, the host (with the given host settings) and the browser, and opens the app's first screen.</summary>
        public async Task StartAsync(params string[] hostSettings)
        {
            var output = Path.Combine("bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0");
            hostUrl = "http://127.0.0.1:" + FreePort();

            Start(Path.Combine(Root, "stubs", "ServerStub"), Path.Combine(output, "ServerStub.dll"), "--urls", ServerUrl);
            Start(Path.Combine(Root, "stubs", "MauiBrowserHost"), Path.Combine(output, "MauiBrowserHost.dll"), ["--urls", hostUrl, .. hostSettings]);
            await WaitForAsync(async () => (await TryGetAsync(ServerUrl + "/mobileapp/configuration")) && (await TryGetAsync(hostUrl + "/")), "the server stand-in and the host to listen");

            devTools = StartChromium();
            App = await CdpSession.ConnectAsync(await WaitForPageAsync(devTools, "about:blank"));
            await App.SendAsync("Page.navigate", new JsonObject { ["url"] = hostUrl + "/" });
            // The first screen: Main routes a new device to the welcome carousel with its log-in button.
            await WaitForAsync(async () => await App.EvaluateAsync("location.pathname === '/login' && !!document.querySelector('.login-button')") == "true", "the welcome screen");
        }

        /// <summary>Signs in from the welcome screen and waits for the login sync to lead a first log-in to the tour (or to the page given).</summary>
        public Task SignInAsync(string user = "alice@example.test", string password = "alice-pass", string page = "/gettingstarted")
            => SignInFromWelcomeAsync(".login-button", $"document.getElementById('username').value = '{user}'; document.getElementById('password').value = '{password}'; document.getElementById('signin').click()", page);

        /// <summary>Makes a new account from the welcome screen's sign-up button and waits for the login sync to lead its first log-in to the new-signup tour.</summary>
        public Task SignUpAsync(string email, string password)
            => SignInFromWelcomeAsync(".create-account-button", "document.getElementById('firstname').value = 'Nora'; document.getElementById('lastname').value = 'New';"
                + $" document.getElementById('email').value = '{email}'; document.getElementById('password').value = '{password}'; document.getElementById('signup').click()", "/newsignup");

        async Task SignInFromWelcomeAsync(string button, string form, string tour)
        {
            // The button opens the stand-in's sign-in page in the browser, as a custom tab.
            await App.ClickAsync(button);
            using var signIn = await CdpSession.ConnectAsync(await WaitForPageAsync(devTools, ServerUrl + "/connect/authorize"));
            await signIn.SendAsync("Network.enable");
            await signIn.EvaluateAsync(form);
            string link = null;
            await WaitForAsync(() => Task.FromResult((link = signIn.Events.Select(x => (string)x["params"]?["request"]?["url"]).FirstOrDefault(x => x?.StartsWith("formsapp://idp?code=") == true)) != null), "the sign-in answer");
            // The tab is done with (a later sign-in opens its own).
            await signIn.SendAsync("Page.close");

            // Android hands the answer to the app's activity, which comes back in front of the custom tab (a page
            // left behind draws no form pages or list rows); the login sync then leads a first log-in to the tour.
            Assert.Equal(HttpStatusCode.Accepted, (await http.GetAsync(hostUrl + "/intent?link=" + Uri.EscapeDataString(link))).StatusCode);
            await App.SendAsync("Page.bringToFront");
            await WaitForAsync(async () => await App.EvaluateAsync("location.pathname") == tour, "the tour after the login sync", 60);
        }

        /// <summary>Starts a new form of the template through the app's deep link, as Android delivers it, and waits for its first page.</summary>
        public async Task OpenNewFormAsync(string templateId = "44444444-0000-0000-0000-000000000001")
        {
            await OpenLinkAsync("formsapp://template?id=" + templateId);
            // A form started while its template's page images are still downloading says so and
            // shows its list view; the user turns to the form view, which shows once they are there.
            await WaitForAsync(async () =>
            {
                if (await App.EvaluateAsync("!!document.querySelector('.host-dialog button')") == "true")
                {
                    await App.ClickAsync(".host-dialog button");
                }
                else if (await App.EvaluateAsync("!!document.querySelector('footer img[src$=\"formEditor_formview.svg\"]')") == "true")
                {
                    await App.ClickAsync("footer img[src$=\"formEditor_formview.svg\"]");
                }
                return await App.EvaluateAsync("!!document.querySelector('.page svg svg')") == "true";
            }, "the new form's first page", 60);
        }

        /// <summary>Hands a link in the app's scheme to the device, as Android delivers it to the app's activity.</summary>
        public async Task OpenLinkAsync(string link)
            => Assert.Equal(HttpStatusCode.Accepted, (await http.GetAsync(hostUrl + "/intent?link=" + Uri.EscapeDataString(link))).StatusCode);

        /// <summary>Waits for a tab the browser opened at the host's path; answers its address.</summary>
        public async Task<string> WaitForTabAsync(string path)
        {
            string url = null;
            await WaitForAsync(async () => (url = JsonNode.Parse(await http.GetStringAsync(devTools + "/json/list")).AsArray()
                .Select(x => (string)x["url"]).FirstOrDefault(x => x.StartsWith(hostUrl + path))) != null, "a browser tab at " + path);
            return url;
        }

        /// <summary>Closes the app and starts it again on the same device, and opens its first screen.</summary>
        public async Task RestartAppAsync()
        {
            processes[1].Kill(entireProcessTree: true);
            processes[1].WaitForExit();
            processes[1] = Process.Start(processes[1].StartInfo);
            processes[1].BeginOutputReadLine();
            processes[1].BeginErrorReadLine();
            await WaitForAsync(() => TryGetAsync(hostUrl + "/"), "the host to listen again");
            await App.SendAsync("Page.navigate", new JsonObject { ["url"] = hostUrl + "/" });
        }

        /// <summary>Presses the device's back key (Escape in the host).</summary>
        public async Task BackAsync()
        {
            foreach (var type in new[] { "keyDown", "keyUp" })
                await App.SendAsync("Input.dispatchKeyEvent", new JsonObject { ["type"] = type, ["key"] = "Escape", ["code"] = "Escape", ["windowsVirtualKeyCode"] = 27 });
        }

        /// <summary>Waits until the expression is true in the app's page.</summary>
        public Task WaitForAsync(string expression, string what, int seconds = 30)
            => WaitForAsync(async () => await App.EvaluateAsync(expression) == "true", what, seconds);

        static string FindRoot()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EnterpriseApplications.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            return root;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Start(string directory, string program, params string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["HOME"] = deviceHome;
            start.ArgumentList.Add(program);
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            var process = Process.Start(start);
            processes.Add(process);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Starts Chromium; answers its DevTools address.</summary>
        internal string StartChromium()
        {
            var chromium = new[] { "chromium", "chromium-browser", "google-chrome" }
                .Select(x => Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, x)).FirstOrDefault(File.Exists))
                .FirstOrDefault(x => x != null);
            Assert.True(chromium != null, "Chromium is not installed (apt-get install -y --no-install-recommends chromium)");
            var start = new ProcessStartInfo(chromium) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var argument in new[] { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                         "--disable-component-update", "--disable-sync", "--window-size=412,915", "--remote-debugging-port=0", "--user-data-dir=" + browserProfile, "about:blank" })
            {
                start.ArgumentList.Add(argument);
            }
            if (CameraCapture != null)
            {
                start.ArgumentList.Add("--use-fake-device-for-media-stream");
                start.ArgumentList.Add("--use-fake-ui-for-media-stream");
                start.ArgumentList.Add("--use-file-for-fake-video-capture=" + CameraCapture);
            }
            var process = Process.Start(start);
            processes.Add(process);
            var address = new TaskCompletionSource<string>();
            process.ErrorDataReceived += (_, e) =>
            {
                if (e.Data?.StartsWith("DevTools listening on ") == true)
                {
                    address.TrySetResult(new Uri(e.Data.Substring("DevTools listening on ".Length)).Authority);
                }
            };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            Assert.True(address.Task.Wait(TimeSpan.FromSeconds(30)), "Chromium gave no DevTools address");
            return "http://" + address.Task.Result;
        }

        async Task<bool> TryGetAsync(string url)
        {
            try
            {
                return (await http.GetAsync(url)).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        internal async Task<string> WaitForPageAsync(string devTools, string urlStart)
        {
            string webSocket = null;
            await WaitForAsync(async () =>
            {
                var pages = JsonNode.Parse(await http.GetStringAsync(devTools + "/json/list")).AsArray();
                webSocket = pages.Where(x => (string)x["type"] == "page" && ((string)x["url"]).StartsWith(urlStart))
                    .Select(x => (string)x["webSocketDebuggerUrl"]).FirstOrDefault();
                return webSocket != null;
            }, "a browser page at " + urlStart);
            return webSocket;
        }

        public static async Task WaitForAsync(Func<Task<bool>> condition, string what, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < until, "Timed out waiting for " + what);
                await Task.Delay(250);
            }
        }

        public void Dispose()
        {
            foreach (var process in processes)
            {
                try
                {
                    process.Kill(entireProcessTree: true);
                    process.WaitForExit(10000);
                }
                catch (InvalidOperationException)
                {
                }
            }
            App?.Dispose();
            http.Dispose();
            Directory.Delete(deviceHome, true);
            Directory.Delete(browserProfile, true);
        }

        /// <summary>One page of the browser, driven through the DevTools protocol.</summary>
        public sealed class CdpSession : IDisposable
        {
            readonly ClientWebSocket socket = new();
            readonly ConcurrentDictionary<int, TaskCompletionSource<JsonNode>> pending = new();
            int lastId;

            public ConcurrentQueue<JsonNode> Events { get; } = new();

            public static async Task<CdpSession> ConnectAsync(string webSocketUrl)
            {
                var session = new CdpSession();
                await session.socket.ConnectAsync(new Uri(webSocketUrl), CancellationToken.None);
                _ = session.ReceiveAsync();
                await session.SendAsync("Runtime.enable");
                return session;
            }

            async Task ReceiveAsync()
            {
                var buffer = new byte[1 << 16];
                var message = new MemoryStream();
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    var node = JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    if (node["id"] != null && pending.TryRemove((int)node["id"], out var answer))
                    {
                        answer.SetResult(node);
                    }
                    else
                    {
                        Events.Enqueue(node);
                    }
                }
            }

            public async Task<JsonNode> SendAsync(string method, JsonObject parameters = null)
            {
                var id = Interlocked.Increment(ref lastId);
                var answer = pending[id] = new TaskCompletionSource<JsonNode>(TaskCreationOptions.RunContinuationsAsynchronously);
                var request = new JsonObject { ["id"] = id, ["method"] = method, ["params"] = parameters ?? new JsonObject() };
                await socket.SendAsync(Encoding.UTF8.GetBytes(request.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
                return await answer.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }

            /// <summary>The expression's value as text (a boolean as "true" or "false").</summary>
            public async Task<string> EvaluateAsync(string expression)
            {
                var answer = await SendAsync("Runtime.evaluate", new JsonObject { ["expression"] = expression, ["returnByValue"] = true });
                var value = answer["result"]?["result"]?["value"];
                return value?.GetValueKind() == System.Text.Json.JsonValueKind.True ? "true"
                    : value?.GetValueKind() == System.Text.Json.JsonValueKind.False ? "false" : value?.ToString();
            }

            /// <summary>A real press and release at the element's middle, so the page sees a user's gesture; waits for the element to be drawn.</summary>
            public async Task ClickAsync(string selector)
            {
                string rect = null;
                await WaitForAsync(async () => (rect = await EvaluateAsync($"document.querySelector('{selector}') && JSON.stringify(document.querySelector('{selector}').getBoundingClientRect())")) != null, selector);
                var box = JsonNode.Parse(rect);
                foreach (var type in new[] { "mousePressed", "mouseReleased" })
                {
                    await SendAsync("Input.dispatchMouseEvent", new JsonObject
                    {
                        ["type"] = type, ["x"] = (double)box["x"] + (double)box["width"] / 2, ["y"] = (double)box["y"] + (double)box["height"] / 2,
                        ["button"] = "left", ["clickCount"] = 1
                    });
                }
            }

            public void Dispose() => socket.Dispose();
        }
    }
}
