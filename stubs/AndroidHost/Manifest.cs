// Stand-in for Android's package manager reading an app's AndroidManifest.xml: the application
// class, the activities (named by their .NET types), the launcher, launch modes and the intent
// filters that take links.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace AndroidHost;

public sealed class Manifest
{
    static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
    readonly Assembly app;
    readonly Dictionary<string, XElement> activities = new();

    public Manifest(string path, Assembly app)
    {
        this.app = app;
        var root = XDocument.Load(path).Root;
        var application = root.Element("application");
        Permissions = root.Elements("uses-permission").Select(p => (string)p.Attribute(AndroidNs + "name")).ToList();
        Application = Class(Name(application));
        foreach (var activity in application.Elements("activity"))
        {
            activities[Name(activity)] = activity;
        }
        Launcher = Class(activities.Single(a => Filters(a.Value).Any(f => Names(f, "category").Contains("android.intent.category.LAUNCHER"))).Key);
        SingleTask = activities.Where(a => (string)a.Value.Attribute(AndroidNs + "launchMode") == "singleTask").Select(a => Class(a.Key)).ToList();
    }

    public Type Application { get; }

    public Type Launcher { get; }

    public IReadOnlyList<Type> SingleTask { get; }

    /// <summary>The permissions the app uses (uses-permission).</summary>
    public IReadOnlyList<string> Permissions { get; }

    /// <summary>
    /// The activity that takes an intent: the one it names, when the manifest declares it (else
    /// Android throws ActivityNotFoundException); for an implicit intent, the activity whose filter
    /// takes its action and its data's scheme; null when no activity of the app does (it goes to
    /// another app, such as the browser).
    /// </summary>
    public Type Resolve(Intent intent)
    {
        if (intent.ComponentType is Type type)
        {
            return activities.ContainsKey(type.FullName) ? type
                : throw new ActivityNotFoundException($"Unable to find explicit activity class {type.FullName}; have you declared this activity in your AndroidManifest.xml?");
        }
        var scheme = intent.Data?.Scheme;
        return activities.FirstOrDefault(a => Filters(a.Value).Any(f => Names(f, "action").Contains(intent.Action)
            && f.Elements("data").Any(d => (string)d.Attribute(AndroidNs + "scheme") == scheme))).Key is string name ? Class(name) : null;
    }

    static IEnumerable<XElement> Filters(XElement activity) => activity.Elements("intent-filter");

    static IEnumerable<string> Names(XElement filter, string element) => filter.Elements(element).Select(e => (string)e.Attribute(AndroidNs + "name"));

    static string Name(XElement component) => (string)component.Attribute(AndroidNs + "name");

    /// <summary>A class the manifest names; as on Android, a missing one fails only when it is started.</summary>
    Type Class(string name) => app.GetType(name) ?? throw new TypeLoadException($"Didn't find class \"{name}\" in {app.GetName().Name}");
}
