// Stand-in for the Android.Views, Android.Views.InputMethods and Android.Webkit bindings of
// Mono.Android: a window with its layout observer and soft-input mode, the input-method state,
// and a WebView whose settings and chrome client are plain objects.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum SoftInput { AdjustUnspecified = 0, AdjustResize = 0x10, AdjustPan = 0x20, AdjustNothing = 0x30 }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        private readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Add(listener);

        /// <summary>Called by the host after the layout changed, as the platform does.</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in listeners.ToArray())
                listener.OnGlobalLayout();
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(Android.App.Application.Context);

        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Set by the host while a text input has the focus.</summary>
        public bool IsAcceptingText { get; set; }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool GeolocationEnabled { get; private set; }
        public string GeolocationDatabasePath { get; private set; }

        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;

        public void SetGeolocationDatabasePath(string databasePath) => GeolocationDatabasePath = databasePath;
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceAudioCapture = "android.webkit.resource.AUDIO_CAPTURE";
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";

        private readonly string[] resources;

        public PermissionRequest(Android.Net.Uri origin, string[] resources)
        {
            Origin = origin;
            this.resources = resources;
        }

        public Android.Net.Uri Origin { get; }

        /// <summary>The resources granted; null until the request is answered, empty when denied.</summary>
        public string[] Granted { get; private set; }

        public string[] GetResources() => resources;

        public void Grant(string[] resources) => Granted = resources;

        public void Deny() => Granted = Array.Empty<string>();
    }

    public static class GeolocationPermissions
    {
        public interface ICallback
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request)
        {
            request.Deny();
        }

        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebChromeClient WebChromeClient { get; private set; } = new WebChromeClient();

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
    }
}
