using Microsoft.AspNetCore.StaticFiles;

namespace Client.Core.Helpers
{
    public static class FileTypeHelper
    {
        private static readonly FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();

        /// <summary>
        /// MIME type for an extension such as ".pdf"; unknown extensions give
        /// "application/octet-stream".
        /// </summary>
        public static string GetContentType(string extension)
        {
            return provider.TryGetContentType("file" + extension, out var contentType) ? contentType : "application/octet-stream";
        }
    }
}
