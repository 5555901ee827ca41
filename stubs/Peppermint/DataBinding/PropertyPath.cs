// Stand-in for Peppermint DataBinding's property-path resolution (data-binding stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// A parsed source path such as "ItemList[0].Name" or "Items.Count": member steps (public
    /// property or field) and index steps ([i] on a list, [key] on a dictionary or indexer).
    /// </summary>
    internal sealed class PropertyPath
    {
        internal struct Step
        {
            public bool IsIndex;
            public string Text;

            public override string ToString()
            {
                return IsIndex ? "[" + Text + "]" : Text;
            }
        }

        private static readonly Dictionary<(Type, string), MemberInfo> s_MemberCache = new Dictionary<(Type, string), MemberInfo>();

        public string Path { get; }
        public List<Step> Steps { get; } = new List<Step>();

        private PropertyPath(string path)
        {
            Path = path;
        }

        /// <summary>
        /// A null or empty path means the source itself. Throws ArgumentException on bad syntax.
        /// </summary>
        public static PropertyPath Parse(string path)
        {
            var result = new PropertyPath(path ?? "");
            if (string.IsNullOrWhiteSpace(path))
            {
                return result;
            }

            var name = new StringBuilder();
            bool lastWasIndex = false;
            int i = 0;
            while (i < path.Length)
            {
                char c = path[i];
                if (c == '.')
                {
                    if (!result.FlushMember(name) && !lastWasIndex)
                    {
                        throw new ArgumentException("Empty member in path \"" + path + "\"");
                    }
                    lastWasIndex = false;
                    i++;
                }
                else if (c == '[')
                {
                    result.FlushMember(name);
                    int end = path.IndexOf(']', i + 1);
                    if (end < 0)
                    {
                        throw new ArgumentException("Missing ']' in path \"" + path + "\"");
                    }
                    var key = path.Substring(i + 1, end - i - 1).Trim();
                    if (key.Length >= 2 && key[0] == '"' && key[key.Length - 1] == '"')
                    {
                        key = key.Substring(1, key.Length - 2);
                    }
                    result.Steps.Add(new Step { IsIndex = true, Text = key });
                    lastWasIndex = true;
                    i = end + 1;
                }
                else
                {
                    name.Append(c);
                    i++;
                }
            }

            if (!result.FlushMember(name) && !lastWasIndex)
            {
                throw new ArgumentException("Path \"" + path + "\" ends with '.'");
            }
            return result;
        }

        private bool FlushMember(StringBuilder name)
        {
            var text = name.ToString().Trim();
            name.Clear();
            if (text.Length == 0)
            {
                return false;
            }
            Steps.Add(new Step { IsIndex = false, Text = text });
            return true;
        }

        public override string ToString()
        {
            return Path;
        }

        /// <summary>
        /// Public instance property (without index parameters) or field, searched from the type
        /// up its base types; null if none.
        /// </summary>
        internal static MemberInfo FindMember(Type type, string name)
        {
            lock (s_MemberCache)
            {
                if (s_MemberCache.TryGetValue((type, name), out var cached))
                {
                    return cached;
                }

                MemberInfo found = null;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (var p in t.GetProperties(flags))
                    {
                        if (p.Name == name && p.GetIndexParameters().Length == 0)
                        {
                            found = p;
                            break;
                        }
                    }
                    if (found == null)
                    {
                        found = t.GetField(name, flags);
                    }
                }

                s_MemberCache[(type, name)] = found;
                return found;
            }
        }

        internal static MemberInfo GetMember(object holder, string name)
        {
            var member = FindMember(holder.GetType(), name);
            if (member == null)
            {
                throw new ArgumentException(holder.GetType().FullName + " has no public member \"" + name + "\"");
            }
            return member;
        }

        internal static Type MemberType(MemberInfo member)
        {
            return member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
        }

        internal static object GetMemberValue(object holder, MemberInfo member)
        {
            if (member is PropertyInfo p)
            {
                if (p.GetMethod == null || !p.GetMethod.IsPublic)
                {
                    throw new ArgumentException(holder.GetType().FullName + "." + p.Name + " cannot be read");
                }
                return p.GetValue(holder, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            return ((FieldInfo)member).GetValue(holder);
        }

        /// <summary>
        /// Converts value to the member's type and stores it. Throws ArgumentException when the
        /// member cannot be written.
        /// </summary>
        internal static void SetMemberValue(object holder, MemberInfo member, object value)
        {
            if (member is PropertyInfo p)
            {
                if (p.SetMethod == null || !p.SetMethod.IsPublic)
                {
                    throw new ArgumentException(holder.GetType().FullName + "." + p.Name + " cannot be written");
                }
                var converted = BindingUtility.ConvertValue(value, p.PropertyType);
                p.SetValue(holder, converted, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }

            var f = (FieldInfo)member;
            if (f.IsInitOnly)
            {
                throw new ArgumentException(holder.GetType().FullName + "." + f.Name + " cannot be written");
            }
            f.SetValue(holder, BindingUtility.ConvertValue(value, f.FieldType), BindingFlags.DoNotWrapExceptions, null, null);
        }

        /// <summary>
        /// Reads one step from a non-null holder. Returns false when an index or key is not
        /// there; throws ArgumentException for an unknown member or an unindexable holder.
        /// </summary>
        internal static bool TryGetStep(object holder, Step step, out object value)
        {
            value = null;
            if (!step.IsIndex)
            {
                value = GetMemberValue(holder, GetMember(holder, step.Text));
                return true;
            }

            if (holder is IList list)
            {
                int i = ParseIndex(step.Text);
                if (i < 0 || i >= list.Count)
                {
                    return false;
                }
                value = list[i];
                return true;
            }

            if (holder is IDictionary dict)
            {
                var key = BindingUtility.ConvertValue(step.Text, DictionaryKeyType(holder.GetType()));
                if (!dict.Contains(key))
                {
                    return false;
                }
                value = dict[key];
                return true;
            }

            var indexer = FindIndexer(holder.GetType(), step.Text);
            var arg = BindingUtility.ConvertValue(step.Text, indexer.GetIndexParameters()[0].ParameterType);
            try
            {
                value = indexer.GetValue(holder, new[] { arg });
                return true;
            }
            catch (TargetInvocationException e) when (e.InnerException is ArgumentOutOfRangeException || e.InnerException is KeyNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one step on a non-null holder, converting value to the element or member type.
        /// </summary>
        internal static void SetStep(object holder, Step step, object value)
        {
            if (!step.IsIndex)
            {
                SetMemberValue(holder, GetMember(holder, step.Text), value);
                return;
            }

            var indexer = holder is IList || holder is IDictionary ? null : FindIndexer(holder.GetType(), step.Text);
            if (indexer != null)
            {
                var parameterType = indexer.GetIndexParameters()[0].ParameterType;
                if (indexer.SetMethod == null || !indexer.SetMethod.IsPublic)
                {
                    throw new ArgumentException(holder.GetType().FullName + " indexer cannot be written");
                }
                indexer.SetValue(holder, BindingUtility.ConvertValue(value, indexer.PropertyType), BindingFlags.DoNotWrapExceptions,
                    null, new[] { BindingUtility.ConvertValue(step.Text, parameterType) }, null);
                return;
            }

            if (holder is IList list)
            {
                int i = ParseIndex(step.Text);
                if (i < 0 || i >= list.Count)
                {
                    throw new ArgumentException("Index " + i + " is out of range (count " + list.Count + ")");
                }
                list[i] = BindingUtility.ConvertValue(value, ElementType(holder.GetType()));
                return;
            }

            var dict = (IDictionary)holder;
            var types = DictionaryTypes(holder.GetType());
            dict[BindingUtility.ConvertValue(step.Text, types.Key)] = BindingUtility.ConvertValue(value, types.Value);
        }

        private static int ParseIndex(string text)
        {
            if (!int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int i))
            {
                throw new ArgumentException("List index \"" + text + "\" is not a number");
            }
            return i;
        }

        private static PropertyInfo FindIndexer(Type type, string text)
        {
            PropertyInfo any = null;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var parameters = p.GetIndexParameters();
                if (parameters.Length != 1)
                {
                    continue;
                }
                if (parameters[0].ParameterType == typeof(int) && int.TryParse(text, out _))
                {
                    return p;
                }
                any ??= p;
            }
            if (any == null)
            {
                throw new ArgumentException(type.FullName + " cannot be indexed");
            }
            return any;
        }

        private static Type ElementType(Type listType)
        {
            if (listType.IsArray)
            {
                return listType.GetElementType();
            }
            foreach (var i in listType.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private static Type DictionaryKeyType(Type dictType)
        {
            return DictionaryTypes(dictType).Key;
        }

        private static KeyValuePair<Type, Type> DictionaryTypes(Type dictType)
        {
            foreach (var i in dictType.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    var args = i.GetGenericArguments();
                    return new KeyValuePair<Type, Type>(args[0], args[1]);
                }
            }
            return new KeyValuePair<Type, Type>(typeof(object), typeof(object));
        }

        /// <summary>
        /// Resolves the whole path. Returns false when it runs through null or a missing index;
        /// throws ArgumentException for an unknown member.
        /// </summary>
        internal bool TryResolve(object source, out object value)
        {
            value = source;
            foreach (var step in Steps)
            {
                if (value == null)
                {
                    return false;
                }
                if (!TryGetStep(value, step, out value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
