/*
 * Carries a RoutingConfiguration in a header as compact JSON and reads it back.
 */
using Newtonsoft.Json;

namespace DrabeRia.Common.Utilities
{
    public static class RoutingConfigurationHeader
    {
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        public static RoutingConfiguration GetRoutingConfigurationFromHeaderValue(string headerValue)
        {
            // A null, empty or whitespace header gives null. Any other text is deserialized, and
            // text that isn't valid JSON throws.
            return string.IsNullOrWhiteSpace(headerValue) ? null : JsonConvert.DeserializeObject<RoutingConfiguration>(headerValue);
        }

        public static string GetHeaderValueFromRoutingConfiguration(RoutingConfiguration routingConfiguration)
        {
            // Null and default values are left out and names stay PascalCase. A configuration with
            // only OriginatingEnvironment set therefore writes just that one property.
            return routingConfiguration == null ? null : JsonConvert.SerializeObject(routingConfiguration, _jsonSettings);
        }
    }
}
