// Stand-in for Android's resource system and layout inflation (android.content.res.Resources,
// LayoutInflater, MenuInflater): the app's resources are the files of its Resources folder and the
// ids aapt gave them (the app's generated Resource class), both handed over by the host with
// ResourceTable.Load. Layouts become views of the classes their elements name, with the ids and the
// few attributes a person sees (text, hint, visibility, orientation, checked, enabled); menus
// become menu items. Values (strings, dimensions) come from values/*.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    /// <summary>The app's resources: the ids of its Resource class and the files they stand for.</summary>
    public static class ResourceTable
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        static readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string folder;

        /// <summary>Screen density: pixels per dp.</summary>
        public static float Density { get; set; } = 1f;

        /// <summary>The app's Resources folder and its generated Resource class (nested Layout, Id... classes of int constants).</summary>
        public static void Load(string resourcesFolder, Type resourceClass)
        {
            folder = resourcesFolder;
            foreach (var (kinds, prefix) in new[] { (resourceClass, ""), (typeof(Android.Resource), "android:") })
            {
                foreach (var kind in kinds.GetNestedTypes())
                {
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var key = prefix + kind.Name;
                        if (!ids.TryGetValue(key, out var byName))
                            ids[key] = byName = new Dictionary<string, int>();
                        var id = (int)field.GetValue(null);
                        byName[field.Name] = id;
                        // A styleable's attribute indexes (0, 1...) are no resource ids.
                        if (kind.Name != "Styleable")
                            names.TryAdd(id, (key, field.Name));
                    }
                }
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                foreach (var item in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                    values[item.Name.LocalName + "/" + (string)item.Attribute("name")] = item.Value;
            }
        }

        /// <summary>The name of a resource id, such as "toolbar" or "android:text1"; null for none.</summary>
        public static string NameOf(int id) =>
            names.TryGetValue(id, out var name) ? (name.Kind.StartsWith("android:") ? "android:" : "") + name.Name : null;

        /// <summary>The id of "@+id/name", "@id/name", "@android:id/text1", "@layout/name"…; 0 for none.</summary>
        public static int IdOf(string reference)
        {
            var android = reference.Contains("android:");
            var parts = reference.TrimStart('@', '+').Replace("android:", "").Split('/');
            var kind = XamarinKind(parts[0]);
            var name = parts[1];
            if (android)
            {
                kind = "android:" + kind;
                name = string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            }
            return ids.TryGetValue(kind, out var byName) && (byName.TryGetValue(name, out var id)
                || byName.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) is string match && byName.TryGetValue(match, out id)) ? id : 0;
        }

        static string XamarinKind(string kind) => kind switch
        {
            "anim" => "Animation", "attr" => "Attribute", "dimen" => "Dimension", "bool" => "Boolean",
            _ => char.ToUpperInvariant(kind[0]) + kind.Substring(1)
        };

        /// <summary>The XML of a layout, menu or drawable id: a file of the app's Resources folder, or one of the framework's list items.</summary>
        public static XElement Xml(int id)
        {
            if (!names.TryGetValue(id, out var name))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (name.Kind == "android:Layout")
            {
                // The framework's list-item layouts: one or two text views with the framework's ids.
                const string text = "<TextView xmlns:android=\"http://schemas.android.com/apk/res/android\" android:id=\"@android:id/text{0}\"/>";
                return XElement.Parse(name.Name != "SimpleListItem2" ? string.Format(text, 1)
                    : "<LinearLayout>" + string.Format(text, 1) + string.Format(text, 2) + "</LinearLayout>");
            }
            var directory = name.Kind switch { "Animation" => "anim", _ => name.Kind.ToLowerInvariant() };
            return XDocument.Load(Path.Combine(folder, directory, name.Name + ".xml")).Root;
        }

        /// <summary>The PNG file of a drawable id; null when the drawable is XML (a shape, a selector), which is no bitmap.</summary>
        public static string BitmapFile(int id)
        {
            if (!names.TryGetValue(id, out var name))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var png = Path.Combine(folder, name.Kind.ToLowerInvariant(), name.Name + ".png");
            return File.Exists(png) ? png : null;
        }

        /// <summary>A value of values/*.xml, such as ("string", id) or ("dimen", id), with references followed.</summary>
        public static string Value(string kind, int id)
        {
            if (!names.TryGetValue(id, out var name) || !values.TryGetValue(kind + "/" + name.Name, out var value))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return value;
        }

        /// <summary>"13sp", "8dp" or "4px" in pixels.</summary>
        public static float Pixels(string dimension)
        {
            var unit = new string(dimension.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(dimension.Substring(0, dimension.Length - unit.Length), CultureInfo.InvariantCulture);
            return unit == "px" ? number : number * Density;
        }

        /// <summary>An attribute in the android namespace, or null.</summary>
        internal static string Attr(XElement element, string name) => (string)element.Attribute(AndroidNs + name);

        /// <summary>An attribute in the app's namespace (app:menu…), or null.</summary>
        internal static string AppAttr(XElement element, string name) =>
            (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != AndroidNs && a.Name.Namespace != XNamespace.None);
    }

    public partial class Resources
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public string GetString(int id) => ResourceTable.Value("string", id);

        public float GetDimension(int id) => ResourceTable.Pixels(ResourceTable.Value("dimen", id));

        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
    }
}

