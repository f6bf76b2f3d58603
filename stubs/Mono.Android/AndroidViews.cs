// Stand-in for the Android.Views, Android.Views.InputMethods and Android.Webkit bindings of
// Mono.Android: a window (its decor view holds the content view) with its layout observer and
// soft-input mode, the input-method state, and a WebView whose settings and clients are plain
// objects. View and ViewGroup are in AndroidView.cs.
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

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);

        public event EventHandler GlobalLayout;

        /// <summary>Called by the host after the layout changed, as the platform does.</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in listeners.ToArray())
                listener.OnGlobalLayout();
            GlobalLayout?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class Window : Java.Lang.Object
    {
        private readonly Android.Widget.FrameLayout decorView = new Android.Widget.FrameLayout(Android.App.Application.Context);

        /// <summary>The window's root: after SetContentView its only child is the content view.</summary>
        public ViewGroup DecorView => decorView;

        public SoftInput SoftInputMode { get; private set; }

        public WindowManagerFlags Flags { get; private set; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public View CurrentFocus => decorView.FindFocus();

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => decorView.Background = drawable;

        public void RequestFeature(WindowFeatures featureId) => Features |= featureId;

        public WindowFeatures Features { get; private set; }

        internal void SetContentView(View view)
        {
            decorView.RemoveAllViews();
            if (view != null)
                decorView.AddView(view);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The soft keyboard: whether it shows, and for which view.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Set by the host while a text input has the focus.</summary>
        public bool IsAcceptingText { get; set; }

        public bool IsShowing { get; private set; }

        public Android.Views.View ServedView { get; private set; }

        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags)
        {
            ServedView = view;
            IsShowing = true;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.Views.IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShowing = IsShowing;
            IsShowing = false;
            ServedView = null;
            return wasShowing;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsShowing = !IsShowing;
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator
    {
        float GetInterpolation(float input);
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
    }

    /// <summary>An animation from a resource; it ends at once (no frames here), raising its events.</summary>
    public class Animation : Java.Lang.Object
    {
        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public Animation() { }

        internal Animation(int resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>The animation resource it was loaded from, 0 for one made in code.</summary>
        public int ResourceId { get; }

        public long Duration { get; set; }

        public bool FillAfter { get; set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public void Start()
        {
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Android.Content.Context context, int id) => new Animation(id);
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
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

        public virtual void OnConsoleMessage(string message, int lineNumber, string sourceID) { }
    }

    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, File = -13, FileNotFound = -14 }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }

        bool IsForMainFrame { get; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    /// <summary>
    /// A web view keeps what it was asked to show (a URL or HTML with its base URL), its clients,
    /// its JavaScript interfaces and the scripts run in it. A page load tells the client that the
    /// page started and finished (through the main looper); a host that renders the page can
    /// follow a link with Navigate, which asks the client first, as a user's tap does.
    /// No script runs: a page's answer to a call of one of its functions (the link its script
    /// would go to) is given by the host with Answer, and followed when the app calls the function.
    /// </summary>
    public class WebView : Android.Views.View
    {
        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        private readonly List<string> scripts = new List<string>();

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebChromeClient WebChromeClient { get; private set; } = new WebChromeClient();

        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();

        public string Url { get; private set; }

        /// <summary>The HTML last loaded with LoadData/LoadDataWithBaseURL, null after a LoadUrl.</summary>
        internal string Data { get; private set; }

        internal IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        /// <summary>The scripts run in the page, in order (javascript: URLs and EvaluateJavascript).</summary>
        internal IReadOnlyList<string> Scripts => scripts;

        public bool IsPaused { get; private set; }

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client ?? new WebViewClient();

        public void AddJavascriptInterface(Java.Lang.Object @object, string name) => javascriptInterfaces[name] = @object;

        public void RemoveJavascriptInterface(string name) => javascriptInterfaces.Remove(name);

        /// <summary>The pages' answers: the function called, the link the page then goes to.</summary>
        private static readonly Dictionary<string, string> answers = new Dictionary<string, string>();

        /// <summary>From now on a page answers a call of the function by going to the link (the host's command).</summary>
        internal static void Answer(string function, string url)
        {
            lock (answers)
                answers[function] = url;
        }

        private void Run(string script)
        {
            scripts.Add(script);
            string url;
            lock (answers)
                answers.TryGetValue(script.Split('(')[0].Trim(), out url);
            if (url != null)
                Post(() => Navigate(url));
        }

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                Run(url.Substring("javascript:".Length));
                return;
            }
            Data = null;
            Load(url);
        }

        public void LoadData(string data, string mimeType, string encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Data = data;
            Load(baseUrl ?? "about:blank");
        }

        private void Load(string url)
        {
            Url = url;
            Post(() =>
            {
                WebViewClient.OnPageStarted(this, url, null);
                WebViewClient.OnPageFinished(this, url);
            });
        }

        /// <summary>A link followed in the page: the client may take it, else the view loads it.</summary>
        internal void Navigate(string url)
        {
            if (!WebViewClient.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Run(script);

        public void StopLoading() { }

        public void Reload() => Load(Url);

        public void OnPause() => IsPaused = true;

        public void OnResume() => IsPaused = false;
    }

    public sealed class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        private static readonly Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider types = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();

        public string GetMimeTypeFromExtension(string extension) => types.TryGetContentType("x." + extension, out var type) ? type : null;

        public bool HasExtension(string extension) => GetMimeTypeFromExtension(extension) != null;
    }

    /// <summary>The web views' cookies; the stand-in's web views keep none.</summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }

        public void Flush() { }
    }

    public class CookieSyncManager : Java.Lang.Object
    {
        public static CookieSyncManager CreateInstance(Android.Content.Context context) => new CookieSyncManager();
    }
}
