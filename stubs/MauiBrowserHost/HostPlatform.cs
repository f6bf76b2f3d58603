// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): what the Android platform
// supplies to MAUI, its Essentials and the Android stand-in.
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace MauiBrowserHost;

/// <summary>
/// What the Android platform supplies to MAUI and its Essentials, which throw on plain net10.0:
/// the main thread and its dispatcher, preferences, network state, device and app details, the
/// device's location, its photo library, its launcher and its permissions. Essentials take a platform's
/// implementations through their internal SetDefault/SetCurrent/SetCustomImplementation hooks, so
/// these are installed the same way; their permission checks have no such hook and are patched
/// (Lib.Harmony) to answer that the user has granted the app's permissions.
/// The main thread is the renderer of the browser's circuit: work queued for it before a browser
/// connects runs once one does. An activity started to view a web address (a browser or custom
/// tab on Android) opens the address in a new tab of that browser, a file shared or opened through
/// Android's chooser opens there too (HostChooser.cs), and Android's dialogs and
/// MAUI's action sheets are shown over the page (wwwroot/platform.js).
/// </summary>
internal static class HostPlatform
{
    private static readonly object gate = new();
    private static readonly List<Action> queued = new();
    private static SynchronizationContext mainThread;
    private static IJSRuntime browser;

    public static bool IsMainThread => mainThread != null && SynchronizationContext.Current == mainThread;

    public static void BeginInvokeOnMainThread(Action action)
    {
        lock (gate)
        {
            if (mainThread == null)
            {
                queued.Add(action);
                return;
            }
        }
        mainThread.Post(_ => action(), null);
    }

    private static void SetMainThread(SynchronizationContext context)
    {
        Action[] waiting;
        lock (gate)
        {
            mainThread = context;
            waiting = queued.ToArray();
            queued.Clear();
        }
        foreach (var action in waiting)
        {
            context.Post(_ => action(), null);
        }
    }

