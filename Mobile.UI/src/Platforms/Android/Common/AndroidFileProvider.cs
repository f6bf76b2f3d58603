using AndroidX.Core.Content;

namespace Mobile.UI.Platforms.Android.Common;

/// <summary>
/// Content URIs for the app's own files, so another app opened through an intent can read them.
/// </summary>
public static class AndroidFileProvider
{
    public static global::Android.Net.Uri GetFileUri(string filePath)
    {
        var context = global::Android.App.Application.Context;
        // The authority is the package name plus ".fileprovider", as declared for the provider.
        return FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(filePath));
    }
}
