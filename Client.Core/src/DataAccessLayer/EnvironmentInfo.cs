/*
 * Holds the environment name and endpoint addresses, with case-insensitive checks on the name and
 * a JSON string form.
 */
using System;

using Newtonsoft.Json;

namespace Client.Core.DataAccessLayer
{
    public class EnvironmentInfo
    {
        public string AppVersion { get; set; }
        public string ApiUrl { get; set; }
        public string APIMUrl { get; set; }
        public string GatewayUrl { get; set; }
        public string Environment { get; set; }
        public string RaygunKey { get; set; }
        /// <summary>
        /// Each of the three checks lower-cases Environment, so each throws if Environment is null.
        /// JsonIgnore keeps them out of the JSON, and the development check accepts both
        /// "development" and "dev".
        /// </summary>
        [JsonIgnore]
        public bool IsProductionEnvironment => this.Environment.ToLower() == "production";
        [JsonIgnore]
        public bool IsAlphaEnvironment => this.Environment.ToLower() == "alpha";
        [JsonIgnore]
        public bool IsDevelopmentEnvironment => this.Environment.ToLower() == "development" || this.Environment.ToLower() == "dev";

        /// <summary>
        /// Only the stored properties appear in the output, because the computed checks carry
        /// JsonIgnore.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
