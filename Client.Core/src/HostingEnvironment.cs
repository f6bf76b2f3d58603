/*
 * Holds a service name, routing environment and route map, and sanitizes the environment and
 * routes each time they are read rather than when they are set. A blank environment reads as
 * "Default", and the "{MACHINE_NAME}" token reads as the upper-cased machine name. CombineRoutes
 * layers further route sets, each sanitized the same way, over the instance's own routes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Client.Core
{
    public class HostingEnvironment
    {
        public const string DefaultRoutingEnvironment = "Default";
        private IReadOnlyDictionary<string, string> _routes;

        public string Service { get; set; }

        private string _routingEnvironment = DefaultRoutingEnvironment;
        public string RoutingEnvironment
        {
            get => GetSanitizedRoutingEnvironment();
            set => _routingEnvironment = value;
        }

        private string GetSanitizedRoutingEnvironment()
        {
            if (string.IsNullOrWhiteSpace(_routingEnvironment))
            {
                return DefaultRoutingEnvironment;
            }

            // The match is exact and case-sensitive, and any other value is returned as stored.
            if (_routingEnvironment == "{MACHINE_NAME}")
            {
                var environment = System.Environment.MachineName.ToUpper();

                return environment;
            }
            
            return _routingEnvironment;
        }

        public bool IsDefaultEnvironment()
        {
            return DefaultRoutingEnvironment.Equals(RoutingEnvironment, System.StringComparison.InvariantCultureIgnoreCase);
        }
        public IReadOnlyDictionary<string, string> Routes
        {
            get => GetSanitizedRoutes(_routes);
            set => _routes = value;
        }

        /// <summary>
        /// Drops blank keys and keys starting with "disabled" in any case, and maps null values to
        /// empty strings: {"disabledApi":"x","Api":null} yields {"Api":""}. Keys that are equal
        /// apart from case make ToDictionary throw.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetSanitizedRoutes(IEnumerable<KeyValuePair<string, string>> routes)
        {
            var sanitizedRoutes = (routes ?? Enumerable.Empty<KeyValuePair<string, string>>())
                .Where(kv => !string.IsNullOrWhiteSpace(kv.Key))
                .Where(kv => !kv.Key.ToLower().StartsWith("disabled"))
                .Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value ?? string.Empty))
                .ToDictionary(kv => kv.Key, kv => kv.Value, System.StringComparer.InvariantCultureIgnoreCase);
            return sanitizedRoutes;
        }
        
        public IReadOnlyDictionary<string, string> CombineRoutes(params IEnumerable<KeyValuePair<string, string>>[] routeSets)
        {
            // The default comparer is case-sensitive, so "Api" and "api" from different sets stay
            // as separate entries.
            var combinedRoutes = new Dictionary<string, string>();
            adddValues(Routes);

            foreach (var routeSet in routeSets ?? Enumerable.Empty<IEnumerable<KeyValuePair<string, string>>>())
            {
                adddValues(GetSanitizedRoutes(routeSet));
            }

            return combinedRoutes;

            void adddValues(IEnumerable<KeyValuePair<string, string>> values)
            {
                foreach (var route in values)
                {
                    // The indexer overwrites, so later sets win on equal keys.
                    combinedRoutes[route.Key] = route.Value;
                }
            }
        }
    }
}
