using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace MiroLor.Tests
{
    /// <summary>
    /// A device for the job tests: MiroLor on its Android host (stubs/AndroidHost), driven by the
    /// host's typed commands and read from the screens it prints, against the server stand-in
    /// (stubs/ServerStub) at 127.0.0.1:5080, where the app's settings point. The device's data lives
    /// under its own home, new for each device: the app starts as installed.
    /// </summary>
    public sealed class AndroidDevice : IDisposable
    {
        const string ServerUrl = "http://127.0.0.1:5080";
        readonly List<Process> processes = new();
        readonly string deviceHome = Directory.CreateTempSubdirectory("mirolor-device").FullName;
        readonly List<string> screens = new();
        readonly System.Text.StringBuilder log = new();
        string screen = "";
        Process host;

        /// <summary>A form the server stand-in holds for alice besides its seed, of the seed's template.</summary>
        public string SeededForm { get; set; }

        /// <summary>The seeded form's value of the template's first field, if any.</summary>
        public string SeededValue { get; set; }

        /// <summary>The names of alice's other active devices that the server stand-in holds, if any.</summary>
        public string[] SeededDevices { get; set; } = Array.Empty<string>();

        /// <summary>A change to the seed's template for this device's server, if any.</summary>
        public Action<JsonNode> SeededTemplate { get; set; }

        /// <summary>The seed's user the seeded form belongs to: 0 alice, 1 bob.</summary>
        public int SeededOwner { get; set; }

        /// <summary>A process whose network and mount namespaces the device's programs run in (nsenter, as root); none: the test's own.</summary>
        public int? Namespace { get; set; }

        /// <summary>The device's home folder, where its data lives.</summary>
        public string Home => deviceHome;

        /// <summary>Starts the server stand-in and the host, and waits for the app's first screen (with the texts); answers it.</summary>
        public Task<string> StartAsync(params string[] firstScreen) => StartAsync(Array.Empty<string>(), firstScreen);

        /// <summary>As StartAsync, with the host's settings (e.g. "--AndroidHost:PickedFile", path).</summary>
        public async Task<string> StartAsync(string[] hostArguments, params string[] firstScreen)
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EnterpriseApplications.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            var output = Path.Combine("bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0");
            var server = Path.Combine(root, "stubs", "ServerStub");
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(server, "seed.json")));
            var client = seed["Clients"][0];
            SeededTemplate?.Invoke(client["Templates"][0]);
            foreach (var name in SeededDevices)
            {
                client["Devices"].AsArray().Add(new JsonObject
                {
                    ["UserId"] = client["Users"][0]["Id"].GetValue<string>(),
                    ["Device"] = new JsonObject { ["Id"] = Guid.NewGuid().ToString(), ["Name"] = name, ["SerialNumber"] = name, ["IsActive"] = true }
                });
            }
            if (SeededForm != null)
            {
                var template = client["Templates"][0];
                var owner = client["Users"][SeededOwner]["Id"].GetValue<string>();
                client["Forms"].AsArray().Add(new JsonObject
                {
                    ["Form"] = new JsonObject
                    {
                        ["Id"] = Guid.NewGuid().ToString(), ["n"] = SeededForm, ["t"] = template["Id"].GetValue<string>(),
                        ["templateVersionId"] = template["VersionId"].GetValue<string>(), ["e"] = owner, ["cb"] = owner,
                        ["cd"] = DateTime.UtcNow.ToString("o"), ["lu"] = DateTime.UtcNow.ToString("o"),
                        ["v"] = SeededValue == null ? new JsonArray() : new JsonArray(new JsonObject { ["f"] = template["Fields"][0]["Id"].GetValue<string>(), ["v"] = SeededValue })
                    }
                });
            }
            // The server's seed and its files, beside each other as the stand-in reads them.
            var seedFile = Path.Combine(Directory.CreateDirectory(Path.Combine(deviceHome, "server", "SeedFiles")).Parent.FullName, "seed.json");
            File.WriteAllText(seedFile, seed.ToJsonString());
            foreach (var file in Directory.GetFiles(Path.Combine(server, "SeedFiles")))
            {
                File.Copy(file, Path.Combine(deviceHome, "server", "SeedFiles", Path.GetFileName(file)));
            }
            Start(server, Path.Combine(output, "ServerStub.dll"), "--urls", ServerUrl, "--ServerStub:SeedFile", seedFile);
            if (Namespace != null)
            {
                // The server listens in the device's namespace, out of the test's reach: bash connects from there.
                var wait = Process.Start("nsenter", $"-t {Namespace} -n timeout 30 bash -c \"until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.25; done\"");
                wait.WaitForExit();
                Assert.True(wait.ExitCode == 0, "The server stand-in did not start");
            }
            else using (var http = new HttpClient())
            {
                for (var until = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(250))
                {
                    try
                    {
                        (await http.GetAsync(ServerUrl + "/mobileapp/configuration")).EnsureSuccessStatusCode();
                        break;
                    }
                    catch (HttpRequestException) when (DateTime.UtcNow < until)
                    {
                    }
                }
            }
            host = Start(Path.Combine(root, "stubs", "AndroidHost"), Path.Combine(output, "AndroidHost.dll"), hostArguments);
            return await ScreenAsync(firstScreen);
        }

        /// <summary>Types a command of the host, as a person does.</summary>
        public void Send(string command) => host.StandardInput.WriteLine(command);

        /// <summary>Starts the device (with the host's settings) and signs alice in from the first screen; answers the form list.</summary>
        public Task<string> SignInAsync(params string[] hostArguments) => SignInAsAsync("alice", hostArguments, "== MiroLor.UI.Activities.FormListActivity", "create_form_fab");

        /// <summary>Starts the device (with the host's settings) and signs the seed's user in from the first screen; answers the screen with the texts.</summary>
        public async Task<string> SignInAsAsync(string user, string[] hostArguments, params string[] landing)
        {
            await StartAsync(hostArguments, "loginButton Button");
            Send("tap loginButton");
            await ScreenAsync("-- browser http://127.0.0.1:5080/connect/authorize");
            Send($"signin {user}@example.test {user}-pass");
            return await ScreenAsync(landing);
        }

        /// <summary>From the form list: the form's actions, and the one named; answers the screen with the texts.</summary>
        public async Task<string> FormActionAsync(string action, params string[] screen)
        {
            Send("tap list_form_item_action_container");
            await ScreenAsync("-- dialog BottomSheet", $"\"{action}\"");
            Send("tap " + action);
            return await ScreenAsync(screen);
        }

        /// <summary>The forms whose name holds the text, as the server stand-in answers the seed user's (alice's unless named) search (JSON), signed in as another device would.</summary>
        public async Task<string> ServerFormsAsync(string text, string user = "alice")
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var verifier = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            var challenge = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var redirect = ServerUrl + "/login?mobileredirect=true";
            var signIn = await http.PostAsync(ServerUrl + "/connect/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = "mobileapp", ["redirect_uri"] = redirect, ["code_challenge"] = challenge, ["username"] = $"{user}@example.test", ["password"] = $"{user}-pass"
            }));
            var token = await http.PostAsync(ServerUrl + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = signIn.Headers.Location.Query.Split("code=")[1].Split('&')[0], ["client_id"] = "mobileapp",
                ["client_secret"] = "mobileapp-secret", ["redirect_uri"] = redirect, ["code_verifier"] = verifier
            }));
            http.DefaultRequestHeaders.Authorization = new("Bearer", JsonNode.Parse(await token.Content.ReadAsStringAsync())["access_token"].GetValue<string>());
            return await http.GetStringAsync(ServerUrl + "/mobileapp/forms/search?text=" + Uri.EscapeDataString(text));
        }

        /// <summary>Waits for a screen holding all the texts; answers it.</summary>
        public async Task<string> ScreenAsync(params string[] texts)
        {
            for (var until = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(200))
            {
                lock (screens)
                {
                    if (screens.LastOrDefault() is string last && texts.All(last.Contains))
                    {
                        return last;
                    }
                }
                Assert.True(DateTime.UtcNow < until, $"Timed out waiting for a screen with {string.Join(", ", texts)}; the last one:\n{screens.LastOrDefault()}");
            }
        }

        /// <summary>Waits until the app has logged the text (e.g. "End full sync") or the host printed it as a toast ("-- toast ...").</summary>
        public async Task LoggedAsync(string text)
        {
            for (var until = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(200))
            {
                lock (log)
                {
                    if (log.ToString().Contains(text))
                    {
                        return;
                    }
                }
                Assert.True(DateTime.UtcNow < until, $"Timed out waiting for the app to log {text}");
            }
        }

        Process Start(string directory, string program, params string[] arguments)
        {
            var start = new ProcessStartInfo(Namespace == null ? "dotnet" : "nsenter") { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            start.Environment["HOME"] = deviceHome;
            foreach (var argument in Namespace == null ? Array.Empty<string>() : new[] { "-t", Namespace.ToString(), "-n", "-m", "--wd=" + directory, "dotnet" })
            {
                start.ArgumentList.Add(argument);
            }
            start.ArgumentList.Add(program);
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            var process = Process.Start(start);
            processes.Add(process);
            if (program.EndsWith("AndroidHost.dll"))
            {
                process.OutputDataReceived += (_, e) => Read(e.Data);
                // The app's log goes to the host's standard error, as to Android's logcat.
                process.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>The host prints each screen, ending with its prompt line, and each toast in a line, kept with the log.</summary>
        void Read(string line)
        {
            lock (screens)
            {
                if (line == "> ")
                {
                    screens.Add(screen);
                    screen = "";
                }
                else if (line?.StartsWith("-- toast ") == true)
                {
                    lock (log) log.AppendLine(line);
                }
                else if (line != null)
                {
                    screen += line + "\n";
                }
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
            Directory.Delete(deviceHome, true);
        }
    }
}
