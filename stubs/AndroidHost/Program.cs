// Stand-in for the Android device that runs 003 MiroLor (the older Android front end), which can't
// be had here. Android reads the app's manifest, creates its Application (GFApp) and calls
// OnCreate, starts the launcher activity and then each activity the app asks for, runs their
// lifecycles, shows their views, dialogs and fragments, and passes the user's taps and keys on.
// This program does that part and no more: the Android stand-in's HostRuntime runs the app's
// components on a main thread, layouts come from 003's Resources folder; this program reads the
// manifest, prints the current screen for a person whenever it changes (the activity, then each
// visible view: id, class, text, checked/disabled; dialogs; the options menu; what the browser
// shows), prints each toast the app shows in a line, and takes typed commands, one a line, from standard input:
//   tap <id or text>          taps a view; in a dialog also its button by text or positive/negative/neutral
//   type <id> <text>          types the text into an edit view (its text is replaced);
//                             type focused <text> into the edit view that has the focus
//   done                      the keyboard's action key (done, next...) on the edit view that has the focus
//   touch <x> <y>             a finger's touch (down, up) at that point of the screen, in pixels
//   drag <x1> <y1> <x2> <y2>  a finger drawn in a straight line from one point to the other (down, moves, up)
//   menu <item id>            picks an item of the options menu (one without an id by its title) or of the open navigation drawer's menu;
//                             menu home is the action bar's home button (up, or the drawer)
//   back                      the back key
//   open <link>               a link given to the app as Android would (a VIEW intent), e.g. the sign-in answer
//   signin <user> <password>  the device's browser fills in and sends the sign-in page that the app opened
//   shot <file.png>           what the screen draws, as a picture
//   page <function> <link>    a web view's page (which runs no script here) answers the app's call of its
//                             function by going to the link, as its script would (e.g. a drawing's value)
//   screen                    prints the screen again
//   quit
// Settings (command line, e.g. --AndroidHost:Width 412): AndroidHost:ProjectDirectory (003's folder
// with AndroidManifest.xml, Resources/ and Assets/; default this source tree's), AndroidHost:Width and :Height
// (the screen in pixels; default 412 x 915), AndroidHost:PickedFile (the file the user picks in the
// file picker; default none: the user cancels), AndroidHost:Location (where the device is, as
// <latitude>,<longitude>; default none: no fix), AndroidHost:Picture (the picture file the gallery
// app gives when the app asks for one; default none: no gallery app), AndroidHost:ScannerPicture
// (the picture file the camera shows the barcode scanner; default none). The device's data lives
// under $HOME, as the app's does on the device.
using System.Reflection;
using Android.App;
using Android.Content.Res;
using AndroidHost;

var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (var i = 0; i + 1 < args.Length; i += 2)
{
    settings[args[i].TrimStart('-')] = args[i + 1];
}
var project = settings.GetValueOrDefault("AndroidHost:ProjectDirectory")
    ?? typeof(Screen).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(x => x.Key == "MiroLorProjectDirectory").Value;
Android.Views.Display.ScreenWidth = int.Parse(settings.GetValueOrDefault("AndroidHost:Width", "412"));
Android.Views.Display.ScreenHeight = int.Parse(settings.GetValueOrDefault("AndroidHost:Height", "915"));
Plugin.FilePicker.CrossFilePicker.PickedFile = settings.GetValueOrDefault("AndroidHost:PickedFile");
if (settings.GetValueOrDefault("AndroidHost:Location")?.Split(',') is [var latitude, var longitude])
{
    Android.Locations.LocationManager.DevicePosition = new Android.Locations.Location("gps")
    {
        Latitude = double.Parse(latitude, System.Globalization.CultureInfo.InvariantCulture), Longitude = double.Parse(longitude, System.Globalization.CultureInfo.InvariantCulture)
    };
}
if (settings.GetValueOrDefault("AndroidHost:Picture") is string picture)
{
    // The gallery app: it takes the app's request for a picture and answers with the file's link.
    Android.Content.PM.PackageManager.OtherApps[Android.Content.Intent.ActionGetContent] = new Android.Content.PM.ResolveInfo
    {
        Label = "Gallery", ActivityInfo = new Android.Content.PM.ActivityInfo { PackageName = "com.android.gallery", Name = "com.android.gallery.Pick" }
    };
    HostRuntime.ExternalResult = intent => intent.Action == Android.Content.Intent.ActionGetContent
        ? new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(picture)))) : null;
}
ZXing.Mobile.ZXingScannerFragment.CameraPicture = settings.GetValueOrDefault("AndroidHost:ScannerPicture") is string frame ? File.ReadAllBytes(frame) : null;

