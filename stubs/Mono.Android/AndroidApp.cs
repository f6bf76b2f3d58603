// Stand-in for the Android.App, Android.Content, Android.OS, Android.Net, Android.Provider,
// Android.Runtime, Android.Util and Android.Database bindings of Mono.Android (no Android reference
// pack is installed here). A context on this machine: files under the user's local data folder,
// system services as plain objects, intents handed to whoever listens for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Database
{
    /// <summary>Rows returned by a content query; nothing here queries one.</summary>
    public interface ICursor : IDisposable
    {
    }
}

namespace Android.Provider
{
    /// <summary>Android system settings; only imported (using static) by the callers.</summary>
    public sealed class Settings
    {
    }

    public static class MediaStore
    {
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

    public class Bundle : Java.Lang.Object
    {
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

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => uriString;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>This machine's network counts as connected while any interface is up.</summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo { IsConnected = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() };
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; set; } = "<unknown ssid>";
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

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
        public string PackageName { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";

        /// <summary>Hardware this stand-in device declares; none unless the host adds some.</summary>
        public static HashSet<string> SystemFeatures { get; } = new HashSet<string>();

        public bool HasSystemFeature(string name) => SystemFeatures.Contains(name);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return new PackageInfo { PackageName = packageName, VersionName = assembly.GetName().Version?.ToString() };
        }

        /// <summary>No other apps are installed on the stand-in device.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Android.Content.Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

        public ResolveInfo ResolveService(Android.Content.Intent intent, PackageInfoFlags flags) => null;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent SetPackage(string packageName) { Package = packageName; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, Java.Lang.Object value) { Extras[name] = value; return this; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }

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
            return files.ContainsKey(uri.ToString()) ? 1 : 0;
        }
    }

    public class Context : Java.Lang.Object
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
        public bool MainLauncher { get; set; }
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

    public class Application : Android.Content.Context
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

    public class Activity : Android.Content.Context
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

        public void Finish() => IsFinishing = true;

        public void FinishAffinity() => IsFinishing = true;
    }
}
