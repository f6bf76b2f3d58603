using Android.App;
using Android.Support.V4.Content;

namespace MiroLor
{
    /// <summary>
    /// Content addresses for the app's own files, so an app opened through an intent can read them.
    /// </summary>
    public static class AndroidFileProvider
    {
        public static Android.Net.Uri GetFileUri(string filePath)
        {
            var context = Application.Context;
            // The authority is the package name plus ".fileprovider", as the manifest declares the provider.
            return FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(filePath));
        }
    }
}
