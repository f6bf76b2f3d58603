/*
 * Carries storage account, container and signature data as plain settable properties, with no
 * logic or validation.
 */
using System;

namespace Client.Core.ServiceAccessLayer.Files.FileManagementModels
{
    public class SharedAccessSignature
    {
        public string Account { get; set; }
        public string Container { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// Nullable, so a signature may carry no expiration at all.
        /// </summary>
        public DateTimeOffset? Expiration { get; set; }
        public string AccountUrl { get; set; }
        public string ContainerUrl { get; set; }
        public string FileStoragePrefix { get; set; }
    }
}
