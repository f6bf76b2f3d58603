/*
 * Collects extension methods: a JSON round-trip deep copy, typed claim readers, enum validation, a
 * comparison-aware string replace, list chunking and reading routing settings from request
 * headers. Claim readers come for three sources: a claim sequence, a ClaimsIdentity and a
 * ClaimsPrincipal. The single-value readers take the first matching claim and parse it. The
 * enumerable readers for identity and principal hand their Claims to the sequence overload, which
 * does all filtering and parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace DrabeRia.Common.Utilities
{
    public static class UtilityExtensions
    {
        // reference https://codereview.stackexchange.com/questions/197760/c-deep-copy-using-serialization-and-deserialization
        // for more info
        public static T Clone<T>(this T item) where T : class
        {
            // Deep copy made by serializing to JSON and back with CamelCase and IgnoreNulls off,
            // so property names and nulls keep their form. Only what the serializer writes gets
            // copied.
            return item.ToJson(new JsonOptions {CamelCase = false, IgnoreNulls = false}).FromJson<T>();
        }

        public static bool TryGetStringClaim(this IEnumerable<Claim> claims, string claimName, out string value)
        {
            // Takes the first claim whose type equals claimName exactly (case-sensitive); a null
            // sequence or no match gives null.
            value = claims?.FirstOrDefault(claim => claim.Type == claimName)?.Value;
            // Missing or blank values become string.Empty, so the out value is never null; for
            // example, a value of "  " returns false.
            value = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool TryGetEnumerableStringClaims(this IEnumerable<Claim> claims, string claimName, out IEnumerable<string> values)
        {
            // This is assigned before the null check so the out list is never null, even when the
            // method returns false.
            values = new List<string>();
            
            if (claims == null) return false;
            
            // Keeps every matching non-blank value in claim order, duplicates included; the method
            // returns true only if at least one value remains.
            values = claims
                .Where(claim => claim.Type == claimName && !string.IsNullOrWhiteSpace(claim.Value))
                .Select(claim => claim.Value)
                .ToList();
            
            return values.Any();
        }

        public static bool TryGetStringClaim(this ClaimsPrincipal principal, string claimName, out string value)
        {
            // ClaimsPrincipal.FindFirst searches all identities and matches the type ignoring
            // case, unlike the exact comparison in the sequence overload.
            value = principal?.FindFirst(claimName)?.Value;
            value = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool TryGetEnumerableStringClaims(this ClaimsPrincipal principal, string claimName, out IEnumerable<string> values)
        {
            return principal.Claims.TryGetEnumerableStringClaims(claimName, out values);
        }

        public static bool TryGetStringClaim(this ClaimsIdentity identity, string claimName, out string value)
        {
            value = identity?.FindFirst(claimName)?.Value;
            value = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool TryGetEnumerableStringClaims(this ClaimsIdentity identity, string claimName, out IEnumerable<string> values)
        {
            return identity.Claims.TryGetEnumerableStringClaims(claimName, out values);
        }

        public static bool TryGetGuidClaim(this IEnumerable<Claim> claims, string claimName, out Guid value)
        {
            // Guid.TryParse returns false both for a missing claim (null input) and for text that
            // is not a GUID.
            return Guid.TryParse(claims?.FirstOrDefault(claim => claim.Type == claimName)?.Value, out value);
        }

        public static bool TryGetEnumerableGuidClaims(this IEnumerable<Claim> claims, string claimName, out IEnumerable<Guid> values)
        {
            values = new List<Guid>();
            
            if (claims == null) return false;

            // Values that fail to parse are dropped instead of failing the call: for "abc" plus
            // one valid GUID, the result holds that GUID and the method returns true.
            values = claims
                .Where(claim => claim.Type == claimName)
                .Select(claim =>
                {
                    if (!Guid.TryParse(claim.Value, out var claimValue)) return (Guid?) null;
                    return claimValue;
                })
                .Where(claimValue => claimValue.HasValue)
                .Select(claimValue => claimValue.Value)
                .ToList();

            return values.Any();
        }

        public static bool TryGetGuidClaim(this ClaimsIdentity identity, string claimName, out Guid value)
        {
            return Guid.TryParse(identity?.FindFirst(claimName)?.Value, out value);
        }

        public static bool TryGetEnumerableGuidClaims(this ClaimsIdentity identity, string claimName, out IEnumerable<Guid> values)
        {
            return identity.Claims.TryGetEnumerableGuidClaims(claimName, out values);
        }

        public static bool TryGetGuidClaim(this ClaimsPrincipal principal, string claimName, out Guid value)
        {
            return Guid.TryParse(principal?.FindFirst(claimName)?.Value, out value);
        }

        public static bool TryGetEnumerableGuidClaims(this ClaimsPrincipal principal, string claimName, out IEnumerable<Guid> values)
        {
            return principal.Claims.TryGetEnumerableGuidClaims(claimName, out values);
        }

        public static bool TryGetIntClaim(this IEnumerable<Claim> claims, string claimName, out int value)
        {
            // On failure the value is forced to -1 instead of TryParse's 0, for example for "12a"
            // or for "3000000000", which is beyond int range.
            if (int.TryParse(claims?.FirstOrDefault(claim => claim.Type == claimName)?.Value, out value)) return true;
            value = -1;
            return false;
        }

        public static bool TryGetEnumerableIntClaims(this IEnumerable<Claim> claims, string claimName, out IEnumerable<int> values)
        {
            values = new List<int>();
            
            if (claims == null) return false;

            // Filters the same way as the GUID version: unparseable or overflowing values are
            // skipped and the rest keep their order.
            values = claims
                .Where(claim => claim.Type == claimName)
                .Select(claim =>
                {
                    if (!int.TryParse(claim.Value, out var claimValue)) return (int?) null;
                    return claimValue;
                })
                .Where(claimValue => claimValue.HasValue)
                .Select(claimValue => claimValue.Value)
                .ToList();

            return values.Any();
        }
            

        public static bool TryGetIntClaim(this ClaimsIdentity identity, string claimName, out int value)
        {
            if (int.TryParse(identity?.FindFirst(claimName)?.Value, out value)) return true;
            value = -1;
            return false;
        }

        public static bool TryGetEnumerableIntClaims(this ClaimsIdentity identity, string claimName, out IEnumerable<int> values)
        {
            return identity.Claims.TryGetEnumerableIntClaims(claimName, out values);
        }

        public static bool TryGetIntClaim(this ClaimsPrincipal principal, string claimName, out int value)
        {
            if (int.TryParse(principal?.FindFirst(claimName)?.Value, out value)) return true;
            value = -1;
            return false;
        }

        public static bool TryGetEnumerableIntClaims(this ClaimsPrincipal principal, string claimName, out IEnumerable<int> values)
        {
            return principal.Claims.TryGetEnumerableIntClaims(claimName, out values);
        }

        public static bool TryGetBoolClaim(this IEnumerable<Claim> claims, string claimName, out bool value)
        {
            // bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace;
            // "1" or "yes" fail and leave the value false.
            return bool.TryParse(claims?.FirstOrDefault(claim => claim.Type == claimName)?.Value, out value);
        }

        public static bool TryGetBoolClaim(this ClaimsIdentity identity, string claimName, out bool value)
        {
            return bool.TryParse(identity?.FindFirst(claimName)?.Value, out value);
        }

        public static bool TryGetBoolClaim(this ClaimsPrincipal principal, string claimName, out bool value)
        {
            return bool.TryParse(principal?.FindFirst(claimName)?.Value, out value);
        }

        public static TEnum? ValidEnum<TEnum>(this int? val, TEnum? defaultValue) where TEnum : struct, IConvertible
        {
            // The generic constraint cannot require an enum, so this check runs at run time and
            // throws for any other struct.
            if (!typeof(TEnum).IsEnum) throw new ArgumentException("T must be an enumerated type");
            // A null input, or a number with no declared member, returns defaultValue; with
            // SystemUserName, 3 gives WorkflowService and 9 gives the default.
            if (!val.HasValue || !Enum.IsDefined(typeof(TEnum), val.Value)) return defaultValue;
            return (TEnum) Enum.ToObject(typeof(TEnum), val);
        }

        public static TEnum ValidEnum<TEnum>(this int val, TEnum defaultValue) where TEnum : struct, IConvertible
        {
            if (!typeof(TEnum).IsEnum) throw new ArgumentException("T must be an enumerated type");
            // IsDefined checks named members only, so for a flags enum a combined value with no
            // name of its own falls back to defaultValue.
            if (!Enum.IsDefined(typeof(TEnum), val)) return defaultValue;
            return (TEnum) Enum.ToObject(typeof(TEnum), val);
        }

        [Obsolete("Set the content type in StringContent constructor instead (content = new StringContent(data, Encoding.UTF8, 'application/json'))")]
        public static void ContentTypeJson(this HttpRequestMessage request)
        {
            if (request.Content == null) throw new ArgumentException("Request content cannot be null");
            // Headers live on the content object; this sets the media type alone, with no charset
            // parameter.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }

        public static string Replace(this string source, string oldString, string newString, StringComparison comp)
        {
            // An empty oldString would match at every position, so the source is returned
            // unchanged.
            if (string.IsNullOrEmpty(oldString)) return source;

            // Determine whether we should replace
            var index = source.IndexOf(oldString, comp);

            while (index >= 0)
            {
                // Remove and insert
                source = source.Remove(index, oldString.Length);
                // Example with OrdinalIgnoreCase: "ab" with old "A" and new "aA" gives "aAb". The
                // next search starts at 2, past the inserted text, so that text is not matched
                // again.
                source = source.Insert(index, newString);

                // Continue searching after the inserted text
                index = source.IndexOf(oldString, index + newString.Length, comp);
            }

            return source;
        }
        /// <summary>
        /// This method will split the list of item into a list of size chunks.
        /// </summary>
        /// <typeparam name="T">List Type</typeparam>
        /// <param name="items">List of Items</param>
        /// <param name="size">Size of the chunk</param>
        /// <returns>List of lists</returns>
        public static IEnumerable<List<T>> SplitList<T>(this List<T> items, int size)
        {
            // Runs lazily, reading the list only when enumerated. Five items with size 2 yield
            // chunks of 2, 2 and 1, and an empty list yields none. Each chunk is a new list from
            // GetRange that shares its elements with items.
            for (var i = 0; i < items.Count; i += size)
                yield return items.GetRange(i, Math.Min(size, items.Count - i));
        }

        public static RoutingConfiguration GetRoutingConfiguration(
            this IDictionary<string, StringValues> headers
        )
        {
            // A missing routing header yields null rather than an empty configuration.
            if (!headers.ContainsKey(HttpHeader.Routing)) {
              return null;
            }

            // StringValues converts to a single string, joining multiple values with commas, which
            // Json.NET then parses. Malformed JSON throws a Json.NET exception rather than
            // returning null.
            return JsonConvert.DeserializeObject<RoutingConfiguration>(
                headers[HttpHeader.Routing]
            );
        }
    }
}
