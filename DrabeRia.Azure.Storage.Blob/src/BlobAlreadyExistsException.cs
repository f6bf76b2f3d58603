using System;

namespace DrabeRia.Azure.Storage.Blob
{
    public class BlobAlreadyExistsException : ApplicationException
    {
        /// <summary>
        /// Thrown by a write with overwrite false when the blob is already there. The message
        /// carries both the container and the blob path.
        /// </summary>
        public BlobAlreadyExistsException(string containerName, string blobPath, Exception innerException = null) 
            : base($"Blob already exists: container = {containerName}, blob = {blobPath}", innerException)
        {
        }
    }
}
