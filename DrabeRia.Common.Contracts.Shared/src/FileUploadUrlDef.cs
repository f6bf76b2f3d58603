/*
 * Data-contract record splitting an upload URL into a base URL and query string, together with an
 * ExpirationDate.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class FileUploadUrlDef
    {
        [DataMember]
        public virtual string BaseUrl { get; set; }
        
        [DataMember]
        public virtual string QueryString { get; set; }
        
        [DataMember]
        public virtual DateTime ExpirationDate { get; set; }
    }
}
