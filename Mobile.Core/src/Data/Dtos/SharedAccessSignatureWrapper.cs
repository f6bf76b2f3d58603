using System.Net;
using Mobile.Common.Models;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Answer of files/sas: the status and the signature for the files container.
    /// </summary>
    public class SharedAccessSignatureWrapper
    {
        public HttpStatusCode StatusCode { get; set; }
        public SharedAccessSignature Data { get; set; }
    }
}
