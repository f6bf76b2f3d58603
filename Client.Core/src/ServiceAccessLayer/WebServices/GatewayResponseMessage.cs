/*
 * Response envelope from the gateway: a success flag, a status, a message and an error list, with
 * a generic subclass that adds a typed Entity payload.
 */
using System.Collections.Generic;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    public class GatewayResponseMessage
    {
        public bool Success { get; set; }
        public ResultStatus Status { get; set; }
        public string Message { get; set; }
        public IEnumerable<string> Errors { get; set; }
    }

    public class GatewayResponseMessage<T> : GatewayResponseMessage
    {
        public T Entity { get; set; }
    }
}
