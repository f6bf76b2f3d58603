// Stand-in for the device's screen and touch: lays out list views' items from their adapters (as
// Android's layout pass does), prints what is on the screen for a person, finds the view a person
// names, raises taps and typed text on the main thread, picks menu items and draws the views to a
// picture.
using System.Collections;
using System.Text;
using Android.App;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace AndroidHost;

public sealed class Screen
{
    readonly Browser browser;
    string printed;

    public Screen(Browser browser)
    {
        this.browser = browser;
    }

    /// <summary>The file the app last gave another app (a SEND or a VIEW of its content URI, or the chooser of one): action, type, path.</summary>
    string shared;

    public void Share(Android.Content.Intent intent)
    {
        var target = intent.Action == Android.Content.Intent.ActionChooser ? intent.Extras.Get(Android.Content.Intent.ExtraIntent) as Android.Content.Intent : intent;
        var uri = target?.Action == Android.Content.Intent.ActionSend ? target.Extras.Get(Android.Content.Intent.ExtraStream) as Android.Net.Uri : target?.Data;
        if (uri?.Scheme == "content")
        {
            // The app's file provider names the file's path under "root".
            shared = $"{(target.Action == Android.Content.Intent.ActionSend ? "shared" : "opened")} {target.Type} {uri.Path.Substring(uri.Path.IndexOf('/', 1))}";
        }
    }

    /// <summary>Prints the screen whenever it changes while the app is idle (the app moves on by itself: sync, sign-in).</summary>
    public void Watch() => new Thread(() =>
    {
        while (true)
        {
            Thread.Sleep(300);
            lock (this)
            {
                Print(false);
            }
        }
    }) { IsBackground = true }.Start();

    /// <summary>Carries out a person's command, then prints the screen.</summary>
    public void Do(Action command)
    {
        lock (this)
        {
            try
            {
                command();
            }
            catch (Exception e)
            {
                // The person's mistake (no such view) in a line; the app's own error in full.
                var error = e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e;
                Console.WriteLine("?? " + (error is ArgumentException or InvalidOperationException ? error.Message : error.ToString()));
            }
            Print(true);
        }
    }

    /// <summary>Waits until the main thread is idle, then prints the screen (always, or only when it changed).</summary>
    void Print(bool always)
    {
        for (var quiet = 0; quiet < 3; quiet = HostRuntime.Idle ? quiet + 1 : 0)
        {
            Thread.Sleep(50);
        }
        string text;
        try
        {
            text = HostRuntime.Run(Describe);
        }
        catch (Exception e)
        {
            text = "?? the screen can't be shown: " + (e.InnerException ?? e) + "\n";
        }
        if (always || text != printed)
        {
            Console.Write(text + "> \n");
            printed = text;
        }
    }

    /// <summary>The current screen as text: the activity, each visible view, dialogs, the options menu, the browser.</summary>
    string Describe()
    {
        var text = new StringBuilder();
        var activity = HostRuntime.Current;
        text.AppendLine("== " + (activity?.GetType().FullName ?? "(no activity)") + (activity?.Title is { Length: > 0 } title ? " \"" + title + "\"" : ""));
        if (activity?.Window.DecorView is View content)
        {
            Layout(content);
            Print(content, text, 1);
        }
        foreach (var item in OptionsMenu(activity))
        {
            text.AppendLine($"  menu {ResourceTable.NameOf(item.ItemId)} \"{item.TitleFormatted}\"");
        }
        foreach (var dialog in HostRuntime.Dialogs)
        {
            text.AppendLine("-- dialog " + dialog.GetType().Name + (Get(dialog, "Title") is { } t ? $" \"{t}\"" : "") + (Get(dialog, "Message") is { } m ? $": {m}" : ""));
            if (DialogView(dialog) is View view)
            {
                Layout(view);
                Print(view, text, 2);
            }
            if (Get(dialog, "ButtonTexts") is IDictionary buttons)
            {
                foreach (DictionaryEntry button in buttons)
                {
                    text.AppendLine($"    button {ButtonName((int)button.Key)} \"{button.Value}\"");
                }
            }
        }
        if (browser.Address != null)
        {
            text.AppendLine("-- browser " + browser.Address + (browser.PageText != null ? "\n    " + browser.PageText : ""));
        }
        if (shared != null)
        {
            text.AppendLine("-- " + shared);
        }
        return text.ToString();
    }

