/*
 * Runs the sketch editor's HTML in a headless browser over the DevTools protocol and drives it
 * through SketchHelper. The test checks that a drawn stroke comes back as a value and as a stored
 * PNG, and that setting a value replaces what is on the pad. The helper's script calls go out as
 * Runtime.evaluate on one gated socket. A background loop takes paused requests to the app's host,
 * aborts them and passes their URLs to ShouldStartLoad. Setup must run in this order: write the
 * page, start the browser, enable interception, navigate, wait for load, then Initialize.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.Tests.WebServiceJobs;
using Client.Core.ViewModels.ControlFieldValues;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Common.PdfGenerator.Core.Models;
using Mobile.UI.Tests;
using Newtonsoft.Json;

namespace Client.Core.Tests.SketchJobs
{
    /// <summary>
    /// The sketch editor's page (SketchHelper.GetHtml) in headless Chromium as its web view, driven by SketchHelper as
    /// SketchDialogFragment drives it: the helper's calls run in the page, and the page's navigations to the app's
    /// host go to ShouldStartLoad.
    /// </summary>
    [Collection(ServerStubCollection.Name)]
    public sealed class SketchJobTests : IDisposable
    {
        readonly ClientApp app;
        readonly AppDevice device = new AppDevice();
        /// <summary>
        /// A unique temporary file per test instance, so parallel runs never share a page; Dispose
        /// deletes it.
        /// </summary>
        readonly string page = Path.Combine(Path.GetTempPath(), "sketch-" + Guid.NewGuid().ToString("N") + ".html");

        /// <summary>
        /// Each test gets a reset server and a fresh ClientApp, so the services that SketchHelper
        /// reads (FileManager, Database) are registered before it is built.
        /// </summary>
        public SketchJobTests(ServerStubFixture server)
        {
            server.Reset();
            app = new ClientApp(server.BaseUrl);
        }

        /// <summary>
        /// The browser goes first, then the app, then the page file.
        /// </summary>
        public void Dispose()
        {
            device.Dispose();
            app.Dispose();
            File.Delete(page);
        }

        [Fact]
        public async Task ALineDrawnComesBackAsTheValueAndPictureAndAValueSetComesBackTheSame()
        {
            File.WriteAllText(page, SketchHelper.GetHtml());
            // The session attaches to the first page target that reports about:blank, which is the
            // tab the new browser opens.
            var devTools = device.StartChromium();
            using var browser = await AppDevice.CdpSession.ConnectAsync(await device.WaitForPageAsync(devTools, "about:blank"));
            // One call at a time on the DevTools socket: the helper's calls come from the UI thread and the test.
            var gate = new SemaphoreSlim(1);
            // send blocks until the browser has answered, so it can serve as the helper's
            // synchronous script runner. Task.Run keeps the awaited call off the caller's thread.
            Action<string, JsonObject> send = (method, parameters) =>
            {
                gate.Wait();
                try { Task.Run(() => browser.SendAsync(method, parameters)).Wait(); } finally { gate.Release(); }
            };
            var fileManager = Services.Get<FileManager>();
            SketchHelper sketch = null;
            // The two callbacks answer at once: the first hands back the text it is given, and the
            // second just calls done.
            sketch = new SketchHelper(js => send("Runtime.evaluate", new JsonObject { ["expression"] = js }), Guid.NewGuid().ToString(), "", "Top Left",
                (text, done) => done(text), done => done(), fileManager, Services.Get<DeviceManager>());

            send("Fetch.enable", new JsonObject { ["patterns"] = new JsonArray(new JsonObject { ["urlPattern"] = "https://app.example/*" }) });
            using var stop = new CancellationTokenSource();
            // Polls the session's event queue every 20 ms until stop is cancelled. The test awaits
            // this loop before it returns, so it has ended before the browser session is disposed.
            var navigations = Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    if (browser.Events.TryDequeue(out var e) && (string)e["method"] == "Fetch.requestPaused")
                    {
                        // The page stays, as the web view's client stops the navigation; a page under way runs no script.
                        send("Fetch.failRequest", new JsonObject { ["requestId"] = (string)e["params"]["requestId"], ["errorReason"] = "Aborted" });
                        // The URL is handed over only after the request has been failed, so the
                        // page is idle again when the helper reacts.
                        sketch.ShouldStartLoad((string)e["params"]["request"]["url"]);
                    }
                    else
                    {
                        await Task.Delay(20);
                    }
                }
            });
            // Loaded as a file URI built from the temp path.
            send("Page.navigate", new JsonObject { ["url"] = new Uri(page).AbsoluteUri });
            // Initialize runs only once the document has finished loading, because its script
            // needs the page's functions.
            await AppDevice.WaitForAsync(async () => await browser.EvaluateAsync("document.readyState") == "complete", "the sketch page");
            // A 300×200 pad, so every pointer point used below lies inside it.
            await sketch.Initialize(new SketchHelper.SketchSize { ActualWidth = 300, ActualHeight = 200 });

            // A single stroke: pressed at (20,20), moved through (120,90) and released at
            // (200,150).
            sketch.PointerPressed(new PointF(20, 20));
            sketch.PointerMoved(new PointF(120, 90));
            sketch.PointerReleased(new PointF(200, 150));
            // GetValue returns JSON that holds both the vector value and the id of the picture
            // file saved for it.
            var drawn = JsonConvert.DeserializeObject<SketchValue>(await sketch.GetValue());

            Assert.Contains("\"type\":\"polyline\"", drawn.Value);
            var picture = Services.Get<Database>().GetFileById(drawn.DrawFileId);
            // The picture's stored location is resolved under GfDirectory.Files before its bytes
            // are read.
            var png = File.ReadAllBytes(await fileManager.GetFullFilePath(picture.Location, GfDirectory.Files));
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));

            // A second stroke is drawn first so that SetValue has something to replace. Afterwards
            // the value must equal the first drawing, without this stroke.
            sketch.PointerPressed(new PointF(250, 20));
            sketch.PointerReleased(new PointF(20, 180));
            await sketch.SetValue(drawn);
            Assert.Equal(drawn.Value, JsonConvert.DeserializeObject<SketchValue>(await sketch.GetValue()).Value);
            // Ends the navigation loop before the session goes out of scope.
            stop.Cancel();
            await navigations;
        }

        [Fact]
        public async Task AValueRequestTheSketchPadLeavesUnansweredFailsRatherThanComingBackAsAnEmptySketch()
        {
            // The pad (SketchV2Helper's) runs nothing and never replies, so the two-second wait runs out.
            var sketch = new SketchV2Helper((method, parameters) => { }, null, null);
            // Any exception will do; the assertion is only that GetValue does not complete with an
            // empty sketch.
            await Assert.ThrowsAnyAsync<Exception>(() => sketch.GetValue());
        }
    }
}
