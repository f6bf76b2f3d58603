/*
 * Builds JSON member names from the CLR member name with its first letter lower-cased, so the
 * Converters JSON round trips use, for example, orderId for OrderId.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DrabeRia.Common.Contracts.Converters.Template
{
    public class IgnoreDataMemberNameResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Any name the base resolver took from attributes is overwritten here.
            property.PropertyName = property.UnderlyingName.Substring(0, 1).ToLower() + property.UnderlyingName.Substring(1);
            property.DefaultValueHandling = DefaultValueHandling.Populate;

            return property;
        }
    }
}
