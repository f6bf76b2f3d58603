/*
 * Reads a stream from its current position to its end into memory and returns those bytes as one
 * Base64 string.
 */
using System;
using System.IO;

namespace Client.Core.Helpers;

public static class Streams
{
    public static string ConvertToBase64(this System.IO.Stream stream)
    {
        var bytes = new byte[] { };
        using (var memoryStream = new MemoryStream())
        {
            stream.CopyTo(memoryStream);
            bytes = memoryStream.ToArray();
        }
        return Convert.ToBase64String(bytes);
    }
}