    static void Print(View view, StringBuilder text, int depth)
    {
        if (view.Visibility != ViewStates.Visible)
        {
            return;
        }
        var name = view.Id != 0 && view.Id != -1 ? ResourceTable.NameOf(view.Id) : null;
        var shown = view is TextView t ? t.Text : null;
        if (name != null || !string.IsNullOrEmpty(shown))
        {
            var line = new StringBuilder(new string(' ', 2 * depth)).Append(name ?? "-").Append(' ').Append(view.GetType().Name);
            if (!string.IsNullOrEmpty(shown))
            {
                line.Append(" \"").Append(shown).Append('"');
            }
            if (view is EditText edit && string.IsNullOrEmpty(shown) && !string.IsNullOrEmpty(edit.Hint))
            {
                line.Append(" hint \"").Append(edit.Hint).Append('"');
            }
            if (view is CompoundButton { Checked: true })
            {
                line.Append(" checked");
            }
            if (!view.Enabled)
            {
                line.Append(" disabled");
            }
            text.AppendLine(line.ToString());
            depth++;
        }
        foreach (var child in Children(view))
        {
            Print(child, text, depth);
        }
    }

    /// <summary>Android's layout pass: the window at the screen's size, and list views' item views made by their adapters where asked for.</summary>
    static void Layout(View root)
    {
        // The item views first: laying a list out clears its request for them.
        MakeItemViews(root);
        var requested = Tree(root).Any(v => v.IsLayoutRequested);
        var (width, height) = (Display.ScreenWidth, Display.ScreenHeight);
        root.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
        root.Layout(0, 0, width, height);
        // As Android after a layout pass: the window's global layout listeners hear of it.
        if (requested)
        {
            foreach (var view in Tree(root).ToList())
            {
                view.ViewTreeObserver.DispatchOnGlobalLayout();
            }
        }
    }

    static IEnumerable<View> Tree(View view) => Children(view).SelectMany(Tree).Prepend(view);

    static void MakeItemViews(View view)
    {
        if (view.Visibility != ViewStates.Visible)
        {
            return;
        }
        if (view.IsLayoutRequested && view is Android.Support.V7.Widget.RecyclerView recycler)
        {
            recycler.MakeItemViews(recycler.FirstVisiblePosition, recycler.GetAdapter()?.ItemCount ?? 0);
        }
        else if (view.IsLayoutRequested && view is AdapterView list and not Spinner)
        {
            list.MakeItemViews(list.FirstVisiblePosition, list.RawAdapter?.Count ?? 0);
        }
        if (view is Android.Support.V7.Widget.RecyclerView or AdapterView)
        {
            view.Layout(view.Left, view.Top, view.Right, view.Bottom);
        }
        foreach (var child in Children(view))
        {
            MakeItemViews(child);
        }
    }

