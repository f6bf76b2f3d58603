using Android.Content;

namespace MiroLor
{
    /// <summary>
    /// Finds the file behind a content or file address a picker returns.
    /// </summary>
    public static class IOUtil
    {
        /// <summary>
        /// The file's path, or null when the address is not backed by a readable file (the
        /// caller then copies its content).
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.Scheme == "file")
                return System.IO.File.Exists(uri.Path) ? uri.Path : null;
            if (uri.Scheme != "content")
                return null;

            var cursor = context.ContentResolver.Query(uri, new[] { "_data" }, null, null, null);
            if (cursor == null)
                return null;
            try
            {
                if (cursor.MoveToFirst())
                {
                    var index = cursor.GetColumnIndex("_data");
                    var path = index >= 0 ? cursor.GetString(index) : null;
                    return !string.IsNullOrEmpty(path) && System.IO.File.Exists(path) ? path : null;
                }
            }
            finally
            {
                cursor.Close();
            }
            return null;
        }
    }
}
