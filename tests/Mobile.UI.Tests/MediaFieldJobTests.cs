using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// The form view's drawn and picked fields of the seed template "Site inspection": each is
    /// tapped on the page, filled in its editor (the signature and sketch pads take a finger's
    /// strokes) and shows its picture in the field, also when the form is opened again.
    /// </summary>
    public class MediaFieldJobTests : IDisposable
    {
        const string Photo = "476", Sig = "538", ESig = "600", Initials = "628", Drawing = "656";
        readonly AppDevice device = new();

        [Fact]
        public async Task SignatureDrawnWithTheFingerIsStoredInTheField()
        {
            await StartFormAsync();
            await OpenEditorAsync(Sig);
            await device.App.ClickAsync(".tab-wrapper .tab:last-child");
            await device.WaitForAsync("(c => c.toDataURL() === Object.assign(document.createElement('canvas'), { width: c.width, height: c.height }).toDataURL())"
                + "(document.getElementById('signatureIFrame').contentDocument.getElementById('signature'))", "the pad to clear the typed name for drawing");
            await DrawAsync("signatureIFrame");
            await DoneAsync(Sig);
        }

        [Fact]
        public async Task ESignatureDrawnAndTypedInitialsAreStoredInTheirFields()
        {
            await StartFormAsync();
            await OpenEditorAsync(ESig);
            await device.WaitForAsync("document.querySelector('.legal-jargon').innerText.startsWith('By signing')", "the signature's legal text");
            await DrawAsync("signatureIFrame");
            await DoneAsync(ESig);
            // The initials start typed from the user's name, a value with no picture yet.
            await OpenEditorAsync(Initials);
            await DoneAsync(Initials);
        }

        [Fact]
        public async Task SketchDrawnWithTheFingerIsStoredInTheField()
        {
            await StartFormAsync();
            await OpenEditorAsync(Drawing);
            // A colour picked in the colour picker's grid (closed again by its button) is the next stroke's.
            await device.App.ClickAsync(".color-picker-button");
            await device.App.ClickAsync(".mud-picker-color-dot[style*=\"rgba(208,58,32,1)\"]");
            await device.App.ClickAsync(".color-picker-button");
            await device.WaitForAsync("!document.querySelector('.sketch-modal .mud-overlay')", "the colour picker to close");
            await DrawAsync("sketchIFrame");
            await DoneAsync(Drawing);
            Assert.Contains("#D03A20", await device.App.EvaluateAsync("window.replies.find(x => x.includes('retrieveValue'))"));
        }

        [Fact]
        public async Task SignatureAndSketchShowTheirPicturesEachTimeTheFormIsOpenedAgain()
        {
            await StartFormAsync();
            await OpenEditorAsync(Sig);
            await DoneAsync(Sig);
            await OpenEditorAsync(Drawing);
            await DrawAsync("sketchIFrame");
            await DoneAsync(Drawing);
            for (var i = 0; i < 5; i++)
            {
                // Back (Escape) leaves the form; the recent forms open it again.
                await device.BackAsync();
                await device.WaitForAsync("!location.pathname.startsWith('/formeditor')", "the form to close");
                await device.App.SendAsync("Page.navigate", new JsonObject { ["url"] = await device.App.EvaluateAsync("location.origin") + "/recents" });
                await device.WaitForAsync("!!document.querySelector('.forms .item')", "the form in the recent forms");
                await device.App.ClickAsync(".forms .item");
                await device.WaitForAsync($"!!document.querySelector('{Field(Sig)} img[src^=\"blob:\"]') && !!document.querySelector('{Field(Drawing)} img[src^=\"blob:\"]')", "both pictures", 15);
            }
        }

        [Fact]
        public async Task ImageChosenFromThePhotoLibraryIsStoredInTheField()
        {
            await StartFormAsync("--MauiBrowserHost:Photo", Path.Combine(AppDevice.Root, "Mobile.UI", "wwwroot", "images", "thumbnail.png"));
            await device.App.ClickAsync(Field(Photo));
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the action sheet");
            await device.App.ClickAsync(".host-action-sheet button:first-child");
            await device.WaitForAsync($"!!document.querySelector('{Field(Photo)} img[src^=\"blob:\"]')", "the photo in its field");
        }

        static string Field(string y) => $"svg[x=\"72\"][y=\"{y}\"]";

        /// <summary>Signs in and starts a form from the seed template through its deep link.</summary>
        async Task StartFormAsync(params string[] hostSettings)
        {
            await device.StartAsync(hostSettings);
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            await device.App.EvaluateAsync("window.replies = []; addEventListener('message', e => window.replies.push(String(e.data)))");
        }

        /// <summary>Taps the field and waits until its editor's pad has answered the command to initialize.</summary>
        async Task OpenEditorAsync(string field)
        {
            await device.App.EvaluateAsync("window.replies = []");
            await device.App.ClickAsync(Field(field));
            await device.WaitForAsync("window.replies.some(x => x.includes('initialize'))", "the editor's pad");
            await Task.Delay(500);
        }

        /// <summary>A finger's zigzag across the pad.</summary>
        async Task DrawAsync(string frame)
        {
            var box = JsonNode.Parse(await device.App.EvaluateAsync($"JSON.stringify(document.getElementById('{frame}').getBoundingClientRect())"));
            double x = (double)box["x"] + 20, y = (double)box["y"] + (double)box["height"] / 2;
            await Touch("touchStart", x, y);
            for (var i = 1; i <= 8; i++)
            {
                await Touch("touchMove", x + i * 15, y + (i % 2 == 0 ? -8 : 8));
            }
            await device.App.SendAsync("Input.dispatchTouchEvent", new JsonObject { ["type"] = "touchEnd", ["touchPoints"] = new JsonArray() });
        }

        Task Touch(string type, double x, double y) => device.App.SendAsync("Input.dispatchTouchEvent",
            new JsonObject { ["type"] = type, ["touchPoints"] = new JsonArray(new JsonObject { ["x"] = x, ["y"] = y }) });

        async Task DoneAsync(string field)
        {
            await device.App.ClickAsync(".modal .footer button:last-child");
            await device.WaitForAsync($"!document.querySelector('.modal') && !!document.querySelector('{Field(field)} img[src^=\"blob:\"]')", "the picture in its field");
        }

        public void Dispose() => device.Dispose();
    }
}
