// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): the page MainPage's
// BlazorWebView loads, and the device input it passes to MainActivity (keys, touches, followed links).
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MauiBrowserHost;

/// <summary>
/// The page the BlazorWebView loads at every address: its host page, with the root component
/// rendered interactively in the element the root component's selector names. The web view's own
/// script tag is swapped for the Blazor script of this server, and the device around the web view
/// (wwwroot/platform.js: back key, touches, dialogs) is added.
/// </summary>
[Route("/{*path}")]
public sealed class HostPage : ComponentBase
{
    private static string before;
    private static string after;
    private static Type rootComponentType;

    /// <summary>
    /// Splits the host page around the content of the element with the selector's id (for
    /// "#app", the element whose id is "app"); that content is what the root component replaces.
    /// </summary>
    public static void Configure(string hostPageHtml, string selector, Type componentType)
    {
        var html = Regex.Replace(hostPageHtml, "<script[^>]*src=\"_framework/blazor\\.webview\\.js\"[^>]*></script>",
            "<script src=\"_framework/blazor.web.js\"></script>");
        var id = selector.TrimStart('#');
        var open = Regex.Match(html, "<(\\w+)[^>]*\\sid=\"" + Regex.Escape(id) + "\"[^>]*>");
        if (!open.Success)
        {
            throw new InvalidOperationException($"The host page has no element with id \"{id}\".");
        }
        var close = html.IndexOf("</" + open.Groups[1].Value + ">", open.Index + open.Length, StringComparison.OrdinalIgnoreCase);
        before = html.Substring(0, open.Index + open.Length);
        after = html.Substring(close);
        var bodyEnd = after.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
        after = after.Insert(bodyEnd < 0 ? after.Length : bodyEnd, "<script src=\"platform.js\"></script>\n");
        rootComponentType = componentType;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, before);
        builder.OpenComponent(1, rootComponentType);
        // Not prerendered: the root component starts once, in the interactive circuit, as it does
        // in the web view.
        builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
        builder.CloseComponent();
        builder.AddMarkupContent(2, after);
    }
}

/// <summary>
/// The device's back key and touches, which Android delivers to the activity: platform.js reports
/// them here and they go to MainActivity on the main thread.
/// </summary>
public static class ActivityInput
{
    public static Android.App.Activity Activity { get; set; }

    [JSInvokable]
    public static void BackPressed() => HostPlatform.BeginInvokeOnMainThread(Activity.OnBackPressed);

    [JSInvokable]
    public static void UserInteraction() => HostPlatform.BeginInvokeOnMainThread(Activity.OnUserInteraction);

    /// <summary>
    /// A followed link: as Android does, it goes to the running activity's OnNewIntent when one of
    /// the activity's intent filters names its scheme; otherwise nothing takes it.
    /// </summary>
    public static bool ViewLink(string link)
    {
        var scheme = Uri.TryCreate(link, UriKind.Absolute, out var uri) ? uri.Scheme : null;
        if (!Activity.GetType().GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), true)
                .Cast<Android.App.IntentFilterAttribute>()
                .Any(x => x.DataScheme == scheme && x.Actions.Contains(Android.Content.Intent.ActionView)))
        {
            return false;
        }
        var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(link));
        var onNewIntent = typeof(Android.App.Activity).GetMethod("OnNewIntent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        HostPlatform.BeginInvokeOnMainThread(() => onNewIntent.Invoke(Activity, [intent]));
        return true;
    }
}
