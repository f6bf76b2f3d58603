/*
 * Replaces characters unfit for a file name with underscores.
 */
using System;
using System.IO;
using System.Linq;

namespace Mobile.Common.Helpers
{
    public static class FileHelper
    {
        public static string GetSafeFilePath(string pathName)
        {
            var newPath = pathName;
            // Path separators are among these, so "a/b:c" becomes "a_b_c"; a null input throws at
            // Replace.
            var invalidPathChars = new[] { '%', '#', '"', ';', ':', '\'', ',', '—', '–', '\\', '|', '<', '>', '*', '?' }.Concat(Path.GetInvalidFileNameChars());
            foreach (var character in invalidPathChars)
            {
                newPath = newPath.Replace(character, '_');
            }
            return newPath;
        }
    }
}