    /// <summary>A view's children that show: a drawer layout's drawers only while open.</summary>
    static IEnumerable<View> Children(View view) =>
        view is ViewGroup group
            ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt)
                .Where((child, i) => i == 0 || view is not Android.Support.V4.Widget.DrawerLayout drawers || drawers.IsDrawerOpen(child)).ToList()
            : Enumerable.Empty<View>();

    /// <summary>The views a person sees, topmost first: the top dialog's, then the activity's.</summary>
    static IEnumerable<View> Visible()
    {
        var roots = HostRuntime.Dialogs.Reverse().Select(DialogView).Where(v => v != null).Take(1).ToList();
        if (roots.Count == 0 && HostRuntime.Current?.Window.DecorView is View content)
        {
            roots.Add(content);
        }
        return roots.SelectMany(All);
    }

    static IEnumerable<View> All(View view) =>
        view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : new[] { view }.Concat(Children(view).SelectMany(All));

    static View Find(string idOrText) =>
        Visible().FirstOrDefault(v => v.Id != 0 && ResourceTable.NameOf(v.Id) == idOrText)
        ?? Visible().FirstOrDefault(v => v is TextView t && t.Text == idOrText.Trim('"'))
        ?? throw new ArgumentException($"no view '{idOrText}' on the screen");

    /// <summary>
    /// A tap: on a dialog's button, or on the view named — the touch goes to it or the nearest
    /// clickable view around it; a list view's row raises the list's item click.
    /// </summary>
    public void Tap(string idOrText) => HostRuntime.Run(() =>
    {
        var dialog = HostRuntime.Dialogs.LastOrDefault();
        if (dialog != null && Get(dialog, "ButtonTexts") is IDictionary buttons)
        {
            foreach (DictionaryEntry button in buttons)
            {
                if (ButtonName((int)button.Key) == idOrText || (string)button.Value == idOrText.Trim('"'))
                {
                    return HostRuntime.Call(dialog, "Click", (int)button.Key);
                }
            }
        }
        var view = Find(idOrText);
        for (var target = view; target != null; target = target.Parent as View)
        {
            if (target.Parent is AdapterView list && list is not Spinner)
            {
                var position = list.IndexOfChild(target);
                return list.PerformItemClick(target, position, position);
            }
            if (target.Clickable || target == view && view is Button or CompoundButton)
            {
                return target.PerformClick();
            }
        }
        return view.PerformClick();
    });

    public void Type(string id, string text) => HostRuntime.Run(() =>
    {
        if (Find(id) is not EditText edit)
        {
            throw new ArgumentException($"'{id}' is no edit view");
        }
        edit.RequestFocus();
        edit.Text = text;
        return 0;
    });

    /// <summary>Picks an item of the options menu (OnOptionsItemSelected) or of a navigation drawer's menu.</summary>
    public void Menu(string id) => HostRuntime.Run(() =>
    {
        var activity = HostRuntime.Current;
        var itemId = id == "home" ? Android.Resource.Id.Home : ResourceTable.IdOf("@id/" + id);
        if (itemId == Android.Resource.Id.Home)
        {
            // The action bar's home (up or drawer) button.
            return activity.OnOptionsItemSelected(new Android.Views.Menu().Add(0, itemId, 0, ""));
        }
        // An item without a resource id (one the app adds by code) is picked by its title.
        if (OptionsMenu(activity).FirstOrDefault(i => itemId != 0 ? i.ItemId == itemId : i.TitleFormatted == id) is IMenuItem item)
        {
            return activity.OnOptionsItemSelected(item);
        }
        foreach (var drawer in Visible().OfType<Android.Support.Design.Widget.NavigationView>())
        {
            if (drawer.Menu.FindItem(itemId) is IMenuItem drawerItem)
            {
                return drawer.PerformItemSelected(drawerItem);
            }
        }
        throw new ArgumentException($"no menu item '{id}'");
    });

    /// <summary>The visible items of the options menu, as Android makes it for the activity.</summary>
    static IEnumerable<IMenuItem> OptionsMenu(Activity activity) =>
        activity?.GetOptionsMenu() is IMenu menu ? Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(i => i.IsVisible).ToList() : Enumerable.Empty<IMenuItem>();

    /// <summary>
    /// A finger's touch at a point of the screen (pixels): down, then up, through the window of the
    /// top dialog or else the activity's, laid out as on the screen.
    /// </summary>
    public void Touch(float x, float y) => HostRuntime.Run(() =>
    {
        var root = TopWindowView();
        Layout(root);
        root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
        return root.DispatchTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Up, x, y, 0));
    });

    /// <summary>A finger drawn in a straight line from one point of the screen to another (down, ten moves, up), in pixels.</summary>
    public void Drag(float x1, float y1, float x2, float y2) => HostRuntime.Run(() =>
    {
        var root = TopWindowView();
        Layout(root);
        root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x1, y1, 0));
        for (var i = 1; i <= 10; i++)
        {
            root.DispatchTouchEvent(MotionEvent.Obtain(0, 10 * i, MotionEventActions.Move, x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10, 0));
        }
        return root.DispatchTouchEvent(MotionEvent.Obtain(0, 110, MotionEventActions.Up, x2, y2, 0));
    });

    /// <summary>Types into the edit view that has the focus (its text is replaced), as a keyboard does.</summary>
    public void TypeFocused(string text) => HostRuntime.Run(() =>
    {
        if (TopWindowView().FindFocus() is not EditText edit)
        {
            throw new ArgumentException("no edit view has the focus");
        }
        edit.Text = text;
        return 0;
    });

    /// <summary>The keyboard's action key (done, next...) on the edit view that has the focus.</summary>
    public void Done() => HostRuntime.Run(() => TopWindowView().FindFocus() is EditText edit
        ? edit.OnEditorAction(edit.ImeOptions == 0 ? Android.Views.InputMethods.ImeAction.Done : edit.ImeOptions)
        : throw new ArgumentException("no edit view has the focus"));

    static View TopWindowView() =>
        HostRuntime.Dialogs.Reverse().Select(DialogView).FirstOrDefault(v => v != null) ?? HostRuntime.Current.Window.DecorView;

    /// <summary>Draws the window as laid out on the screen and saves the picture as PNG; answers the file's full path.</summary>
    public string Shot(string file) => HostRuntime.Run(() =>
    {
        using var bitmap = Android.Graphics.Bitmap.CreateBitmap(Display.ScreenWidth, Display.ScreenHeight, Android.Graphics.Bitmap.Config.Argb8888);
        var canvas = new Android.Graphics.Canvas(bitmap);
        canvas.DrawColor(Android.Graphics.Color.White);
        var root = HostRuntime.Current.Window.DecorView;
        Layout(root);
        root.Draw(canvas);
        using var stream = File.Create(file);
        bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
        return Path.GetFullPath(file);
    });

    static View DialogView(object dialog) => Get(dialog, "View") as View ?? (Get(dialog, "Window") as Window)?.DecorView;

    static string ButtonName(int which) => which switch { -1 => "positive", -2 => "negative", -3 => "neutral", _ => which.ToString() };

    static object Get(object target, string property) =>
        target.GetType().GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(target);
}
