/*
 * Normalizes DateTime values across an object graph to UTC in place, so values that came back from
 * JSON conversion carry the Utc kind. SetAsUtc decides for each value: Unspecified values are only
 * relabelled, Local values are shifted to UTC, and Utc values pass through unchanged.
 * SetDatesAsUtc walks the public properties that ReflectionCache returns for a type. It rewrites
 * DateTime and DateTime? properties and recurses into dictionaries, generic collections, arrays
 * and nested objects whose types are not framework types. The same object comes back, with its
 * properties changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.Contracts.Converters.Template
{
    public static class Extensions
    {
        /// <summary>
        /// Unspecified values keep their clock reading and gain the Utc kind, while Local values
        /// are converted using the machine's time zone. For example, 10:00 Unspecified becomes
        /// 10:00 Utc, but 10:00 Local on a UTC+2 machine becomes 08:00 Utc.
        /// </summary>
        public static DateTime SetAsUtc(this DateTime dateTime)
        {
            switch (dateTime.Kind)
            {
                case DateTimeKind.Unspecified:
                    return dateTime.SpecifyAsUtcKind();
                case DateTimeKind.Local:
                    return dateTime.ToUniversalTime();
                default:
                    return dateTime;
            }
        }

        public static DateTime? SetAsUtc(this DateTime? dateTime)
        {
            // A null input stays null rather than becoming a default date.
            if (dateTime == null) return null;
            return dateTime.Value.SetAsUtc();
        }

        /// <summary>
        /// Only the Kind flag changes; the ticks, and so the shown time, stay the same.
        /// </summary>
        public static DateTime SpecifyAsUtcKind(this DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        /// <summary>
        /// Will update all datetimes that are non-usc to be returned as UTC values
        /// </summary>
        /// <typeparam name="T">Type to convert</typeparam>
        /// <param name="obj">Object to convert</param>
        /// <param name="objectType">Type of object</param>
        /// <returns>Object</returns>
        public static T SetDatesAsUtc<T>(this T obj, Type objectType = null) where T : class
        {
            if (obj == null) return null;

            // Use the generic type, if no object type is passed
            var type = objectType ?? typeof(T);

            // A collection passed in directly has no DateTime properties of its own, so it is
            // wrapped in an anonymous object whose single property holds it; the loop below then
            // handles it through its collection branches.
            if (type.GetInterfaces().Contains(typeof(IEnumerable)))
            {
                return new {Prop = obj}.SetDatesAsUtc().Prop;
            }

            // Properties are read and cached per declared type.
            var propertyInfos = ReflectionCache.GetProperties(obj, type);

            // Each property goes to the first branch that matches: DateTime, DateTime?,
            // dictionary, generic collection, array, then any other non-framework class;
            // properties matching none, such as int, are left alone.
            foreach (var propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType == typeof(DateTime))
                {
                    // Read-only DateTime properties are skipped, since the converted value could
                    // not be set back.
                    if (propertyInfo.CanWrite)
                    {
                        var value = (DateTime)propertyInfo.GetValue(obj);
                        propertyInfo.SetValue(obj, value.SetAsUtc());
                    }
                }
                else if (propertyInfo.PropertyType == typeof(DateTime?))
                {
                    if (propertyInfo.CanWrite)
                    {
                        var value = (DateTime?)propertyInfo.GetValue(obj);
                        propertyInfo.SetValue(obj, value.SetAsUtc());
                    }
                }
                else if (propertyInfo.PropertyType.Name == "IDictionary`2" || propertyInfo.PropertyType.Name == "Dictionary`2")
                {
                    // The branch matched on the type's name, so only IDictionary<,> and
                    // Dictionary<,> come here; the value type, generic argument 1, decides how
                    // entries are handled, and keys are never changed.
                    var propType = propertyInfo.PropertyType.GenericTypeArguments[1];

                    var isDateTime = propType == typeof(DateTime);
                    var isNullableDateTime = propType == typeof(DateTime?);
                    // Framework classes, strings among them, are not walked.
                    var isClass = propType.IsClass && !propType.FullName.StartsWith("System.");

                    if (isDateTime || isNullableDateTime || isClass) // Do not treat System classes
                    {
                        var dictionary = (IDictionary)propertyInfo.GetValue(obj);

                        if (dictionary != null)
                        {
                            foreach (var key in dictionary.Keys.Cast<object>().ToList())
                            {
                                // Keys are copied first, so the indexer writes below do not
                                // disturb the enumeration.
                                dictionary[key] = isDateTime
                                    ? ((DateTime)dictionary[key]).SetAsUtc()
                                    : (isNullableDateTime
                                        ? ((DateTime?)dictionary[key]).SetAsUtc()
                                        : SetDatesAsUtc(dictionary[key], propType));
                            }
                        }
                    }
                }
                else if (propertyInfo.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)) && propertyInfo.PropertyType.GenericTypeArguments.Any())
                {
                    // A property such as List<Item> lands here, with argument 0 as the element
                    // type; arrays and string implement IEnumerable but have no generic type
                    // arguments, so they skip this branch.
                    var propType = propertyInfo.PropertyType.GenericTypeArguments[0];

                    var isDateTime = propType == typeof(DateTime);
                    var isNullableDateTime = propType == typeof(DateTime?);
                    var isClass = propType.IsClass && !propType.FullName.StartsWith("System.");

                    if (isDateTime || isNullableDateTime || isClass)
                    {
                        var enumerable = (IEnumerable)propertyInfo.GetValue(obj);

                        if (enumerable != null)
                        {
                            if (isDateTime && propertyInfo.CanWrite)
                            {
                                // DateTime elements are value types and cannot be changed through
                                // the enumeration, so a new List of converted values replaces the
                                // whole property value; the property's type must therefore accept
                                // a List<DateTime>.
                                var dateTimeList = new List<DateTime>();

                                foreach (DateTime dateTime in enumerable)
                                {
                                    dateTimeList.Add(dateTime.SetAsUtc());
                                }

                                propertyInfo.SetValue(obj, dateTimeList);
                            }
                            else if (isNullableDateTime && propertyInfo.CanWrite)
                            {
                                // Same as the DateTime case for nullable elements; null entries
                                // stay null.
                                var dateTimeList = new List<DateTime?>();

                                foreach (DateTime? dateTime in enumerable)
                                {
                                    dateTimeList.Add(dateTime.SetAsUtc());
                                }

                                propertyInfo.SetValue(obj, dateTimeList);
                            }
                            else if (isClass) // CanWrite not needed for reference types
                            {
                                // Class elements are changed in place by recursing with the
                                // declared element type; null items are skipped.
                                foreach (var item in enumerable)
                                {
                                    if (item == null) continue;
                                    SetDatesAsUtc(item, propType);
                                }
                            }
                        }
                    }
                }
                else if (propertyInfo.PropertyType.IsArray)
                {
                    // For an array the element type comes from GetElementType, for example
                    // DateTime for DateTime[].
                    var propType = propertyInfo.PropertyType.GetElementType();

                    var isDateTime = propType == typeof(DateTime);
                    var isNullableDateTime = propType == typeof(DateTime?);
                    var isClass = propType.IsClass && !propType.FullName.StartsWith("System.");

                    if (isDateTime || isNullableDateTime || isClass)
                    {
                        var array = (Array)propertyInfo.GetValue(obj);

                        if (array != null)
                        {
                            if (isDateTime && propertyInfo.CanWrite)
                            {
                                // A fresh array of the same length is built from the converted
                                // values and set back, replacing the original array instance.
                                var dateTimeList = new List<DateTime>();

                                foreach (DateTime dateTime in array)
                                {
                                    dateTimeList.Add(dateTime.SetAsUtc());
                                }

                                propertyInfo.SetValue(obj, dateTimeList.ToArray());
                            }
                            else if (isNullableDateTime && propertyInfo.CanWrite)
                            {
                                var dateTimeList = new List<DateTime?>();

                                foreach (DateTime? dateTime in array)
                                {
                                    dateTimeList.Add(dateTime.SetAsUtc());
                                }

                                propertyInfo.SetValue(obj, dateTimeList.ToArray());
                            }
                            else if (isClass) // CanWrite not needed for reference types
                            {
                                foreach (var item in array)
                                {
                                    if (item == null) continue;
                                    SetDatesAsUtc(item, propType);
                                }
                            }
                        }
                    }
                }
                else if (propertyInfo.PropertyType.IsClass && !propertyInfo.PropertyType.Assembly.FullName.StartsWith("System.")) 
                {
                    // Any other class property outside framework assemblies is walked recursively
                    // with its declared type, and a null value is skipped.
                    var value = propertyInfo.GetValue(obj);

                    if (value == null) continue;
                    SetDatesAsUtc(value, propertyInfo.PropertyType);
                }
            }

            // The same instance that was passed in is returned, now with converted dates.
            return obj;
        }
    }
}
