// Stand-in for the Android.App, Android.Content, Android.OS, Android.Net, Android.Provider,
// Android.Runtime, Android.Util and Android.Database bindings of Mono.Android (no Android reference
// pack is installed here). A context on this machine: files under the user's local data folder,
// system services as plain objects, intents handed to whoever listens for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>The device's log (logcat) is this process's standard error.</summary>
        private static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            // Always 0 in this stub, unlike Android, where the Log methods return the number of
            // bytes written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Database
{
    /// <summary>Rows returned by a content query.</summary>
    public interface ICursor : IDisposable
    {
        int Count { get; }

        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        long GetLong(int columnIndex);

        void Close();
    }

    /// <summary>Rows held in memory, each a value per column.</summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows = new List<object[]>();
        private int position = -1;

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues) => rows.Add(columnValues);

        public int Count => rows.Count;

        public bool MoveToFirst() => (position = 0) < rows.Count;

        public bool MoveToNext() => ++position < rows.Count;

        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();

        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex]);

        public void Close() => rows.Clear();
    }
}

namespace Android.Provider
{
    public interface IOpenableColumns
    {
        const string DisplayName = "_display_name";
        const string Size = "_size";
    }

    public sealed class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The stand-in device's id: made once and kept with the device's data.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name other than AndroidId gives null in this stub, unlike Android, which
                // returns the value of the named secure setting.
                if (name != AndroidId)
                    return null;
                var preferences = Android.App.Application.Context.GetSharedPreferences("android_secure", Android.Content.FileCreationMode.Private);
                string id = preferences.GetString(name, null);
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N").Substring(0, 16);
                    preferences.Edit().PutString(name, id).Commit();
                }
                return id;
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class MediaColumns
        {
            public const string IsPending = "is_pending";
        }

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string DateAdded = "date_added";
                    public const string Title = "title";
                    public const string DisplayName = "_display_name";
                    public const string MimeType = "mime_type";
                    public const string RelativePath = "relative_path";
                }
            }
        }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        /// <summary>Shared storage of this machine's stand-in device.</summary>
        public static string ExternalStorageRoot { get; set; } = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create),
            "android-storage");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageRoot, type);
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == System.Environment.ProcessId)
                System.Environment.Exit(0);
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        private System.Uri Parsed => System.Uri.TryCreate(uriString, UriKind.Absolute, out var parsed) ? parsed : null;

        public string Scheme => Parsed?.Scheme;

        public string Host => Parsed?.Host;

        /// <summary>The decoded path, as Android's getPath gives it.</summary>
        public string Path => Parsed == null ? uriString : System.Uri.UnescapeDataString(Parsed.AbsolutePath);

        public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        public string GetQueryParameter(string key)
        {
            var query = Parsed?.Query.TrimStart('?') ?? "";
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                if (System.Uri.UnescapeDataString(parts[0]) == key)
                    return parts.Length > 1 ? System.Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return null;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => uriString;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// The stand-in device is connected while any of this machine's interfaces is up; the
        /// loopback one counts, as the app's server stand-in is reached through it.
        /// </summary>
        internal static bool AnyNetworkUp => System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up);

        public NetworkInfo ActiveNetworkInfo => new NetworkInfo { IsConnected = AnyNetworkUp };
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always this fixed value in this stub, unlike Android, which gives the connected
        /// network's SSID when the app may read it.
        /// </summary>
        public string SSID { get; set; } = "<unknown ssid>";

        /// <summary>-1 while the device is on no network, as Android answers.</summary>
        public int NetworkId => Android.Net.ConnectivityManager.AnyNetworkUp ? 1 : -1;

        /// <summary>The device's IPv4 address as Android gives it (little-endian), 0 when it has none.</summary>
        public int IpAddress
        {
            get
            {
                var address = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                return address == null ? 0 : BitConverter.ToInt32(address.GetAddressBytes(), 0);
            }
        }
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();

        /// <summary>The stand-in device's network counts as Wi-Fi.</summary>
        public bool IsWifiEnabled => Android.Net.ConnectivityManager.AnyNetworkUp;

        public MulticastLock CreateMulticastLock(string tag) => new MulticastLock(tag);

        /// <summary>Lets multicast packets through while held; counted as Android counts it.</summary>
        public class MulticastLock : Java.Lang.Object
        {
            private int count;
            private bool referenceCounted = true;

            internal MulticastLock(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; }

            public bool IsHeld => count > 0;

            public void SetReferenceCounted(bool refCounted) => referenceCounted = refCounted;

            public void Acquire() => count = referenceCounted ? count + 1 : 1;

            public void Release()
            {
                if (count == 0)
                    throw new Java.Lang.UnsupportedOperationException("MulticastLock under-locked " + Tag);
                count = referenceCounted ? count - 1 : 0;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Locked = 14 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }

    [Flags]
    public enum PackageInfoFlags : long { MetaData = 0x80, MatchAll = 0x20000 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }

        public string PackageName { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }

        public string Label { get; set; }

        public string LoadLabel(PackageManager pm) => Label ?? ActivityInfo?.Name;

        /// <summary>The app's icon: a blank one, as the stand-in draws no icons.</summary>
        public Android.Graphics.Drawables.Drawable LoadIcon(PackageManager pm) => new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";
        public const string FeatureCameraAny = "android.hardware.camera.any";

        /// <summary>Hardware this stand-in device declares; none unless the host adds some.</summary>
        public static HashSet<string> SystemFeatures { get; } = new HashSet<string>();

        public bool HasSystemFeature(string name) => SystemFeatures.Contains(name);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The package name is ignored here: every name gets this program's own version, unlike
            // Android, which throws NameNotFoundException for a package that is not installed.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return new PackageInfo { PackageName = packageName, VersionName = assembly.GetName().Version?.ToString() };
        }

        /// <summary>The other apps' activities on the stand-in device, by the action they take: none unless the host installs some (it answers them through HostRuntime.ExternalResult).</summary>
        internal static Dictionary<string, ResolveInfo> OtherApps { get; } = new Dictionary<string, ResolveInfo>();

        public IList<ResolveInfo> QueryIntentActivities(Android.Content.Intent intent, PackageInfoFlags flags) =>
            OtherApps.TryGetValue(intent.Action ?? "", out var app) ? new List<ResolveInfo> { app } : new List<ResolveInfo>();

        /// <summary>
        /// Always null in this stub, unlike Android, which returns the best matching service when
        /// one is installed.
        /// </summary>
        public ResolveInfo ResolveService(Android.Content.Intent intent, PackageInfoFlags flags) => null;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, GrantPersistableUriPermission = 0x40, GrantPrefixUriPermission = 0x80,
        NoHistory = 0x40000000, SingleTop = 0x20000000, ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        private readonly HashSet<string> categories = new HashSet<string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        /// <summary>An explicit intent for an activity (or service) class of the app.</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent source)
        {
            Action = source.Action;
            Data = source.Data;
            Type = source.Type;
            Package = source.Package;
            Flags = source.Flags;
            ComponentType = source.ComponentType;
            Component = source.Component;
            Extras.PutAll(source.Extras);
            categories.UnionWith(source.categories);
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The class an explicit intent names.</summary>
        internal Type ComponentType { get; private set; }

        public ComponentName Component { get; private set; }

        public ICollection<string> Categories => categories;

        public Intent Selector { get; private set; }

        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent SetPackage(string packageName) { Package = packageName; return this; }

        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent SetClass(Context packageContext, Type type) { ComponentType = type; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public void RemoveFlags(ActivityFlags flags) => Flags &= ~flags;

        public Intent AddCategory(string category) { categories.Add(category); return this; }

        public void SetSelector(Intent selector) => Selector = selector;

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public Intent PutExtra(string name, Java.Lang.Object value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }

        public Intent PutExtra(string name, string[] value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, int value) { Extras.PutInt(name, value); return this; }

        public Intent PutExtra(string name, long value) { Extras.PutLong(name, value); return this; }

        public Intent PutExtra(string name, bool value) { Extras.PutBoolean(name, value); return this; }

        public Intent PutExtra(string name, float value) { Extras.PutFloat(name, value); return this; }

        public Intent PutExtra(string name, double value) { Extras.PutDouble(name, value); return this; }

        public Intent PutExtra(string name, Android.OS.Bundle value) { Extras.PutBundle(name, value); return this; }

        public Intent PutExtras(Android.OS.Bundle extras) { Extras.PutAll(extras); return this; }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => Extras.GetLong(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);

        public float GetFloatExtra(string name, float defaultValue) => Extras.ContainsKey(name) ? Extras.GetFloat(name) : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => Extras.ContainsKey(name) ? Extras.GetDouble(name) : defaultValue;

        public Android.OS.Bundle GetBundleExtra(string name) => Extras.GetBundle(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>Reads an intent: URI (intent://…#Intent;scheme=…;end) into its data URI, or a plain URI as a VIEW intent.</summary>
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            int fragment = uri.IndexOf("#Intent;", StringComparison.Ordinal);
            if (!uri.StartsWith("intent:", StringComparison.Ordinal) || fragment < 0)
                return new Intent(ActionView, Android.Net.Uri.Parse(uri));
            var intent = new Intent(ActionView);
            string scheme = null;
            foreach (var part in uri.Substring(fragment + 8).Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq), value = System.Uri.UnescapeDataString(part.Substring(eq + 1));
                if (key == "scheme") scheme = value;
                else if (key == "package") intent.Package = value;
                else if (key == "action") intent.Action = value;
                else if (key.StartsWith("S.", StringComparison.Ordinal)) intent.PutExtra(key.Substring(2), value);
            }
            string rest = uri.Substring(uri.IndexOf(':') + 1, fragment - uri.IndexOf(':') - 1);
            intent.Data = Android.Net.Uri.Parse((scheme ?? "http") + ":" + rest);
            return intent;
        }
    }

    [Flags]
    public enum IntentUriType { None = 0, Scheme = 1, AndroidAppScheme = 2 }

    public class ContentValues : Java.Lang.Object
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, long value) => Values[key] = value;

        public void Put(string key, bool value) => Values[key] = value;
    }

    /// <summary>
    /// Media rows become files in the stand-in device's shared storage, named by their relative
    /// path and display name.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            string path = values.Values.TryGetValue("_data", out var data) ? (string)data
                : Path.Combine(Android.OS.Environment.ExternalStorageRoot,
                    values.Values.TryGetValue(Android.Provider.MediaStore.Images.Media.InterfaceConsts.RelativePath, out var relative) ? (string)relative : "",
                    (string)values.Values[Android.Provider.MediaStore.Images.Media.InterfaceConsts.DisplayName]);
            var rowUri = Android.Net.Uri.Parse(uri + "/" + (files.Count + 1));
            files[rowUri.ToString()] = path;
            return rowUri;
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            string path = files[uri.ToString()];
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            // The values, the where clause and the selection arguments are ignored here: a known
            // row counts as one updated row but nothing changes, unlike Android, which writes the
            // values to the matching rows.
            return files.ContainsKey(uri.ToString()) ? 1 : 0;
        }

        /// <summary>The file a URI stands for: a row inserted here, a file: URI or a file provider's content URI.</summary>
        private string PathOf(Android.Net.Uri uri)
        {
            if (files.TryGetValue(uri.ToString(), out var path))
                return path;
            if (uri.Scheme == "file")
                return uri.Path;
            const string root = "/root/";
            if (uri.Scheme == "content" && uri.Path.StartsWith(root, StringComparison.Ordinal))
                return uri.Path.Substring(root.Length - 1);
            throw new FileNotFoundException("No content provider: " + uri);
        }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(PathOf(uri));

        /// <summary>A file's row: its path (_data), display name and size, for the columns asked.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = PathOf(uri);
            var columns = projection ?? new[] { "_data", Android.Provider.IOpenableColumns.DisplayName, Android.Provider.IOpenableColumns.Size };
            var cursor = new Android.Database.MatrixCursor(columns);
            if (File.Exists(path))
            {
                cursor.AddRow(columns.Select(c => c switch
                {
                    "_data" => path,
                    Android.Provider.IOpenableColumns.DisplayName => (object)Path.GetFileName(path),
                    Android.Provider.IOpenableColumns.Size => new FileInfo(path).Length,
                    _ => null
                }).ToArray());
            }
            return cursor;
        }
    }

    public partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";

        /// <summary>Raised for every activity an intent starts, so a host can act on it.</summary>
        public static event EventHandler<Intent> ActivityStarted;

        /// <summary>Raised for every broadcast sent.</summary>
        public static event EventHandler<Intent> BroadcastSent;

        private readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => "com.draberia";

        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.IO.File FilesDir => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), PackageName);

        /// <summary>Permissions the user granted to this app on the stand-in device.</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            return GrantedPermissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }

        public object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        RestrictionsService => new RestrictionsManager(),
                        VibratorService => new Android.OS.Vibrator(),
                        LocationService => new Android.Locations.LocationManager(),
                        WindowService => new Android.Views.WindowManager(),
                        LayoutInflaterService => new Android.Views.LayoutInflater(this),
                        _ => null
                    };
                    services[name] = service;
                }
                return service;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityStarted?.Invoke(this, intent);
            if (Android.App.HostRuntime.MainThread != null)
                Android.App.HostRuntime.StartActivity(this, intent);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            BroadcastSent?.Invoke(this, intent);
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public partial class Application : Android.Content.Context
    {
        private static Android.Content.Context context;

        public Application() { }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            context = this;
        }

        /// <summary>The running application, or a plain context before one is created.</summary>
        public static Android.Content.Context Context => context ??= new Android.Content.Context();

        public override Android.Content.Context ApplicationContext => this;
    }

    public partial class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public bool IsFinishing { get; private set; }

        public virtual void OnUserInteraction() { }

        protected virtual void OnPostResume() { }

        /// <summary>An intent for this running single-instance activity, such as a link in its scheme.</summary>
        protected virtual void OnNewIntent(Android.Content.Intent intent) { }

        /// <summary>With no earlier activity to return to, the back press finishes this one.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
            if (HostRuntime.MainThread != null)
                HostRuntime.Finish(this);
        }

        /// <summary>
        /// Only this activity finishes in this stub, unlike Android, which also finishes the
        /// activities below it in the task that share its affinity.
        /// </summary>
        public void FinishAffinity() => Finish();
    }
}
