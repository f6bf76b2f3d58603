using System;
using System.Collections.Concurrent;

namespace Client.Core.Helpers
{
    /// <summary>
    /// App-wide service locator. Instances are kept by the type they are set under; a type that
    /// was never set is asked of the IServiceProvider set here (Mobile.Core's AppStartup hands
    /// over its provider), so the 013 services that Mobile.Core registers resolve through it.
    /// Get returns null for a type neither holds.
    /// </summary>
    public static class Services
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// With disposePrevious, an IDisposable instance that was set under the same type before
        /// is disposed once it has been replaced.
        /// </summary>
        public static void Set<T>(T service, bool disposePrevious = false)
        {
            object previous = null;
            services.AddOrUpdate(typeof(T), service, (type, old) =>
            {
                previous = old;
                return service;
            });

            if (disposePrevious && previous != null && !ReferenceEquals(previous, service))
            {
                (previous as IDisposable)?.Dispose();
            }
        }

        public static T Get<T>()
        {
            return Get(typeof(T)) is T service ? service : default(T);
        }

        public static object Get(Type type)
        {
            if (services.TryGetValue(type, out var service))
            {
                return service;
            }

            if (type != typeof(IServiceProvider) && services.TryGetValue(typeof(IServiceProvider), out var provider))
            {
                return ((IServiceProvider)provider).GetService(type);
            }

            return null;
        }

        public static bool TryGet<T>(out T service)
        {
            service = Get<T>();
            return service != null;
        }

        public static bool IsSet<T>()
        {
            return TryGet<T>(out _);
        }

        public static void Remove<T>()
        {
            services.TryRemove(typeof(T), out _);
        }
    }
}
