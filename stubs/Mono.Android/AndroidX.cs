// Stand-in for the AndroidX bindings (Activity, AppCompat, Browser custom tabs, Core file
// provider), for Xamarin.Android.Net's AndroidClientHandler and for the Android-only MAUI
// activity/application classes: what the callers use, on top of the Android stand-in above.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Content;

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Activity.ComponentActivity
    {
    }

    /// <summary>
    /// A dialog on the stand-in device: shown and dismissed as told; a host that shows it to a
    /// user answers through Click.
    /// </summary>
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        /// <summary>Raised whenever a dialog is shown, so a host can present it.</summary>
        public static event EventHandler Showing;

        private IDialogInterfaceOnShowListener onShowListener;
        private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public string Title { get; private set; }

        public string Message { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool IsShowing { get; private set; }

        public IReadOnlyDictionary<int, string> ButtonTexts
        {
            get
            {
                var texts = new Dictionary<int, string>();
                foreach (var button in buttons)
                    texts[button.Key] = button.Value.Text;
                return texts;
            }
        }

        public void SetMessage(string message) => Message = message;

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => onShowListener = listener;

        public void Show()
        {
            IsShowing = true;
            onShowListener?.OnShow(this);
            Showing?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss() => IsShowing = false;

        /// <summary>Presses a button: the dialog closes and the button's handler runs.</summary>
        public void Click(int which)
        {
            Dismiss();
            if (buttons.TryGetValue(which, out var button))
                button.Handler?.Invoke(this, new DialogClickEventArgs(which));
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }

            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[ButtonPositive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[ButtonNegative] = (text, handler);
                return this;
            }

            /// <summary>
            /// Every call returns the same dialog, so a second Create shares state with the first;
            /// in AndroidX each Create builds a new dialog.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>A content URI under the provider's authority that names the file's path.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // The context and the provider's configured paths are ignored, so any file gets a URI
            // and nothing throws; the AndroidX FileProvider throws IllegalArgumentException for a
            // file outside its configured roots.
            return Android.Net.Uri.Parse($"content://{authority}/root{new Uri(file.AbsolutePath).AbsolutePath}");
        }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public delegate void CustomTabsServiceConnectedDelegate(Android.Content.ComponentName name, CustomTabsClient client);

    public delegate void CustomTabsServiceDisconnectedDelegate(Android.Content.ComponentName name);

    public delegate void NavigationEventDelegate(int navigationEvent, Android.OS.Bundle extras);

    public class CustomTabsClient : Java.Lang.Object
    {
    }

    public class CustomTabsSession : Java.Lang.Object
    {
    }

    public class CustomTabsIntent : Java.Lang.Object
    {
        protected CustomTabsIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public class Builder : Java.Lang.Object
        {
            public Builder(CustomTabsSession session)
            {
            }

            public CustomTabsIntent Build() => new CustomTabsIntent(new Intent(Intent.ActionView));
        }
    }

    /// <summary>
    /// Opens pages through the activity. With no browser installed on the stand-in device no
    /// custom-tabs service ever connects.
    /// </summary>
    public class CustomTabsActivityManager : Java.Lang.Object
    {
        private readonly Android.App.Activity activity;

        public CustomTabsActivityManager(Android.App.Activity activity)
        {
            this.activity = activity;
        }

        public event CustomTabsServiceConnectedDelegate CustomTabsServiceConnected;

        public event CustomTabsServiceDisconnectedDelegate CustomTabsServiceDisconnected;

        public event NavigationEventDelegate NavigationEvent;

        public CustomTabsSession Session { get; } = new CustomTabsSession();

        public bool Warmup(long flags) => false;

        public void LaunchUrl(string url, CustomTabsIntent customTabsIntent)
        {
            var intent = customTabsIntent?.Intent ?? new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(url));
            activity.StartActivity(intent);
        }
    }
}

namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(120);

        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(24 * 3600);
    }
}

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
    }

    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();

        /// <summary>Builds the app as the platform does when the process starts.</summary>
        public virtual void OnCreate()
        {
            Services = CreateMauiApp().Services;
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public static class AndroidContextExtensions
    {
        public static Android.App.Activity GetActivity(this Context context) => context as Android.App.Activity;
    }
}