    public static void Install(IConfiguration settings)
    {
        // The app's folders exist on the device from its install on; a folder missing here would
        // read as "" and put the app's data in the working directory.
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        var dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Mobile.UI");
        Directory.CreateDirectory(dataDirectory);

        DispatcherProvider.SetCurrent(new HostDispatcherProvider());
        CallHook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => IsMainThread), (Action<Action>)BeginInvokeOnMainThread);
        CallHook(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(dataDirectory, "preferences.json")));
        var harmony = new Harmony(nameof(HostPlatform));
        CallHook(typeof(FilePicker), "SetDefault", new HostFilePicker(settings["PickedFile"]));
        harmony.Patch(AccessTools.Method(typeof(FileBase), "PlatformOpenReadAsync"), new HarmonyMethod(typeof(HostFilePicker), nameof(HostFilePicker.OpenRead)));
        // The device is Android at API level 34; OperatingSystem answers for the machine this runs on.
        harmony.Patch(AccessTools.Method(typeof(OperatingSystem), nameof(OperatingSystem.IsAndroidVersionAtLeast)), new HarmonyMethod(typeof(HostPlatform), nameof(AndroidApiLevel)));
        // The device has a microphone.
        Android.Content.PM.PackageManager.SystemFeatures.Add(Android.Content.PM.PackageManager.FeatureMicrophone);
        CallHook(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        CallHook(typeof(Geolocation), "SetDefault", new HostGeolocation(settings.GetValue<double?>("Latitude"), settings.GetValue<double?>("Longitude")));
        CallHook(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        CallHook(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        foreach (var name in new[] { nameof(Permissions.BasePermission.CheckStatusAsync), nameof(Permissions.BasePermission.RequestAsync) })
        {
            harmony.Patch(AccessTools.Method(typeof(Permissions.BasePlatformPermission), name), new HarmonyMethod(typeof(HostPlatform), nameof(Granted)));
        }
        CallHook(typeof(MediaPicker), "SetDefault", new HostMediaPicker(settings["Photo"]));
        CallHook(typeof(Launcher), "SetDefault", new HostLauncher());
        Android.Content.Context.ActivityStarted += OnActivityStarted;
        AndroidX.AppCompat.App.AlertDialog.Showing += OnDialogShowing;
    }

    private static bool AndroidApiLevel(int major, ref bool __result)
    {
        __result = major <= 34;
        return false;
    }

    private static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    /// <summary>
    /// A dialog is shown over the page until a button is pressed (or, if it is cancelable, until a
    /// tap beside it); the user may take their time, so the call has no time limit.
    /// </summary>
    private static void OnDialogShowing(object sender, EventArgs e)
    {
        var dialog = (AndroidX.AppCompat.App.AlertDialog)sender;
        var buttons = dialog.ButtonTexts.OrderBy(x => x.Key).Select(x => new { which = x.Key, text = x.Value }).ToArray();
        BeginInvokeOnMainThread(async () =>
        {
            var which = await browser.InvokeAsync<int?>("hostShowDialog", CancellationToken.None, [dialog.Title, dialog.Message, buttons, dialog.Cancelable]);
            if (!dialog.IsShowing)
            {
                return;
            }
            if (which.HasValue)
            {
                dialog.Click(which.Value);
            }
            else
            {
                dialog.Dismiss();
            }
        });
    }

    private static void OnActivityStarted(object sender, Android.Content.Intent intent)
    {
        var address = intent.Data?.ToString();
        if (intent.Action == Android.Content.Intent.ActionView
            && Uri.TryCreate(address, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            BeginInvokeOnMainThread(() => _ = browser?.InvokeVoidAsync("open", address, "_blank").AsTask());
        }
        else if (intent.Action == Android.Content.Intent.ActionChooser && HostChooser.Keep(intent) is { } shared)
        {
            BeginInvokeOnMainThread(() => _ = browser?.InvokeVoidAsync("open", shared, "_blank").AsTask());
        }
    }

    private static void CallHook(Type type, string name, params object[] arguments)
    {
        var hook = type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                   ?? throw new MissingMethodException(type.FullName, name);
        hook.Invoke(null, arguments);
    }

    /// <summary>
    /// The context MAUI's window and pages get from the platform: the app's services, and the
    /// platform's action sheet, which MAUI looks up under its DisplayActionSheet key.
    /// </summary>
    public static IMauiContext CreateMauiContext(IServiceProvider appServices) => new MauiContext(new PlatformServices(appServices));

    /// <summary>
    /// Gives the window and its page the handlers the platform would make, so that MAUI treats
    /// them as shown (a page's action sheets wait until it is), and tells MAUI the window was
    /// created.
    /// </summary>
    public static void ShowWindow(Microsoft.Maui.Controls.Window window, IMauiContext mauiContext)
    {
        window.Handler = new ElementHandler(mauiContext);
        window.Page.Handler = new ViewHandler(mauiContext);
        ((IWindow)window).Created();
    }

    private static Task<string> ShowActionSheet(Page page, ActionSheetArguments arguments)
    {
        var choice = new TaskCompletionSource<string>();
        BeginInvokeOnMainThread(async () =>
        {
            try
            {
                choice.SetResult(await browser.InvokeAsync<string>("hostShowActionSheet", CancellationToken.None,
                    [arguments.Title, arguments.Cancel, arguments.Destruction, arguments.Buttons]));
            }
            catch (Exception e)
            {
                choice.SetException(e);
            }
        });
        return choice.Task;
    }

    private sealed class PlatformServices : IKeyedServiceProvider
    {
        private const string DisplayActionSheetServiceKey = "Microsoft.Maui.Controls.DisplayActionSheet";
        private readonly IServiceProvider appServices;

        public PlatformServices(IServiceProvider appServices)
        {
            this.appServices = appServices;
        }

        public object GetService(Type serviceType) => appServices.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey)
        {
            if (serviceType == typeof(Func<Page, ActionSheetArguments, Task<string>>) && Equals(serviceKey, DisplayActionSheetServiceKey))
            {
                return (Func<Page, ActionSheetArguments, Task<string>>)ShowActionSheet;
            }
            return (appServices as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
        }

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} under {serviceKey}.");
    }

    /// <summary>
    /// A handler with no native view: the browser draws the app, so it only carries the context.
    /// </summary>
    private class ElementHandler : IElementHandler
    {
        public ElementHandler(IMauiContext mauiContext)
        {
            MauiContext = mauiContext;
        }

        public object PlatformView => null;

        public IElement VirtualView { get; private set; }

        public IMauiContext MauiContext { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(IElement view) => VirtualView = view;

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object args = null)
        {
        }

        public void DisconnectHandler()
        {
        }
    }

    private sealed class ViewHandler : ElementHandler, IViewHandler
    {
        public ViewHandler(IMauiContext mauiContext) : base(mauiContext)
        {
        }

        public bool HasContainer { get; set; }

        public object ContainerView => null;

        IView IViewHandler.VirtualView => (IView)VirtualView;

        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => new Size(widthConstraint, heightConstraint);

        public void PlatformArrange(Rect frame)
        {
        }
    }

    /// <summary>
    /// A browser's circuit opens inside its renderer's synchronization context, which from then on
    /// is the main thread, and that browser is the device's screen.
    /// </summary>
    public sealed class MainThreadCircuitHandler : CircuitHandler
    {
        private readonly IJSRuntime jsRuntime;

        public MainThreadCircuitHandler(IJSRuntime jsRuntime)
        {
            this.jsRuntime = jsRuntime;
        }

        public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            browser = jsRuntime;
            SetMainThread(SynchronizationContext.Current);
            return Task.CompletedTask;
        }
    }

    private sealed class HostDispatcherProvider : IDispatcherProvider
    {
        private readonly HostDispatcher dispatcher = new();

        public IDispatcher GetForCurrentThread() => dispatcher;
    }

    private sealed class HostDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => !IsMainThread;

        public bool Dispatch(Action action)
        {
            BeginInvokeOnMainThread(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => BeginInvokeOnMainThread(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new HostDispatcherTimer();
    }

    private sealed class HostDispatcherTimer : IDispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => timer != null;

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => BeginInvokeOnMainThread(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating)
            {
                Stop();
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Preferences kept in a JSON file, one set of keys per shared name, as the platform keeps them
    /// in the app's storage.
    /// </summary>
    private sealed class HostPreferences : IPreferences
    {
        private readonly string file;
        private readonly Dictionary<string, Dictionary<string, string>> sets;

        public HostPreferences(string file)
        {
            this.file = file;
            sets = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
                : new Dictionary<string, Dictionary<string, string>>();
        }

        private Dictionary<string, string> Set(string sharedName)
        {
            var name = sharedName ?? "";
            if (!sets.TryGetValue(name, out var set))
            {
                set = sets[name] = new Dictionary<string, string>();
            }
            return set;
        }

        private void Save() => File.WriteAllText(file, JsonSerializer.Serialize(sets));

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (sets)
            {
                return Set(sharedName).ContainsKey(key);
            }
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (sets)
            {
                Set(sharedName).Remove(key);
                Save();
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (sets)
            {
                Set(sharedName).Clear();
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (sets)
            {
                if (value == null)
                {
                    Set(sharedName).Remove(key);
                }
                else
                {
                    Set(sharedName)[key] = JsonSerializer.Serialize(value);
                }
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (sets)
            {
                return Set(sharedName).TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
            }
        }
    }

    /// <summary>
    /// The platform's file picker: the user picks the file the setting PickedFile names, or, without
    /// it, cancels. A picked file is read from its path, as the platform reads it; Essentials have
    /// no hook for that, so their reading is patched.
    /// </summary>
    private sealed class HostFilePicker : IFilePicker
    {
        private readonly string file;

        public HostFilePicker(string file)
        {
            this.file = file;
        }

        public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(file == null ? null : new FileResult(Path.GetFullPath(file)));

        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => file == null ? [] : [await PickAsync(options)];

        public static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }
    }

    /// <summary>
    /// The network state of this machine's interfaces. The loopback interface counts: the app's
    /// server stand-in is reached through it.
    /// </summary>
    private sealed class HostConnectivity : IConnectivity
    {
        private static IEnumerable<NetworkInterface> Up() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up);

        public IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Up().Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi : ConnectionProfile.Ethernet)
                .Distinct()
                .ToList();

        public NetworkAccess NetworkAccess => Up().Any() ? NetworkAccess.Internet : NetworkAccess.None;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }

    /// <summary>
    /// The device's position, from the settings Latitude and Longitude; without them the device
    /// has no fix.
    /// </summary>
    private sealed class HostGeolocation : IGeolocation
    {
        private readonly Location location;

        public HostGeolocation(double? latitude, double? longitude)
        {
            location = latitude.HasValue && longitude.HasValue
                ? new Location(latitude.Value, longitude.Value) { Accuracy = 10, Timestamp = DateTimeOffset.UtcNow }
                : null;
        }

        public bool IsListeningForeground => false;

        public bool IsEnabled => location != null;

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(location);

        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(location);

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

        public void StopListeningForeground()
        {
        }

        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed
        {
            add { }
            remove { }
        }
    }

    /// <summary>
    /// The device's media: its photo library holds the picture named by the setting Photo (without
    /// it the user picks none); it has no camera.
    /// </summary>
    private sealed class HostMediaPicker : IMediaPicker
    {
        private readonly string photo;

        public HostMediaPicker(string photo)
        {
            this.photo = photo == null ? null : Path.GetFullPath(photo);
        }

        public bool IsCaptureSupported => false;

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(photo == null ? null : new FileResult(photo));

        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) =>
            Task.FromResult(photo == null ? new List<FileResult>() : new List<FileResult> { new FileResult(photo) });

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();

        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());

        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();
    }

    /// <summary>
    /// MAUI's launcher, as on Android: an address is viewed by the app that takes it (a web address
    /// by the browser), a file through Android's chooser by its content URI (HostChooser.cs).
    /// </summary>
    private sealed class HostLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        public Task<bool> OpenAsync(Uri uri)
        {
            Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            var context = Android.App.Application.Context;
            var view = new Android.Content.Intent(Android.Content.Intent.ActionView)
                .SetData(AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileProvider", new Java.IO.File(request.File.FullPath)));
            context.StartActivity(Android.Content.Intent.CreateChooser(view, request.Title));
            return Task.FromResult(true);
        }

        public async Task<bool> TryOpenAsync(Uri uri) => await CanOpenAsync(uri) && await OpenAsync(uri);
    }

    /// <summary>
    /// The installed app as Android lists it: its label (the name its desktop window carries, as
    /// no manifest is in the source), its package and Mobile.UI's version.
    /// </summary>
    private sealed class HostAppInfo : IAppInfo
    {
        public string PackageName => Android.App.Application.Context.PackageName;

        public string Name => "DrabeRia";

        public string VersionString => Version.ToString();

        public Version Version => typeof(Mobile.UI.MauiProgram).Assembly.GetName().Version;

        public string BuildString => Version.Build.ToString();

        public void ShowSettingsUI()
        {
        }

        public AppTheme RequestedTheme => AppTheme.Light;

        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// The device: an Android phone, named after this machine.
    /// </summary>
    private sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "MauiBrowserHost";

        public string Manufacturer => "MauiBrowserHost";

        public string Name => Environment.MachineName;

        public string VersionString => Environment.OSVersion.Version.ToString();

        public Version Version => Environment.OSVersion.Version;

        public DevicePlatform Platform => DevicePlatform.Android;

        public DeviceIdiom Idiom => DeviceIdiom.Phone;

        public Microsoft.Maui.Devices.DeviceType DeviceType => Microsoft.Maui.Devices.DeviceType.Virtual;
    }
}
