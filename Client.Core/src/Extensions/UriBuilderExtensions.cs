/*
 * Appends a path, and an optional query after '?', to a UriBuilder in place, joining the old and
 * new path segments with exactly one slash.
 */
using System;

namespace Client.Core.Extensions
{
    public static class UriBuilderExtensions
    {
        public static UriBuilder AppendPathAndQuery(this UriBuilder uriBuilder, string pathAndQuery)
        {
            var parts = (pathAndQuery ?? String.Empty).Split('?');
            if (parts.Length > 0)
            {
                string path = uriBuilder.Path.TrimEnd('/');
                string otherPath = parts[0].TrimStart('/');
                uriBuilder.Path = (path + "/" + otherPath);
            }
            if (parts.Length > 1)
            {
                // Only the text between the first and second '?' becomes the query, replacing any
                // existing one.
                uriBuilder.Query = parts[1];
            }
            return uriBuilder;
        }
    }
}
