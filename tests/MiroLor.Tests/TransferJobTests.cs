using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

namespace MiroLor.Tests
{
    /// <summary>
    /// Local network transfer of a form between two devices, without the server: alice's and bob's
    /// devices each in a network namespace of its own (each with its own server stand-in and Azurite
    /// on 127.0.0.1, and the transfer's fixed port), joined by a veth pair as by one Wi-Fi. Needs root.
    /// And a transfer to bob through the server, from alice's device alone.
    /// </summary>
    public class TransferJobTests : IDisposable
    {
        readonly AndroidDevice alice = new() { SeededForm = "Gate inspection", SeededValue = "Ada Lovelace" };
        readonly AndroidDevice bob = new() { SeededForm = "Own inspection", SeededOwner = 1 };
        readonly Process[] azurites = new Process[2];

        [Fact]
        public async Task AFormSentToBobIsAcceptedAndBobFindsItWithItsValues()
        {
            await OpenTransfersAsync(multicast: true, aliceOpenedHerForm: true);
            await SendAsync();
            bob.Send("tap positive");
            await alice.ScreenAsync("-- dialog", "Form transferred");
            bob.Send("back");
            await bob.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "\"Gate inspection\"", "Transferred to you by Alice Archer");
            bob.Send("tap Gate inspection");
            await bob.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity \"Gate inspection\"", "CompleteSwitch");
            // The page comes in off the main thread once it is on screen; then the inspector's field is tapped (as in FormEditorJobTests).
            await Task.Delay(TimeSpan.FromSeconds(5));
            bob.Send("touch 149 89");
            await bob.ScreenAsync("TextMegaViewHelperEditText \"Ada Lovelace\"");
            // Alice goes on working: she starts another form; the one she gave away stays off her device.
            alice.Send("tap negative");
            alice.Send("open formsapp://template?id=44444444-0000-0000-0000-000000000001");
            await alice.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity \"Site inspection\"", "CompleteSwitch");
            alice.Send("back");
            Assert.DoesNotContain("Gate inspection", await alice.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "\"Site inspection\""));
            using var database = new SQLiteConnection(Path.Combine(alice.Home, "Documents", "database", "database.db3"), SQLiteOpenFlags.ReadOnly);
            Assert.Equal(0, database.ExecuteScalar<int>("select count(*) from Form where Name = ?", "Gate inspection"));
        }

        [Fact]
        public async Task BobAddedByHisAddressWhereNoMulticastPassesIsAskedToAcceptTheForm()
        {
            await OpenTransfersAsync(multicast: false);
            alice.Send("tap add_by_ip_button");
            await alice.ScreenAsync("-- dialog", "ip EditText");
            alice.Send("type ip 10.78.0.2");
            alice.Send("tap positive");
            await SendAsync();
        }

        [Fact]
        public async Task AFormBobDeclinesStaysWithAlice()
        {
            await OpenTransfersAsync(multicast: true);
            await SendAsync();
            bob.Send("tap negative");
            await alice.ScreenAsync("-- dialog", "declined");
            alice.Send("tap negative");
            alice.Send("back");
            await alice.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "\"Gate inspection\"");
        }

        [Fact]
        public async Task AFormAliceTransfersToBobThroughTheServerIsBobsAndLeavesHerList()
        {
            await alice.SignInAsAsync("alice", Array.Empty<string>(), "== MiroLor.UI.Activities.FormListActivity", "\"Gate inspection\"");
            await alice.FormActionAsync("Transfer", "== MiroLor.UI.Activities.TransferActivity", "transferTargetText TextView \"Bob Baker\"");
            alice.Send("tap Bob Baker");
            await alice.LoggedAsync("-- toast Form transferred / Gate inspection was transferred to Bob Baker.");
            // The way back to the list shows a new device's upgrade screen first.
            await alice.ScreenAsync("== MiroLor.UI.Activities.UpgradeActivity", "upgradeNotNowButton");
            alice.Send("tap upgradeNotNowButton");
            Assert.DoesNotContain("Gate inspection", await alice.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", "create_form_fab"));
            // Bob finds the form on the server once alice's device has sent it (within 30 s).
            for (var until = DateTime.UtcNow.AddSeconds(30); !(await alice.ServerFormsAsync("Gate inspection", "bob")).Contains("Gate inspection"); await Task.Delay(500))
            {
                Assert.True(DateTime.UtcNow < until, "The server stand-in does not give bob the form");
            }
        }

        /// <summary>Alice picks bob in her list of peers and confirms; bob is asked.</summary>
        async Task SendAsync()
        {
            // As on Android, the list's empty view (no users found, what to try) is gone once it lists someone.
            Assert.DoesNotContain("No users found on this network.", await alice.ScreenAsync("text1 TextView \"Bob Baker\""));
            alice.Send("tap Bob Baker");
            await alice.ScreenAsync("-- dialog", "Transfer this form to Bob Baker?");
            alice.Send("tap positive");
            await bob.ScreenAsync("-- dialog", "Accept Gate inspection from Alice Archer?");
        }

        /// <summary>
        /// Joins the devices' namespaces (multicast: with the default route that multicast needs), then
        /// signs each in, opens the transfer from its seeded form (alice's, if so, once she has had it open) and turns it on.
        /// </summary>
        async Task OpenTransfersAsync(bool multicast, bool aliceOpenedHerForm = false)
        {
            alice.Namespace = StartNamespace(0, alice.Home);
            bob.Namespace = StartNamespace(1, bob.Home);
            Run("ip", $"link add otx0 netns {alice.Namespace} type veth peer name otx1 netns {bob.Namespace}");
            for (var i = 0; i < 2; i++)
            {
                Run("nsenter", $"-t {azurites[i].Id} -n sh -c \"ip addr add 10.78.0.{i + 1}/24 dev otx{i} && ip link set otx{i} up{(multicast ? $" && ip route add default dev otx{i}" : "")}\"");
            }
            await Task.WhenAll(OpenTransferAsync(alice, "alice", "Gate inspection", aliceOpenedHerForm), OpenTransferAsync(bob, "bob", "Own inspection", false));
            // Bob's first and alice once his announcements (two, a second apart) are over: she finds him by browsing.
            bob.Send("tap enableOTbutton");
            await bob.ScreenAsync("disableOTbutton");
            await Task.Delay(TimeSpan.FromSeconds(3));
            alice.Send("tap enableOTbutton");
            await alice.ScreenAsync("disableOTbutton");
        }

        static async Task OpenTransferAsync(AndroidDevice device, string user, string form, bool opened)
        {
            await device.SignInAsAsync(user, Array.Empty<string>(), "== MiroLor.UI.Activities.FormListActivity", $"\"{form}\"");
            if (opened)
            {
                // Opened in the editor (with the template's pictures of the first sync) and left: the editor stays behind on the back stack.
                await device.LoggedAsync("End full sync");
                device.Send($"tap {form}");
                await device.ScreenAsync("== MiroLor.UI.Activities.FormEditorActivity", "CompleteSwitch");
                device.Send("back");
                await device.ScreenAsync("== MiroLor.UI.Activities.FormListActivity", $"\"{form}\"");
            }
            await device.FormActionAsync("Transfer", "== MiroLor.UI.Activities.TransferActivity", "enableOTbutton");
        }

        /// <summary>A network and mount namespace (the latter for its own /sys) whose first process is its Azurite.</summary>
        int StartNamespace(int index, string home)
        {
            var azurite = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../.ci/node/node_modules/.bin/azurite-blob"));
            var start = new ProcessStartInfo("unshare");
            foreach (var argument in new[] { "-nm", "sh", "-c", "mount -t sysfs none /sys && ip link set lo up && exec \"$0\" --silent --skipApiVersionCheck --loose --blobHost 127.0.0.1 --blobPort 10000 --location \"$1\"", azurite, Directory.CreateDirectory(Path.Combine(home, "azurite")).FullName })
            {
                start.ArgumentList.Add(argument);
            }
            azurites[index] = Process.Start(start);
            // Azurite runs once the namespace is made ready.
            while (File.ReadAllText($"/proc/{azurites[index].Id}/comm").Trim() != "node")
            {
                Thread.Sleep(50);
            }
            // It takes files once it listens: the server stand-in puts its seed's files there as it starts.
            Run("nsenter", $"-t {azurites[index].Id} -n timeout 30 bash -c \"until (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; do sleep 0.25; done\"");
            return azurites[index].Id;
        }

        static void Run(string program, string arguments)
        {
            var process = Process.Start(program, arguments);
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        public void Dispose()
        {
            foreach (var azurite in azurites)
            {
                azurite?.Kill(entireProcessTree: true);
                azurite?.WaitForExit();
            }
            alice.Dispose();
            bob.Dispose();
        }
    }
}
