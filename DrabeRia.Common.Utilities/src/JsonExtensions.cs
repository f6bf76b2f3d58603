/*
 * Newtonsoft.Json helpers. ToJson serializes according to three switches in JsonOptions, and the
 * three named variants fix those switches to common combinations. RemoveJsonProperties parses a
 * JSON string, strips each property with a listed name at any depth, and writes the result back
 * compactly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Linq;

namespace DrabeRia.Common.Utilities
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Null options means camelCase names with nulls and defaults omitted, the same as new
        /// JsonOptions(). So new { Id = 0, Tag = (string)null, Name = "a" } serializes to
        /// {"name":"a"}.
        /// </summary>
        public static string ToJson(this object o, JsonOptions options = null)
        {
            if (options == null)
            {
                options = new JsonOptions
                {
                    CamelCase = true,
                    IgnoreNulls = true,
                    IgnoreDefaults = true
                };
            }

            // A null ContractResolver keeps Newtonsoft's default naming, so property names stay as
            // declared. Formatting is not set, so the output is a single line.
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = options.IgnoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include,
                DefaultValueHandling = options.IgnoreDefaults ? DefaultValueHandling.Ignore : DefaultValueHandling.Include,
                ContractResolver = options.CamelCase ? new CamelCasePropertyNamesContractResolver() : null
            };
            return JsonConvert.SerializeObject(o, jsonSettings);
        }

        /// <summary>
        /// Despite its name, this controls naming and omission, not layout: names stay PascalCase
        /// and nulls and defaults are kept.
        /// </summary>
        public static string ToJsonNoFormatting(this object o)
        {
            return ToJson(o, new JsonOptions
            {
                CamelCase = false,
                IgnoreNulls = false,
                IgnoreDefaults = false
            });
        }

        public static string ToJsonNoNulls(this object o)
        {
            return ToJson(o, new JsonOptions
            {
                CamelCase = false,
                IgnoreNulls = true,
                IgnoreDefaults = false
            });
        }

        public static string ToJsonCamelCase(this object o)
        {
            return ToJson(o, new JsonOptions
            {
                CamelCase = true,
                IgnoreNulls = false,
                IgnoreDefaults = false
            });
        }
        
        /// <summary>
        /// Plain Newtonsoft deserialization with default settings; malformed JSON throws.
        /// </summary>
        public static T FromJson<T>(this string json)
            where T : class
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Removing "a" from {"a":1,"b":{"a":2,"c":3}} gives {"b":{"c":3}}. The input must be valid
        /// JSON, since JToken.Parse throws otherwise. The output is compact whether or not any
        /// property matched.
        /// </summary>
        public static string RemoveJsonProperties(this string json, params string[] properties)
        {
            if (properties == null || properties.Length == 0)
            {
                return json;
            }

            var parsedObject = JToken.Parse(json);
            parsedObject.RemoveJsonProperties(properties);
            return parsedObject.ToString(Formatting.None);
        }

        /// <summary>
        /// Walks every container depth-first. JObject, JArray and JProperty all derive from
        /// JContainer, so objects inside arrays are searched too. Names are matched
        /// case-sensitively.
        /// </summary>
        public static void RemoveJsonProperties(this JToken token, params string[] nodes)
        {
            if (nodes == null || nodes.Length == 0)
            {
                return;
            }

            if (!(token is JContainer container))
            {
                return;
            }

            // Matches are collected and removed after the loop, because removing a child inside it
            // would change the collection being enumerated.
            var removeList = new System.Collections.Generic.List<JToken>();
            foreach (var child in container.Children())
            {
                if (child is JProperty property && nodes.Contains(property.Name))
                {
                    removeList.Add(child);
                }
                // A matched property is still descended into; this does no harm, since the whole
                // property is removed afterwards.
                child.RemoveJsonProperties(nodes);
            }

            foreach (var child in removeList)
            {
                child.Remove();
            }
        }
    }
}