namespace Android.Views
{
    public partial class LayoutInflater
    {
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>As Android: the layout's views; added to root when attachToRoot, and then root is answered.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = ResourceTable.Xml(resource);
            if (xml.Name.LocalName == "merge")
            {
                AddChildren(root, xml);
                return root;
            }
            var view = Create(xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element)
        {
            if (element.Name.LocalName == "include")
                return Inflate(ResourceTable.IdOf((string)element.Attribute("layout")), null, false);
            var type = ViewType(element.Name.LocalName);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) is ConstructorInfo withAttributes
                ? withAttributes.Invoke(new object[] { Context, null })
                : Activator.CreateInstance(type, Context));
            Apply(view, element);
            if (view is ViewGroup group)
                AddChildren(group, element);
            // The support library's navigation view takes its header and menu from the layout.
            if (ResourceTable.AppAttr(element, "headerLayout") is string header)
                type.GetMethod("InflateHeaderView")?.Invoke(view, new object[] { ResourceTable.IdOf(header) });
            if (ResourceTable.AppAttr(element, "menu") is string menu)
                type.GetMethod("InflateMenu")?.Invoke(view, new object[] { ResourceTable.IdOf(menu) });
            return view;
        }

        void AddChildren(ViewGroup group, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var lp = group.LayoutParamsOf(Dimension(ResourceTable.Attr(child, "layout_width")), Dimension(ResourceTable.Attr(child, "layout_height")));
                if (lp is LinearLayout.LayoutParams linear && ResourceTable.Attr(child, "layout_weight") is string weight)
                    linear.Weight = float.Parse(weight, CultureInfo.InvariantCulture);
                group.AddView(Create(child), lp);
            }
        }

        /// <summary>A layout_width or layout_height: match_parent, wrap_content (also when unknown) or a size such as "0dp".</summary>
        static int Dimension(string value) =>
            value is "match_parent" or "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : value != null && (char.IsDigit(value[0]) || value[0] == '.') ? (int)ResourceTable.Pixels(value)
            : ViewGroup.LayoutParams.WrapContent;

        static void Apply(View view, XElement element)
        {
            if (ResourceTable.Attr(element, "id") is string id)
                view.Id = ResourceTable.IdOf(id);
            if (ResourceTable.Attr(element, "visibility") is string visibility)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (ResourceTable.Attr(element, "enabled") == "false")
                view.Enabled = false;
            if (view is TextView text)
            {
                if (ResourceTable.Attr(element, "text") is string value)
                    text.Text = value;
                if (ResourceTable.Attr(element, "hint") is string hint)
                    text.Hint = hint;
                // The right-hand drawable (a shape) at its intrinsic size, in its solid colour.
                if (ResourceTable.Attr(element, "drawableRight") is string right && ResourceTable.Xml(ResourceTable.IdOf(right)) is var shape)
                {
                    XElement Part(string name) => shape.Elements().First(e => e.Name.LocalName == name);
                    var drawable = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.ParseColor(ResourceTable.Attr(Part("solid"), "color")));
                    drawable.SetBounds(0, 0, (int)ResourceTable.Pixels(ResourceTable.Attr(Part("size"), "width")), (int)ResourceTable.Pixels(ResourceTable.Attr(Part("size"), "height")));
                    text.SetCompoundDrawables(null, null, drawable, null);
                }
            }
            if (view is CompoundButton button && ResourceTable.Attr(element, "checked") == "true")
                button.Checked = true;
            if (view is LinearLayout linear)
                linear.Orientation = ResourceTable.Attr(element, "orientation") == "horizontal" ? Android.Widget.Orientation.Horizontal : Android.Widget.Orientation.Vertical;
        }

        static bool loadedAll;

        /// <summary>As Android's class loader finds any class of the package: the app's assemblies not loaded yet come in (once); false when they had.</summary>
        static bool LoadAll()
        {
            if (loadedAll)
                return false;
            loadedAll = true;
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try { Assembly.LoadFrom(dll); } catch (BadImageFormatException) { }
            }
            return true;
        }

        /// <summary>
        /// The view class an element names: a .NET type name, a Java class name of a binding
        /// (android.support.v7.widget.RecyclerView → Android.Support.V7.Widget.RecyclerView), or a
        /// framework class by its simple name (TextView → Android.Widget.TextView).
        /// </summary>
        internal static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(name, out var known))
                    return known;
                var parts = name.Split('.');
                var pascal = string.Join(".", parts.Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
                var candidates = name.Contains('.')
                    ? new[] { name, pascal }
                    : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                var views = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => typeof(View).IsAssignableFrom(t)).ToList();
                var type = candidates.Select(c => views.FirstOrDefault(t => t.FullName == c)).FirstOrDefault(t => t != null)
                    ?? views.FirstOrDefault(t => t.Name == parts.Last())
                    ?? (LoadAll() ? ViewType(name) : null)
                    ?? throw new InflateException("Binary XML file: Error inflating class " + name);
                return viewTypes[name] = type;
            }
        }
    }

    /// <summary>Stand-in for android.view.InflateException.</summary>
    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }

    /// <summary>Menus from the app's menu resources: each item with its id and title.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var order = 0;
            foreach (var item in ResourceTable.Xml(menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var added = menu.Add(0, ResourceTable.IdOf(ResourceTable.Attr(item, "id") ?? "@+id/none"), order++, ResourceTable.Attr(item, "title") ?? "");
                if (ResourceTable.Attr(item, "visible") == "false")
                    added.SetVisible(false);
                if (ResourceTable.Attr(item, "actionViewClass") is string actionView)
                    added.SetActionView((View)Activator.CreateInstance(LayoutInflater.ViewType(actionView), Context));
            }
        }
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
    }
}
