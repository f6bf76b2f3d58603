using System;
using System.Collections.Concurrent;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Holds, per platform-neutral base type T, the platform type that EncapsulatedSingleton and
    /// EncapsulatedFactory create. Each front end registers its own types at start-up.
    /// </summary>
    public static class EncapsulatedRegistry<T> where T : class
    {
        public static void RegisterCreateInstanceType(Type type)
        {
            // Interfaces count as abstract, so only a concrete class assignable to T is accepted.
            if (type == null || !typeof(T).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException($"{type?.FullName} is not a concrete {typeof(T).FullName}", nameof(type));
            }

            // Registering again for the same T replaces the earlier type. All T share this one
            // dictionary, keyed by typeof(T).
            EncapsulatedRegistry.CreateInstanceTypes[typeof(T)] = type;
        }

        /// <summary>
        /// Null until a type is registered for T.
        /// </summary>
        public static Type CreateInstanceType => EncapsulatedRegistry.GetCreateInstanceType(typeof(T));
    }

    internal static class EncapsulatedRegistry
    {
        internal static readonly ConcurrentDictionary<Type, Type> CreateInstanceTypes = new ConcurrentDictionary<Type, Type>();

        internal static Type GetCreateInstanceType(Type baseType)
        {
            return CreateInstanceTypes.TryGetValue(baseType, out var type) ? type : null;
        }

        internal static object CreateInstance(Type baseType, params object[] args)
        {
            var type = GetCreateInstanceType(baseType)
                ?? throw new InvalidOperationException($"No type registered for {baseType.FullName}; call EncapsulatedRegistry<{baseType.Name}>.RegisterCreateInstanceType first");

            // args must fit a constructor of the registered type, or Activator throws.
            return Activator.CreateInstance(type, args);
        }
    }
}
