// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): Android's app chooser,
// which hands a file that the app shares or opens to the app the user picks.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace MauiBrowserHost;

/// <summary>
/// The app the user picks in the chooser is the browser: it is given the file (through a content
/// URI of the app's file provider), reads it at once, as an app given a file does, and shows it in
/// a new tab at /shared/{number}/{name}, where the host keeps it until it stops.
/// </summary>
internal static class HostChooser
{
    private static readonly List<(string Name, byte[] Bytes)> files = new();

    /// <summary>
    /// The chooser's target: a send intent carries the file in its stream extra, a view intent as
    /// its data. Answers the address the browser opens, or null for an intent without a file.
    /// </summary>
    public static string Keep(Android.Content.Intent chooser)
    {
        if (chooser.Extras.Get(Android.Content.Intent.ExtraIntent) is not Android.Content.Intent target)
        {
            return null;
        }
        var content = target.Action == Android.Content.Intent.ActionSend
            ? target.Extras.Get(Android.Content.Intent.ExtraStream) as Android.Net.Uri
            : target.Data;
        if (content == null)
        {
            return null;
        }
        // The app's file provider names the file's path under its root: content://<authority>/root<path>.
        var path = Uri.UnescapeDataString(new Uri(content.ToString()).AbsolutePath);
        path = path.StartsWith("/root/") ? path.Substring("/root".Length) : path;
        lock (files)
        {
            files.Add((Path.GetFileName(path), File.ReadAllBytes(path)));
            return $"/shared/{files.Count}/{Uri.EscapeDataString(files[^1].Name)}";
        }
    }

    /// <summary>Served as the browser shows it: of the type its name tells (an intent's type may be a pattern such as audio/*).</summary>
    public static IResult Serve(int number)
    {
        lock (files)
        {
            if (number < 1 || number > files.Count)
            {
                return Results.NotFound();
            }
            var (name, bytes) = files[number - 1];
            return Results.File(bytes, new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream");
        }
    }
}
