using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// A form's calculations in the form view: the seed's Total is =[Count]*[Price] and follows
    /// either number; the Notes box shows while Count is below 100 (its position's Visible formula).
    /// </summary>
    public class CalculationJobTests : IDisposable
    {
        const string Count = ".page input[style^=\"left:72px;top:280px;\"]";
        const string Price = ".page input[style^=\"left:72px;top:772px;\"]";
        const string Total = "document.querySelector('.page input[style^=\"left:176px;top:772px;\"]').value";
        const string NotesShown = "!!document.querySelector('.page textarea[style^=\"left:72px;top:308px;\"]')";
        readonly AppDevice device = new();

        [Fact]
        public async Task TotalFollowsCountAndPriceAndNotesHideForALargeCount()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();

            await EnterAsync(Count, "3");
            await EnterAsync(Price, "4");
            await device.WaitForAsync(Total + " === '12'", "the total of 3 × 4");
            await EnterAsync(Price, "5");
            await device.WaitForAsync(Total + " === '15'", "the total to follow the price");
            Assert.Equal("true", await device.App.EvaluateAsync(NotesShown));

            await EnterAsync(Count, "100");
            await device.WaitForAsync("!" + NotesShown + " && " + Total + " === '500'", "the notes to hide");
            await EnterAsync(Count, "2");
            await device.WaitForAsync(NotesShown, "the notes to show again");
        }

        /// <summary>Types the text over the input's value and leaves the field.</summary>
        async Task EnterAsync(string input, string text)
        {
            await device.App.EvaluateAsync($"document.querySelector('{input}').focus(); document.querySelector('{input}').select()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = text });
            await device.App.EvaluateAsync("document.activeElement.blur()");
        }

        public void Dispose() => device.Dispose();

        /// <summary>
        /// Price, given a Visible formula that hides it while Count is empty, is not drawn when the
        /// form opens; once Count is entered it shows, and Return in it moves on to Total.
        /// </summary>
        [Fact]
        public async Task ANumberHiddenWhenTheFormOpensShowsAndTakesReturnToTheNextField()
        {
            // The seed with the formula on Price's position, beside the stand-in's own seed and its files.
            var output = System.IO.Path.Combine(AppDevice.Root, "stubs", "ServerStub", "bin", new System.IO.DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0");
            var seed = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(output, "seed.json")));
            foreach (var position in seed["Clients"][0]["Templates"][0]["Pages"][0]["FieldPositions"].AsArray())
            {
                if ((string)position["Id"] == "99999999-0000-0000-0000-000000000117")
                {
                    position["form"] = JsonNode.Parse("[{ \"Key\": \"Visible\", \"Value\": \"=[Count]>0\" }]");
                }
            }
            var seedFile = System.IO.Path.Combine(output, "seed-hidden-price.json");
            System.IO.File.WriteAllText(seedFile, seed.ToJsonString());
            // The stand-in takes ServerStub:SeedFile from its environment and reads the file as it starts.
            Environment.SetEnvironmentVariable("ServerStub__SeedFile", seedFile);
            try
            {
                await device.StartAsync();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ServerStub__SeedFile", null);
                System.IO.File.Delete(seedFile);
            }
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            Assert.Equal("false", await device.App.EvaluateAsync($"!!document.querySelector('{Price}')"));

            await EnterAsync(Count, "3");
            await device.WaitForAsync($"!!document.querySelector('{Price}')", "the price to show");
            await device.App.EvaluateAsync($"document.querySelector('{Price}').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "4" });
            foreach (var type in new[] { "keyDown", "keyUp" })
                await device.App.SendAsync("Input.dispatchKeyEvent", new JsonObject { ["type"] = type, ["key"] = "Enter", ["code"] = "Enter", ["windowsVirtualKeyCode"] = 13 });
            await device.WaitForAsync("document.activeElement === document.querySelector('.page input[style^=\"left:176px;top:772px;\"]')", "Return to move on to the total");
            await device.WaitForAsync(Total + " === '12'", "the total of 3 × 4");
        }
    }
}
