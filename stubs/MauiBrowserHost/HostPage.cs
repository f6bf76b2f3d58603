using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MauiBrowserHost;

/// <summary>
/// The page the BlazorWebView loads at every address: its host page, with the root component
/// rendered interactively in the element the root component's selector names. The web view's own
/// script tag is swapped for the Blazor script of this server.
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
