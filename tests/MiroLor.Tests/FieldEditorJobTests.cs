using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SQLite;

namespace MiroLor.Tests
{
    /// <summary>
    /// The field editors of the form view whose kinds 015's tests don't reach, on the Android host:
    /// each field of the seed's template is tapped on the drawn page (a template point is 412/612 of
    /// a pixel), set in its dialog, and its value found in the form the app saved on the device.
    /// </summary>
    public class FieldEditorJobTests : IDisposable
    {
        readonly AndroidDevice device = new();

        [Fact]
        public async Task ADropDownItemAndADatabaseRowFoundBySearchArePutInTheirFields()
        {
            await FormEditorJobTests.OpenNewFormAsync(device);
            device.Send("touch 116 116");
            await device.ScreenAsync("drop_down_list ListView", "TextView \"Fail\"");
            device.Send("tap Fail");
            Assert.Equal("Fail", await SavedValueAsync(device, "66666666-0000-0000-0000-000000000002"));
            device.Send("touch 149 170");
            await device.ScreenAsync("dbFieldResult ListView", "TextView \"South yard\"");
            device.Send("type dbFieldLookup quay");
            // The search runs a moment after the typing; then only the matching row is listed.
            for (var until = DateTime.UtcNow.AddSeconds(30); (await device.ScreenAsync("TextView \"North quay\"")).Contains("South yard"); await Task.Delay(200))
            {
                Assert.True(DateTime.UtcNow < until, "The search did not narrow the list.");
            }
            device.Send("tap North quay");
            Assert.Equal("North quay", await SavedValueAsync(device, "66666666-0000-0000-0000-000000000004"));
            // The time field set on the page opens its picker again when tapped in the list.
            device.Send("touch 116 291");
            await device.ScreenAsync("-- dialog AlertDialog", "TimePicker TimePicker");
            device.Send("tap OK");
            device.Send("tap BottomBtnFormModeView");
            await device.ScreenAsync("- TextView \"Clock\"");
            device.Send("tap Clock");
            await device.ScreenAsync("time_ok_button Button \"OK\"");
        }

        [Fact]
        public async Task TheFileAttachmentFieldOpensItsPageWithTheAddFileMenu()
        {
            await FormEditorJobTests.OpenNewFormAsync(device);
            // The sketch field above it opens its editor, whose tool button opens the tool picker, and the app does not stop.
            device.Send("touch 116 462");
            await device.ScreenAsync("-- dialog", "sketch_toolbar_tool ImageButton");
            device.Send("tap sketch_toolbar_tool");
            Assert.DoesNotContain("!! the app stopped", await device.ScreenAsync("toolTypeGridView GridView"));
            device.Send("back");
            device.Send("tap cancel_button");
            device.Send("touch 116 510");
            await device.ScreenAsync("== MiroLor.UI.Activities.XFActivity", "TextView \"Attach\"", "Maximum files allowed: 5", "menu  \"Add file\"");
            // Back leaves the page for the editor, and the editor's Back reaches the list: no other form is made.
            device.Send("back");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity");
            device.Send("back");
            await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity");
            using var connection = new SQLiteConnection(Path.Combine(device.Home, "Documents", "database", "database.db3"), SQLiteOpenFlags.ReadOnly);
            Assert.Equal(1, connection.ExecuteScalar<int>("select count(*) from Form"));
        }

        /// <summary>Waits for the field's value in the form the app keeps in its database on the device.</summary>
        internal static async Task<string> SavedValueAsync(AndroidDevice device, string fieldId)
        {
            var database = Path.Combine(device.Home, "Documents", "database", "database.db3");
            for (var until = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(500))
            {
                using var connection = new SQLiteConnection(database, SQLiteOpenFlags.ReadOnly) { BusyTimeout = TimeSpan.FromSeconds(5) };
                var value = connection.QueryScalars<string>("select Value from Form").SelectMany(x => JsonNode.Parse(x)["v"]?.AsArray() ?? new JsonArray())
                    .FirstOrDefault(x => (string)x["f"] == fieldId)?["v"];
                if (value != null || DateTime.UtcNow > until)
                {
                    return (string)value;
                }
            }
        }

        public void Dispose() => device.Dispose();
    }
}
