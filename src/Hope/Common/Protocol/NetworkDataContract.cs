/*
 * Turns objects into parameter dictionaries and back, using the member layout that
 * NetworkMembers.Of caches per runtime type. Serialize copies each member's current value under
 * its Code without conversion; Deserialize hands off to NetworkDataFiller.Fill, which converts
 * each matching value with Convert and writes it through the member's setter. Convert recurses
 * into array, list and dictionary elements, and a nested Dictionary<byte, object> goes back
 * through Fill, so nested objects follow their own type's layout. Dictionary keys with no matching
 * member are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Fills an object from a parameter dictionary: each [NetworkDataMember] whose Code is a key gets
    /// that value. Numbers are widened or narrowed to the member's type, numbers become enums,
    /// lists and dictionaries are rebuilt with the member's element types, and a nested
    /// Dictionary&lt;byte, object&gt; fills a nested object. A value that cannot become the member's
    /// type throws InvalidCastException.
    /// </summary>
    public static class NetworkDataContract<T> where T : class
    {
        public static void Deserialize(Dictionary<byte, object> data, T target)
        {
            NetworkDataFiller.Fill(data, target);
        }

        /// <summary>
        /// The [NetworkDataMember] values of source, by their codes.
        /// </summary>
        public static Dictionary<byte, object> Serialize(T source)
        {
            var data = new Dictionary<byte, object>();
            foreach (var member in NetworkMembers.Of(source.GetType()).Members)
            {
                // Members run in Code order, so if two share a Code the later one's value wins; a
                // type without marks is written under its field indexes 0, 1, 2 and so on.
                data[member.Code] = member.Get(source);
            }

            return data;
        }
    }

    internal static class NetworkDataFiller
    {
        public static void Fill(Dictionary<byte, object> data, object target)
        {
            var layout = NetworkMembers.Of(target.GetType());
            // A type with no marked member is left untouched, so a nested object of such a type
            // keeps its constructor's values.
            if (!layout.Marked)
            {
                return;
            }

            foreach (var member in layout.Members)
            {
                if (data.TryGetValue(member.Code, out var value))
                {
                    try
                    {
                        member.Set(target, Convert(value, member.Type));
                    }
                    catch (InvalidCastException e)
                    {
                        // Only InvalidCastException is rewrapped, with type, member and key, and
                        // nested failures wrap again; an OverflowException from ChangeType, such
                        // as int 300 into a byte, passes through unwrapped.
                        throw new InvalidCastException(string.Format("{0}.{1} (key {2}): {3}",
                            target.GetType().Name, member.Name, member.Code, e.Message), e);
                    }
                }
            }
        }

        public static object Convert(object value, Type type)
        {
            if (value == null)
            {
                // null becomes the default for a non-nullable value type (0 for int) and stays
                // null otherwise.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            // An assignable value is returned as the same instance, so a list of the exact type
            // stays shared with the dictionary.
            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                return Convert(value, nullable);
            }

            if (type.IsEnum && (value is Enum || value.GetType().IsPrimitive))
            {
                // For example, byte 2 into an enum based on int becomes int 2, then that enum
                // value; a string is not handled here and ends at the throw below.
                return Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }

            if ((type.IsPrimitive || type == typeof(string) || type == typeof(decimal)) && value is IConvertible)
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            if (type.IsArray && value is IEnumerable arrayItems && !(value is string))
            {
                var elementType = type.GetElementType();
                var items = ConvertItems(arrayItems, elementType);
                var array = Array.CreateInstance(elementType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IEnumerable listItems && !(value is string))
            {
                return ConvertItems(listItems, type.GetGenericArguments()[0]);
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) && value is IDictionary pairs)
            {
                var arguments = type.GetGenericArguments();
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry pair in pairs)
                {
                    // Converted keys that collide, such as long 1 and int 1 both becoming byte 1,
                    // make Add throw ArgumentException.
                    dictionary.Add(Convert(pair.Key, arguments[0]), Convert(pair.Value, arguments[1]));
                }

                return dictionary;
            }

            if (value is Dictionary<byte, object> nested && !type.IsPrimitive && type != typeof(string) && !type.IsAbstract)
            {
                var instance = Activator.CreateInstance(type);
                Fill(nested, instance);
                return instance;
            }

            throw new InvalidCastException(string.Format("{0} cannot become {1}", value.GetType().Name, type.Name));
        }

        private static IList ConvertItems(IEnumerable items, Type elementType)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var item in items)
            {
                list.Add(Convert(item, elementType));
            }

            return list;
        }
    }
}
