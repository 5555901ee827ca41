/*
 * Builds each type's member layout once and caches it, so every later Of call for that type
 * returns the same instance with its reflection-based Get and Set delegates. Marked members are
 * gathered from public instance properties and fields alike and sorted by Code; only when nothing
 * is marked does the layout fall back to numbering fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// The members of a type that go over the network: the ones marked [NetworkDataMember] in Code
    /// order, or, when none is marked, all public instance fields in declaration order.
    /// </summary>
    internal sealed class NetworkMembers
    {
        public sealed class Member
        {
            public string Name;
            public byte Code;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        /// <summary>
        /// GetOrAdd may run Build more than once for a type under contention, but only one result
        /// is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, NetworkMembers> cache = new ConcurrentDictionary<Type, NetworkMembers>();

        /// <summary>
        /// True when the members come from [NetworkDataMember] marks, so each has a Code.
        /// </summary>
        public bool Marked { get; private set; }

        public IReadOnlyList<Member> Members { get; private set; }

        public static NetworkMembers Of(Type type)
        {
            return cache.GetOrAdd(type, Build);
        }

        private static NetworkMembers Build(Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var marked = new List<Member>();
            foreach (var property in type.GetProperties(flags))
            {
                var mark = property.GetCustomAttribute<NetworkDataMemberAttribute>(true);
                // Skips indexers and properties lacking a getter or setter; a marked readonly
                // field below is skipped the same way.
                if (mark != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    marked.Add(new Member
                    {
                        Name = property.Name,
                        Code = mark.Code,
                        Type = property.PropertyType,
                        Get = property.GetValue,
                        Set = property.SetValue
                    });
                }
            }

            foreach (var field in type.GetFields(flags))
            {
                var mark = field.GetCustomAttribute<NetworkDataMemberAttribute>(true);
                if (mark != null && !field.IsInitOnly)
                {
                    marked.Add(new Member { Name = field.Name, Code = mark.Code, Type = field.FieldType, Get = field.GetValue, Set = field.SetValue });
                }
            }

            if (marked.Count > 0)
            {
                // OrderBy is stable and properties were added first, so on equal Codes a property
                // comes before a field.
                return new NetworkMembers { Marked = true, Members = marked.OrderBy(m => m.Code).ToList() };
            }

            // Constants and readonly fields are left out and the rest numbered from 0; the byte
            // cast wraps, so a 257th field would reuse code 0.
            var fields = type.GetFields(flags)
                .Where(f => !f.IsInitOnly && !f.IsLiteral)
                .OrderBy(f => f.MetadataToken)
                .Select((f, i) => new Member { Name = f.Name, Code = (byte)i, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue })
                .ToList();
            return new NetworkMembers { Marked = false, Members = fields };
        }
    }
}
