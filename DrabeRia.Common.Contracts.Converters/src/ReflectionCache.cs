/*
 * Caches the public properties of each type in a thread-safe dictionary, so the reflection lookup
 * runs once per type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace DrabeRia.Common.Contracts.Converters.Template
{
    public static class ReflectionCache
    {
        private static ConcurrentDictionary<Type, IEnumerable<PropertyInfo>> PropertyCache { get; set; } = new ConcurrentDictionary<Type, IEnumerable<PropertyInfo>>();

        public static IEnumerable<PropertyInfo> GetProperties<T>(T obj, Type objectType = null) where T : class
        {
            // Use the generic type, if no object type is passed
            var type = objectType ?? typeof(T);

            IEnumerable<PropertyInfo> propertyInfos;

            // Two threads may both miss and read the properties; TryAdd keeps the first entry, and
            // each caller returns the list it read, which is equivalent.
            if (!PropertyCache.TryGetValue(type, out propertyInfos))
            {
                propertyInfos = type.GetProperties();
                PropertyCache.TryAdd(type, propertyInfos);
            }

            return propertyInfos;
        }
    }
}