// The app's own files folder exists from its install on, as on Android, where Xamarin's
// MyDocuments is that folder (here $HOME/Documents).
Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

var app = typeof(MiroLor.Resource).Assembly;
ResourceTable.Load(Path.Combine(project, "Resources"), typeof(MiroLor.Resource));
// The app's assets, which the package carries beside its resources.
AssetManager.Root = Path.Combine(project, "Assets");
var manifest = new Manifest(Path.Combine(project, "AndroidManifest.xml"), app);
HostRuntime.Resolve = manifest.Resolve;
foreach (var type in manifest.SingleTask)
{
    HostRuntime.SingleTask.Add(type);
}

var browser = new Browser();
var screen = new Screen(browser);
HostRuntime.ExternalIntent += browser.Open;
HostRuntime.ExternalIntent += screen.Share;
// As the user allows each permission at the app's prompt: the manifest's permissions are granted.
Android.Content.Context.GrantedPermissions.UnionWith(manifest.Permissions);
HostRuntime.Crashed += e => Console.WriteLine("!! the app stopped: " + e);
// A toast as it shows, in a line of its own (its lines joined by " / ").
Android.Widget.Toast.Shown += (toast, _) => Console.WriteLine("-- toast " + ((Android.Widget.Toast)toast).Text.Replace("\n", " / "));

// The Java classes that the app's package carries: com.draberia.jmdns.Helper, which 001 binds.
Com.Draberia.Jmdns.Java.Helper.Install();
// Xamarin.Forms' services that a device gives (main thread, timers, text sizes), which 012's pages use from when they are made.
Xamarin.Forms.Forms.Init(null, null);

// As Android starts an app from its launcher icon: the application, then the launcher activity.
HostRuntime.Start(manifest.Application);
HostRuntime.StartActivity(null, new Android.Content.Intent(Android.App.Application.Context, manifest.Launcher));
screen.Watch();

while (Console.ReadLine() is string line)
{
    float Number(int i) => float.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i + 1], System.Globalization.CultureInfo.InvariantCulture);
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    var rest = words.Length > 1 ? words[1].Trim() : "";
    var (first, second) = (rest.Split(' ', 2)[0], rest.Contains(' ') ? rest.Split(' ', 2)[1] : "");
    if (words[0] == "quit")
    {
        break;
    }
    screen.Do(words[0] switch
    {
        "tap" => () => screen.Tap(rest),
        "type" => () => { if (first == "focused") screen.TypeFocused(second); else screen.Type(first, second); },
        "done" => screen.Done,
        "touch" => () => screen.Touch(Number(0), Number(1)),
        "drag" => () => screen.Drag(Number(0), Number(1), Number(2), Number(3)),
        "menu" => () => screen.Menu(rest),
        "back" => HostRuntime.Back,
        "open" => () => HostRuntime.OpenLink(rest),
        "signin" => () => browser.SignInAsync(first, second).GetAwaiter().GetResult(),
        "shot" => () => Console.WriteLine("shot: " + screen.Shot(rest)),
        "page" => () => Android.Webkit.WebView.Answer(first, second),
        "screen" => () => { },
        _ => () => Console.WriteLine("?? commands: tap, type, done, touch, drag, menu, back, open, signin, shot, page, screen, quit")
    });
}
