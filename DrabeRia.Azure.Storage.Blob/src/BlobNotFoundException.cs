/*
 * Application exception whose message embeds the container name and blob path, optionally wrapping
 * an inner exception.
 */
using System;

namespace DrabeRia.Azure.Storage.Blob
{
    public class BlobNotFoundException : ApplicationException
    {
        public BlobNotFoundException(string containerName, string blobPath, Exception innerException = null) 
            : base($"Blob not found: container = {containerName}, blob = {blobPath}", innerException)
        {
        }
    }
}
