/*
 * Holds storage access details: account, container, signature and an optional expiry.
 */
using System;

namespace Mobile.Common.Models
{
    public class SharedAccessSignature
    {
        public string FileStoragePrefix => MobileConstants.FileStoragePrefix;
        public string Account { get; set; }
        public string Container { get; set; }
        /// <summary>
        /// Plain concatenation with no separator, so "acct/" plus "docs" gives "acct/docs".
        /// </summary>
        public string ContainerUrl => Account + Container;
        public string Signature { get; set; }
        public DateTimeOffset? Expiration { get; set; }

        public string AccountUrl { get; set; }
    }
}
