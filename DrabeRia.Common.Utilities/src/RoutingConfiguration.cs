using System.Collections.Generic;

namespace DrabeRia.Common.Utilities
{
    /// <summary>
    /// Deserialised from the routing header JSON, and the same JSON is written back out to that
    /// header.
    /// </summary>
    public class RoutingConfiguration
    {
        /// <summary>
        /// Contains a key/value pair for web services routing.  The key is the name of the service and the value is the env value of where that service should be routed.
        /// </summary>
        public IReadOnlyDictionary<string, string> Routes { get; set; }


        /// <summary>
        /// The environment this configuration came from.
        /// </summary>
        public string OriginatingEnvironment { get; set; }
    }
}
