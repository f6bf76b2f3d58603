using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MiroLor.Tests
{
    /// <summary>
    /// Filling in a form on the Android host: a new form of the seed's template "Site inspection"
    /// (started by its link, as the template list does), its fields tapped on the drawn page and
    /// typed into or set by their editors from the device (location, gallery picture, camera's
    /// barcode: the host's settings), then completed or left; the server stand-in then has it. Page 1
    /// is 612 points wide, drawn 412 pixels wide, so a point of the template is 412/612 of a pixel;
    /// the toolbar takes no height on the host.
    /// </summary>
    public class FormEditorJobTests : IDisposable
    {
        const string Inspector = "touch 149 89";
        const string Count = "touch 116 196";
        const string Price = "touch 80 525";
        const string Photo = "touch 116 340";
        const string Code = "touch 270 272";
        const string Where = "touch 116 491";
        const string When = "touch 116 310";
        const string Part = "touch 250 195";
        const string Qty = "touch 330 195";

        readonly AndroidDevice device = new();

        [Fact]
        public async Task AFilledInFormCalculatesItsTotalAndReachesTheServerCompleted()
        {
            // A second page (page 1's picture, no fields), so the pages are taller than the screen.
            device.SeededTemplate = template =>
            {
                var page = template["Pages"][0].DeepClone();
                (page["Id"], page["Number"], page["FileId"], page["FieldPositions"]) = ("88888888-0000-0000-0000-000000000002", 2, "55555555-0000-0000-0000-000000000009", new JsonArray());
                template["Pages"].AsArray().Add(page);
                var files = template.Parent.Parent["Files"].AsArray();
                var file = files.Single(x => x["Id"].GetValue<string>() == template["Pages"][0]["FileId"].GetValue<string>()).DeepClone();
                file["Id"] = "55555555-0000-0000-0000-000000000009";
                files.Add(file);
            };
            await OpenNewFormAsync(device);
            device.Send(Inspector);
            device.Send("type focused Ada Lovelace");
            // Complete tapped at once, the required Inspector still being typed in: its text is in the form first.
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Reopen\"");
            Assert.Equal("Ada Lovelace", await FieldEditorJobTests.SavedValueAsync(device, "66666666-0000-0000-0000-000000000001"));
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Complete\"");
            device.Send(Count);
            device.Send("type focused 3");
            device.Send(Price);
            device.Send("type focused 4");
            device.Send(Inspector);
            device.Send(When);
            await device.ScreenAsync("-- dialog", "fragment_datepicker_tp TimePicker");
            device.Send("tap OK");
            // The list of fields shows the calculated Total = Count * Price, and the group's choices.
            device.Send("tap BottomBtnFormModeView");
            var list = await device.ScreenAsync("\"Total\"\n      - EditText \"12\"", "- RadioButton \"A\"\n      - RadioButton \"B\"\n      - RadioButton \"C\"");
            // The date-time field opens date and time pickers there; OK keeps the time it has.
            var when = Regex.Match(list, "\"When\"\n *- EditText \"(.+)\"").Groups[1].Value;
            device.Send("tap " + when);
            await device.ScreenAsync("timePicker TimePicker");
            device.Send("tap button_ok");
            await device.ScreenAsync($"\"When\"\n        - EditText \"{when}\"");
            // Typed into the list (Price's box, found by its text); leaving the box recalculates.
            device.Send("type 4 5");
            device.Send("type 3 3");
            await device.ScreenAsync("\"Total\"\n      - EditText \"15\"");
            device.Send("tap BottomBtnFormView");
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Reopen\"");
            // The server has the form completed ("c"), with the values typed and calculated.
            var form = await ServerFormAsync(x => x["c"] != null);
            Assert.Equal("Ada Lovelace", Value(form, "001"));
            Assert.Equal("15", Value(form, "118"));
            // Completed, the page opens no editor; reopened, it does again.
            device.Send(Inspector);
            device.Send("type focused Changed");
            await device.ScreenAsync("no edit view has the focus");
            Assert.Equal("Ada Lovelace", await FieldEditorJobTests.SavedValueAsync(device, "66666666-0000-0000-0000-000000000001"));
            // It still scrolls: drawn up as far as it goes (208 pixels), Price (at 525) is at 317.
            device.Send("drag 200 800 200 300");
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Complete\"");
            device.Send("touch 80 317");
            await device.ScreenAsync("TextMegaViewHelperEditText \"5\"");
            // Completed again and shown as the list, then reopened there: its boxes take typing again.
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Reopen\"");
            device.Send("tap BottomBtnFormModeView");
            await device.ScreenAsync("\"Price\"\n      - EditText \"5\"");
            device.Send("tap CompleteSwitch");
            await device.ScreenAsync("CompleteSwitch TextView \"Complete\"");
            device.Send("type 5 6");
            device.Send("back");
            for (var until = DateTime.UtcNow.AddSeconds(30); await FieldEditorJobTests.SavedValueAsync(device, "66666666-0000-0000-0000-000000000117") != "6"; await Task.Delay(500))
            {
                Assert.True(DateTime.UtcNow < until, "The price typed after reopening was not kept.");
            }
        }

        [Fact]
        public async Task TextStillBeingTypedWhenTheUserGoesBackIsKeptOnTheDeviceAndSent()
        {
            const string typed = "Keep me";
            await OpenNewFormAsync(device);
            device.Send(Inspector);
            device.Send("type focused " + typed);
            await device.ScreenAsync($"TextMegaViewHelperEditText \"{typed}\"");
            // Back straight away: the editor still has the focus, its text not yet in the form.
            device.Send("back");
            Assert.Equal(typed, await FieldEditorJobTests.SavedValueAsync(device, "66666666-0000-0000-0000-000000000001"));
            Assert.Equal(typed, Value(await ServerFormAsync(x => Value(x, "001") != null), "001"));
        }

        [Fact]
        public async Task CompletingWithTheRequiredInspectorEmptyListsItAndLeavesTheFormOpen()
        {
            await OpenNewFormAsync(device);
            device.Send("tap CompleteSwitch");
            var screen = await device.ScreenAsync("-- dialog", "Fill in these required fields", "Inspector");
            Assert.Contains("CompleteSwitch TextView \"Complete\"", screen);
        }

        [Fact]
        public async Task TheLocationPictureAndBarcodeEditorsSetTheirFieldsFromTheDevice()
        {
            const string picture = "../../tests/MiroLor.Tests/code.png";
            await OpenNewFormAsync(device, "--AndroidHost:Location", "51.5,-0.12", "--AndroidHost:Picture", picture, "--AndroidHost:ScannerPicture", picture);
            device.Send(Where);
            await device.ScreenAsync("-- dialog AlertDialog \"Where\": Latitude: 51.5");
            device.Send("tap OK");
            device.Send(Photo);
            await device.ScreenAsync("== MiroLor.UI.Activities.ImageActivity", "\"Gallery\"");
            device.Send("tap Gallery");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
            device.Send(Code);
            await device.ScreenAsync("textViewInputFieldValue EditText \"SN-4711\"");
            device.Send("tap buttonFormViewBarcodeScannerDone");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
            // The first row of the table, typed into on the page.
            device.Send(Part);
            device.Send("type focused Bolt");
            device.Send(Qty);
            device.Send("type focused 7");
            // Typed into and switched to the list at once: the editor, taken away, keeps its text.
            device.Send(Inspector);
            device.Send("type focused Ada");
            // In the list the picture's button offers to change it, and the table lists its rows.
            device.Send("tap BottomBtnFormModeView");
            await device.ScreenAsync("\"Photo\"\n      textfield_button_button Button \"Change image\"", "\"Inspector\"\n      - EditText \"Ada\"", "- TableHeader \"Parts\" disabled\n      - TextView \"Row 1\"\n      - EditText \"Bolt, 7\"");
            Assert.Equal("Ada", await FieldEditorJobTests.SavedValueAsync(device, "66666666-0000-0000-0000-000000000001"));
            // Leaving the editor saves the form and sends it.
            device.Send("back");
            var form = await ServerFormAsync(x => Value(x, "115") != null);
            Assert.Equal("SN-4711", Value(form, "115"));
            Assert.Equal("Ada", Value(form, "001"));
            Assert.StartsWith("{\"Latitude\":51.5,\"Longitude\":-0.12,", Value(form, "112"));
            Assert.Contains("\"AttachmentId\":", Value(form, "107"));
        }

        [Fact]
        public async Task AGpsFieldShownAsAMapIsSetInItsDialogFromTheDevicesLocation()
        {
            // The seed's GPS field "Where" drawn as a map (display type 0).
            device.SeededTemplate = template => template["Pages"][0]["FieldPositions"].AsArray().Single(x => x["f"].GetValue<string>().EndsWith("112"))["dt"] = 0;
            await OpenNewFormAsync(device, "--AndroidHost:Location", "51.5,-0.12");
            device.Send(Where);
            await device.ScreenAsync("-- dialog", "gf_ok_button_gpsfield Button \"OK\"");
            device.Send("tap gf_ok_button_gpsfield");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
            device.Send("back");
            var form = await ServerFormAsync(x => Value(x, "112") != null);
            Assert.StartsWith("{\"Latitude\":51.5,\"Longitude\":-0.12,", Value(form, "112"));
        }

        [Fact]
        public async Task OkInTheGpsMapDialogKeepsTheSavedLocationItShows()
        {
            // A form whose GPS field "Where" (drawn as a map) holds a location other than the device's:
            // the seeded form's value is of the template's first field, so "Where" is put first.
            device.SeededTemplate = template =>
            {
                var fields = template["Fields"].AsArray();
                var where = fields.Single(x => x["Id"].GetValue<string>().EndsWith("112"));
                fields.Remove(where);
                fields.Insert(0, where);
                template["Pages"][0]["FieldPositions"].AsArray().Single(x => x["f"].GetValue<string>().EndsWith("112"))["dt"] = 0;
            };
            device.SeededForm = "Site inspection";
            device.SeededValue = "{\"Accuracy\":5,\"Latitude\":48.85,\"Longitude\":2.35}";
            await device.SignInAsync("--AndroidHost:Location", "51.5,-0.12");
            await device.LoggedAsync("End full sync");
            device.Send("tap Site inspection");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity", "CompleteSwitch TextView \"Complete\"");
            await Task.Delay(TimeSpan.FromSeconds(5));
            device.Send(Where);
            await device.ScreenAsync("-- dialog", "gf_ok_button_gpsfield Button \"OK\"");
            device.Send("tap gf_ok_button_gpsfield");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
            device.Send("back");
            // Saved again, the value is written in the app's order of keys.
            var form = await ServerFormAsync(x => Value(x, "112")?.StartsWith("{\"Latitude\"") == true);
            Assert.StartsWith("{\"Latitude\":48.85,\"Longitude\":2.35,", Value(form, "112"));
        }

        [Fact]
        public async Task TheListShowsAChoiceGroupWhoseLayoutStillListsARemovedChoice()
        {
            // The data layout lists a choice that the field no longer has.
            device.SeededTemplate = template => template["DataLayouts"][0]["DataLayoutTabs"][0]["Sections"][0]["Positions"].AsArray()
                .Single(x => x["f"].GetValue<string>().EndsWith("103"))["ids"].AsArray().Add("77777777-0000-0000-0000-000000000199");
            await OpenNewFormAsync(device);
            device.Send("tap BottomBtnFormModeView");
            Assert.DoesNotContain("!! the app stopped", await device.ScreenAsync("- RadioButton \"A\"\n      - RadioButton \"B\"\n      - RadioButton \"C\""));
        }

        /// <summary>The new form as the server has it, once it is there and matches (within 30 s).</summary>
        async Task<JsonNode> ServerFormAsync(Func<JsonNode, bool> done)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(500))
            {
                var form = JsonNode.Parse(await device.ServerFormsAsync("Site inspection"))["Entity"].AsArray().SingleOrDefault();
                if (form != null && done(form) || DateTime.UtcNow > until)
                {
                    return form;
                }
            }
        }

        /// <summary>A form's value of the seed template's field whose id ends so.</summary>
        static string Value(JsonNode form, string field) =>
            form?["v"].AsArray().FirstOrDefault(x => x["f"].GetValue<string>().EndsWith(field))?["v"].GetValue<string>();

        internal static async Task OpenNewFormAsync(AndroidDevice device, params string[] hostSettings)
        {
            await device.SignInAsync(hostSettings);
            // The template's page pictures come with the first sync; without them the form opens as a list.
            await device.LoggedAsync("End full sync");
            device.Send("open formsapp://template?id=44444444-0000-0000-0000-000000000001");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity", "CompleteSwitch TextView \"Complete\"");
            // The page's picture and fields come in off the main thread once the page is on screen.
            await Task.Delay(TimeSpan.FromSeconds(5));
        }

        public void Dispose() => device.Dispose();
    }
}
