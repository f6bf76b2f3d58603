// Stand-in for the Android.App activity, application, dialog and fragment bindings of
// Mono.Android, and the Context members they build on. An activity keeps its intent, content view,
// result and the activities it asked for; its lifecycle methods are plain virtuals that a host
// calls in Android's order. Dialogs keep title, message, buttons, content and shown state; a
// fragment transaction records what it adds. Nothing here decides what the user sees: the host
// does (stubs/AndroidHost through HostRuntime).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 0x8000 }

    public partial class Context
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string WindowService = "window";
        public const string VibratorService = "vibrator";
        public const string LocationService = "location";
        public const string RestrictionsService = "restrictions";
        public const string NotificationService = "notification";

        private static readonly Android.Content.Res.Resources resources = new Android.Content.Res.Resources();

        public virtual Android.Content.Res.Resources Resources => resources;

        public Looper MainLooper => Looper.MainLooper;

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>The app's own folders sit beside its files folder, named after the package.</summary>
        private string DataFolder(string name) => System.IO.Path.Combine(FilesDir.Parent, PackageName + "." + name);

        public virtual Java.IO.File CacheDir => new Java.IO.File(DataFolder("cache"));

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageRoot, "Android", "data", PackageName, "files", type ?? ""));
            dir.Mkdirs();
            return dir;
        }

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        /// <summary>Preferences of the app, each name in its own file under the app's data folder.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(System.IO.Path.Combine(DataFolder("shared_prefs"), name + ".json"));
        }

        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((receiver, filter));
            // Always null here. Android returns the first sticky broadcast that matches the
            // filter, when there is one, and also delivers it to the receiver.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => receivers.RemoveAll(r => r.Receiver == receiver);

        /// <summary>Delivers a broadcast to the receivers registered here whose filter takes its action.</summary>
        internal void DeliverBroadcast(Intent intent)
        {
            foreach (var (receiver, filter) in receivers.ToList())
                if (filter.HasAction(intent.Action))
                    receiver.OnReceive(this, intent);
        }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        IDictionary<string, object> All { get; }

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    /// <summary>Preferences in a JSON file; one instance per file, as Android keeps one per name.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, object> values;

        private SharedPreferences(string path)
        {
            this.path = path;
            values = new Dictionary<string, object>();
            if (!System.IO.File.Exists(path))
                return;
            using var document = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(path));
            foreach (var property in document.RootElement.EnumerateObject())
            {
                values[property.Name] = property.Value.ValueKind switch
                {
                    System.Text.Json.JsonValueKind.String => property.Value.GetString(),
                    System.Text.Json.JsonValueKind.True => true,
                    System.Text.Json.JsonValueKind.False => false,
                    System.Text.Json.JsonValueKind.Number when property.Value.TryGetInt32(out int i) => i,
                    System.Text.Json.JsonValueKind.Number => property.Value.GetInt64(),
                    _ => null
                };
            }
        }

        public static SharedPreferences Open(string path)
        {
            lock (open)
            {
                if (!open.TryGetValue(path, out var preferences))
                    open[path] = preferences = new SharedPreferences(path);
                return preferences;
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var value))
                    return defValue;
                // Android throws ClassCastException when a stored value has another type. Here an
                // int and a long stand in for each other, since a number read back from the JSON
                // file keeps no record of which it was.
                if (value is long l && typeof(T) == typeof(int))
                    value = (int)l;
                if (value is int i && typeof(T) == typeof(long))
                    value = (long)i;
                return value is T typed ? typed : throw new InvalidCastException($"{key} is no {typeof(T).Name}");
            }
        }

        public bool Contains(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public IDictionary<string, object> All
        {
            get
            {
                lock (values)
                    return new Dictionary<string, object>(values);
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Write(Dictionary<string, object> changes, bool clear)
        {
            lock (values)
            {
                if (clear)
                    values.Clear();
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(values));
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            /// <summary>
            /// Always true here, and a failed file write throws instead. Android returns false when
            /// the write fails.
            /// </summary>
            public bool Commit()
            {
                preferences.Write(changes, clear);
                changes.Clear();
                clear = false;
                return true;
            }

            /// <summary>
            /// Android's Apply changes the values in memory at once and writes the file in the
            /// background. Here it writes the file before returning, as Commit does.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    /// <summary>Restrictions an administrator set for the app; the host sets them (none by default).</summary>
    public class RestrictionsManager : Java.Lang.Object
    {
        internal static Bundle Restrictions { get; } = new Bundle();

        public Bundle ApplicationRestrictions => new Bundle(Restrictions);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: files under Assets/ beside the app's Resources folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The folder the assets are read from; the host sets it.</summary>
        internal static string Root { get; set; } = "Assets";

        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(Root, fileName));

        public string[] List(string path)
        {
            var folder = System.IO.Path.Combine(Root, path);
            return System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFileSystemEntries(folder).Select(System.IO.Path.GetFileName).ToArray() : Array.Empty<string>();
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        public bool IsShowing { get; private set; } = true;

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;
    }

    public enum TrimMemory { RunningModerate = 5, RunningLow = 10, RunningCritical = 15, UiHidden = 20, Background = 40, Moderate = 60, Complete = 80 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public partial class Application
    {
        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public virtual void OnLowMemory() { }

        public virtual void OnTrimMemory(TrimMemory level) { }
    }

    public partial class Activity
    {
        /// <summary>A request this activity made: StartActivityForResult's intent and code (-1 for StartActivity).</summary>
        internal sealed class StartRequest
        {
            public StartRequest(Intent intent, int requestCode)
            {
                Intent = intent;
                RequestCode = requestCode;
            }

            public Intent Intent { get; }

            public int RequestCode { get; }
        }

        private readonly List<StartRequest> startRequests = new List<StartRequest>();
        private Android.App.FragmentManager fragmentManager;
        private LayoutInflater layoutInflater;
        private MenuInflater menuInflater;

        public Activity() { }

        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Intent Intent { get; set; }

        public Application Application => Application.Context as Application;

        /// <summary>The activities this one asked for, in order.</summary>
        internal IReadOnlyList<StartRequest> StartRequests => startRequests;

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        public bool IsDestroyed { get; internal set; }

        public string Title { get; set; }

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;

        public LayoutInflater LayoutInflater => layoutInflater ??= new LayoutInflater(this);

        public MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);

        public IWindowManager WindowManager { get; } = new Android.Views.WindowManager();

        public ActionBar ActionBar { get; } = new ActionBar();

        public Android.App.FragmentManager FragmentManager => fragmentManager ??= new Android.App.FragmentManager(this);

        public View CurrentFocus => Window.CurrentFocus;

        /// <summary>The activity's options menu, made by OnCreateOptionsMenu when the host first shows it.</summary>
        internal IMenu OptionsMenu { get; private set; }

        /// <summary>The transitions asked for with OverridePendingTransition (enter, exit).</summary>
        internal (int Enter, int Exit) PendingTransition { get; private set; }

        public virtual void SetContentView(View view) => Window.SetContentView(view);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnRestart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy() => IsDestroyed = true;

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnLowMemory() { }

        public virtual void OnTrimMemory(TrimMemory level) { }

        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// Makes the options menu (once, until InvalidateOptionsMenu) as Android does right after the
        /// activity resumes; with a toolbar as action bar, the toolbar's menu is the options menu.
        /// </summary>
        internal IMenu GetOptionsMenu()
        {
            if (OptionsMenu == null)
            {
                var menu = (this as Android.Support.V7.App.AppCompatActivity)?.SupportToolbar?.Menu ?? new Menu();
                menu.Clear();
                if (OnCreateOptionsMenu(menu))
                    OptionsMenu = menu;
            }
            if (OptionsMenu != null)
                OnPrepareOptionsMenu(OptionsMenu);
            return OptionsMenu;
        }

        public virtual void InvalidateOptionsMenu() => OptionsMenu = null;

        /// <summary>A touch goes to the window's views; any touch counts as the user's interaction.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down)
                OnUserInteraction();
            return Window.DecorView.DispatchTouchEvent(ev);
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public override void StartActivity(Intent intent)
        {
            startRequests.Add(new StartRequest(intent, -1));
            base.StartActivity(intent);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            startRequests.Add(new StartRequest(intent, requestCode));
            if (HostRuntime.MainThread != null)
                HostRuntime.StartActivity(this, intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void OverridePendingTransition(int enterAnim, int exitAnim) => PendingTransition = (enterAnim, exitAnim);

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            Window.RequestFeature(featureId);
            // Always true here. Android returns false for a feature it does not support.
            return true;
        }

        /// <summary>On the main thread the action runs now, elsewhere it is queued for the main thread.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        /// <summary>The app's permissions are granted on the stand-in device: the answer comes at once.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        /// <summary>
        /// Always false here. Android returns true once the user has turned a request down without
        /// asking not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
    }

    /// <summary>A dialog window: its content, title, cancelable and shown state, and its listeners.</summary>
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Window window = new Window();
        private IDialogInterfaceOnShowListener onShowListener;
        private IDialogInterfaceOnDismissListener onDismissListener;
        private IDialogInterfaceOnCancelListener onCancelListener;
        private bool created;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Dialog(Context context, int themeResId) : this(context)
        {
            ThemeResId = themeResId;
        }

        protected Dialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Context Context { get; }

        public int ThemeResId { get; }

        public Activity OwnerActivity => Context as Activity;

        public Window Window => window;

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public bool IsShowing { get; private set; }

        internal bool IsCancelled { get; private set; }

        /// <summary>The dialog's content view, after SetContentView.</summary>
        internal View ContentView => window.DecorView.ChildCount == 0 ? null : window.DecorView.GetChildAt(0);

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public virtual void SetTitle(string title) => Title = title;

        public virtual void SetTitle(int titleId) => Title = Context.GetString(titleId);

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public void SetContentView(View view) => window.SetContentView(view);

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));

        public View FindViewById(int id) => window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public bool RequestWindowFeature(int featureId)
        {
            window.RequestFeature((WindowFeatures)featureId);
            return true;
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => onShowListener = listener;

        public Message DismissMessage { get; private set; }

        public void SetDismissMessage(Message msg) => DismissMessage = msg;

        public View CurrentFocus => window.CurrentFocus;

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => onDismissListener = listener;

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => onCancelListener = listener;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnStop() { }

        public virtual void OnBackPressed()
        {
            if (Cancelable)
                Cancel();
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            OnStart();
            IsShowing = true;
            IsCancelled = false;
            HostRuntime.DialogShown(this);
            onShowListener?.OnShow(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            HostRuntime.DialogDismissed(this);
            OnStop();
            onDismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            IsCancelled = true;
            onCancelListener?.OnCancel(this);
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public void Hide() => IsShowing = false;
    }

    /// <summary>
    /// A dialog with a title, a message or items or a custom view, and up to three buttons. The
    /// buttons are Button views (GetButton); clicking one (the host taps it, or Click(which))
    /// dismisses the dialog and runs its handler.
    /// </summary>
    public partial class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;

        private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private readonly Dictionary<int, Button> buttonViews = new Dictionary<int, Button>();
        private EventHandler<DialogClickEventArgs> itemHandler;

        protected internal AlertDialog(Context context) : base(context) { }

        protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public string Message { get; private set; }

        public int IconResource { get; private set; }

        public View View { get; private set; }

        internal IReadOnlyDictionary<int, string> ButtonTexts => buttons.ToDictionary(b => b.Key, b => b.Value.Text);

        /// <summary>The list of items (SetItems or SetAdapter), null when the dialog has none.</summary>
        public ListView ListView { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
            if (FindViewById(Android.Resource.Id.Message) is TextView messageView)
            {
                messageView.Text = message;
                messageView.Visibility = message == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public void SetView(View view) => View = view;

        public void SetIcon(int iconId) => IconResource = iconId;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => buttons[whichButton] = (text, handler);

        /// <summary>The button view once the dialog is made (shown), null before or when it has no such button.</summary>
        public Button GetButton(int whichButton) => buttonViews.TryGetValue(whichButton, out var button) ? button : null;

        /// <summary>
        /// The dialog's content, as Android's alert layout holds it: the message (android:id/message),
        /// the custom view (in android:id/custom), the list and the buttons (android:id/button1..3).
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            var content = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            content.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = Message, Visibility = Message == null ? ViewStates.Gone : ViewStates.Visible });
            if (View != null)
            {
                var custom = new FrameLayout(Context) { Id = Android.Resource.Id.Custom };
                custom.AddView(View);
                content.AddView(custom);
            }
            if (ListView != null)
                content.AddView(ListView);
            foreach (var (which, id) in new[] { (ButtonPositive, Android.Resource.Id.Button1), (ButtonNegative, Android.Resource.Id.Button2), (ButtonNeutral, Android.Resource.Id.Button3) })
            {
                if (!buttons.ContainsKey(which))
                    continue;
                var button = new Button(Context) { Id = id, Text = buttons[which].Text };
                button.SetOnClickListener(new ButtonListener(this, which));
                buttonViews[which] = button;
                content.AddView(button);
            }
            SetContentView(content);
        }

        /// <summary>
        /// Presses a button: its view's click listeners run, which the app may have added to the
        /// button; without a view, the button's handler runs and the dialog closes.
        /// </summary>
        internal void Click(int which)
        {
            if (buttonViews.TryGetValue(which, out var view))
                view.PerformClick();
            else
                Press(which);
        }

        private void Press(int which)
        {
            if (buttons.TryGetValue(which, out var button))
                button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        /// <summary>The dialog's own listener on a button; an app that sets its own (Click +=) replaces it, and the dialog then stays open.</summary>
        private sealed class ButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly AlertDialog dialog;
            private readonly int which;

            public ButtonListener(AlertDialog dialog, int which)
            {
                this.dialog = dialog;
                this.which = which;
            }

            public void OnClick(View v) => dialog.Press(which);
        }

        internal void SetItems(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
        {
            itemHandler = handler;
            ListView = new ListView(Context) { Adapter = adapter };
            ListView.ItemClick += (sender, e) =>
            {
                Dismiss();
                itemHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
            };
        }

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, new AlertDialog(context)) { }

            public Builder(Context context, int themeResId) : base(context, new AlertDialog(context, themeResId)) { }
        }
    }

    /// <summary>What AlertDialog builders (platform and support) share: each setter sets the dialog being built.</summary>
    public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilder<TBuilder, TDialog>
        where TDialog : AlertDialog
    {
        private readonly TDialog dialog;

        protected AlertDialogBuilder(Context context, TDialog dialog)
        {
            Context = context;
            this.dialog = dialog;
        }

        public Context Context { get; }

        private TBuilder Set(Action<TDialog> set)
        {
            set(dialog);
            return (TBuilder)this;
        }

        private string Text(int resId) => Context.GetString(resId);

        private static EventHandler<DialogClickEventArgs> Handler(IDialogInterfaceOnClickListener listener)
        {
            return listener == null ? null : (sender, e) => listener.OnClick((IDialogInterface)sender, e.Which);
        }

        public TBuilder SetTitle(string title) => Set(d => d.SetTitle(title));

        public TBuilder SetTitle(int titleId) => SetTitle(Text(titleId));

        public TBuilder SetMessage(string message) => Set(d => d.SetMessage(message));

        public TBuilder SetMessage(int messageId) => SetMessage(Text(messageId));

        public TBuilder SetIcon(int iconId) => Set(d => d.SetIcon(iconId));

        public TBuilder SetView(View view) => Set(d => d.SetView(view));

        public TBuilder SetView(int layoutResId) => SetView(LayoutInflater.From(Context).Inflate(layoutResId, null));

        public TBuilder SetCancelable(bool cancelable) => Set(d => d.SetCancelable(cancelable));

        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.SetButton(AlertDialog.ButtonPositive, text, handler));

        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Text(textId), handler);

        public TBuilder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Handler(listener));

        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.SetButton(AlertDialog.ButtonNegative, text, handler));

        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(textId), handler);

        public TBuilder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Handler(listener));

        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.SetButton(AlertDialog.ButtonNeutral, text, handler));

        public TBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Text(textId), handler);

        public TBuilder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, Handler(listener));

        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            return Set(d => d.SetItems(new ArrayAdapter(Context, Android.Resource.Layout.SelectDialogItem, items), handler));
        }

        public TBuilder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) => Set(d => d.SetItems(adapter, handler));

        public TBuilder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Set(d => d.SetOnDismissListener(listener));

        public TBuilder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => Set(d => d.SetOnCancelListener(listener));

        public TDialog Create() => dialog;

        public TDialog Show()
        {
            dialog.Show();
            return dialog;
        }
    }

    public partial class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }

        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public void SetProgressStyle(ProgressDialogStyle style) => Style = style;

        public ProgressDialogStyle Style { get; private set; }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Indeterminate = indeterminate };
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Show();
            return dialog;
        }
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    /// <summary>
    /// A part of an activity with its own view and lifecycle; the host (or a fragment transaction)
    /// calls the lifecycle virtuals in Android's order.
    /// </summary>
    public partial class Fragment : Java.Lang.Object
    {
        private FragmentManager childFragmentManager;

        public Fragment() { }

        protected Fragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Bundle Arguments { get; set; }

        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        public Android.Content.Res.Resources Resources => (Activity ?? Application.Context).Resources;

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public bool IsAdded => Activity != null;

        public bool IsVisible => IsAdded && View != null && View.IsShown;

        public bool IsResumed { get; private set; }

        public bool RetainInstance { get; set; }

        public bool HasOptionsMenu { get; private set; }

        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;

        public Fragment ParentFragment { get; internal set; }

        /// <summary>Child fragments added before this fragment's view exists.</summary>
        internal List<Action> PendingChildren { get; } = new List<Action>();

        public Fragment TargetFragment { get; private set; }

        public int TargetRequestCode { get; private set; }

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }

        public FragmentManager FragmentManager { get; internal set; }

        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity) { Parent = this };

        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnAttach(Activity activity) { }

        /// <summary>As Android's: attaching to an activity's context also calls OnAttach(Activity).</summary>
        public virtual void OnAttach(Context context)
        {
            if (context is Activity activity)
                OnAttach(activity);
        }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() => IsResumed = true;

        public virtual void OnPause() => IsResumed = false;

        public virtual void OnStop() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnLowMemory() { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);

        /// <summary>Runs the lifecycle from attach to resumed, making the view in the container.</summary>
        internal void Attach(Activity activity, FragmentManager manager, ViewGroup container, bool showsView)
        {
            FragmentManager = manager;
            Activity = activity;
            OnAttach((Context)activity);
            OnCreate(null);
            // As Android's DialogFragment makes its dialog (for its layout inflater) before OnCreateView.
            (this as DialogFragment)?.CreatePendingDialog();
            if (showsView)
            {
                View = OnCreateView(activity.LayoutInflater, container, null);
                if (View != null)
                {
                    container?.AddView(View);
                    OnViewCreated(View, null);
                }
                // As Android: the child fragments added while the view was made come in now that it exists.
                foreach (var add in PendingChildren.ToList())
                    add();
                PendingChildren.Clear();
            }
            OnActivityCreated(null);
            // As Android's DialogFragment shows its dialog when started, before the subclass's OnStart goes on.
            (this as DialogFragment)?.ShowPendingDialog();
            OnStart();
            OnResume();
        }

        /// <summary>Runs the lifecycle from resumed to detached, taking the view out of its container.</summary>
        internal void Detach()
        {
            OnPause();
            OnStop();
            if (View != null)
            {
                (View.Parent as ViewGroup)?.RemoveView(View);
                OnDestroyView();
                View = null;
            }
            OnDestroy();
            OnDetach();
            Activity = null;
        }
    }

    /// <summary>A fragment shown as a dialog: OnCreateDialog's dialog, with OnCreateView's view as its content.</summary>
    public partial class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;

        public DialogFragment() { }

        protected DialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Dialog Dialog { get; internal set; }

        public bool ShowsDialog { get; set; } = true;

        public bool Cancelable { get; set; } = true;

        public int DialogStyle { get; private set; }

        public int DialogTheme { get; private set; }

        public void SetStyle(int style, int theme)
        {
            DialogStyle = style;
            DialogTheme = theme;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, DialogTheme);

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (FragmentManager != null)
                FragmentManager.Remove(this);
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

        public virtual void Dismiss()
        {
            if (Dialog != null && Dialog.IsShowing)
                Dialog.Dismiss();
            else
                OnDismiss(Dialog);
        }

        public void DismissAllowingStateLoss() => Dismiss();

        internal bool DialogPending { get; set; }

        internal void CreatePendingDialog()
        {
            if (DialogPending)
                Dialog = OnCreateDialog(null);
        }

        /// <summary>Shows the dialog made before the view, with the fragment's view as its content.</summary>
        internal void ShowPendingDialog()
        {
            if (!DialogPending)
                return;
            DialogPending = false;
            if (Dialog == null)
                return;
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnDismissListener(this);
            Dialog.SetOnCancelListener(this);
            if (View != null && Dialog.ContentView == null && (Dialog as AlertDialog)?.View == null)
                Dialog.SetContentView(View);
            Dialog.Show();
        }
    }

    /// <summary>The fragments of an activity (or of a parent fragment) by id and tag.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        internal Fragment Parent { get; set; }

        public IList<Fragment> Fragments => fragments.ToList();

        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Always false here, since Commit runs its operations at once and nothing is ever pending.
        /// Android returns true when it ran pending transactions.
        /// </summary>
        public bool ExecutePendingTransactions() => false;

        /// <summary>
        /// Always false here, because AddToBackStack records nothing and there is no back stack.
        /// Android pops the top entry and returns true when there was one.
        /// </summary>
        public bool PopBackStackImmediate() => false;

        internal void Add(Fragment fragment, int containerViewId, string tag)
        {
            if (Parent != null && Parent.View == null && containerViewId != 0)
            {
                Parent.PendingChildren.Add(() => Add(fragment, containerViewId, tag));
                return;
            }
            fragment.Id = containerViewId;
            fragment.Tag = tag;
            fragment.ParentFragment = Parent;
            fragments.Add(fragment);
            var container = containerViewId == 0 ? null : (Parent?.View ?? Activity.Window.DecorView).FindViewById(containerViewId) as ViewGroup;
            var dialogFragment = fragment as DialogFragment;
            bool asDialog = dialogFragment != null && dialogFragment.ShowsDialog && containerViewId == 0;
            if (asDialog)
                dialogFragment.DialogPending = true;
            fragment.Attach(Activity, this, container, true);
        }

        internal void Remove(Fragment fragment)
        {
            if (fragments.Remove(fragment))
                fragment.Detach();
        }
    }

    /// <summary>Adds, replaces and removes fragments when committed, in the order asked.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() =>
            {
                foreach (var old in manager.Fragments.Where(f => f.Id == containerViewId && containerViewId != 0))
                    manager.Remove(old);
                manager.Add(fragment, containerViewId, tag);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name) => this;

        /// <summary>
        /// The transition and animations are ignored here. Android plays them when fragments are
        /// added or removed.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        /// <summary>
        /// This runs the operations at once and returns 0. Android schedules them on the main
        /// thread, and returns the back stack entry's id, or a negative number when the transaction
        /// is not on the back stack.
        /// </summary>
        public int Commit()
        {
            foreach (var operation in operations)
                operation();
            operations.Clear();
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids (android.R), as Android numbers them.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 0x0102002c;
            public const int List = 0x0102000a;
            public const int Empty = 0x01020004;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Custom = 0x0102002b;
            public const int Message = 0x0102000b;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
        }

        public static class Layout
        {
            public const int SelectDialogItem = 0x01090011;
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public static class Attribute
        {
            public const int StateChecked = 0x010100a0;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}
