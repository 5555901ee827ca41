// Stand-in for the game's servers: finds the game's own code enums (OperationCode, EventCode, ...) by reflection, since the stand-ins cannot reference the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GameServer
{
    /// <summary>
    /// Looks up the game's enums (Hope.Common.Code.OperationCode, OperationEventCode, EventCode,
    /// SubEventCode, ParameterCode, ReturnCode/ErrorCodes, ...) by type name among the loaded
    /// assemblies (loading the entry assembly's references once if needed), and turns member names
    /// into the enum's underlying integral value, boxed as that type.
    /// </summary>
    public static class GameCodes
    {
        private static readonly object cacheLock = new object();
        private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        private static bool referencesLoaded;

        /// <summary>The type (enum or class) with this name; Hope.Common.Code first, then other Hope.* namespaces. Null when absent.</summary>
        public static Type FindType(string name)
        {
            lock (cacheLock)
            {
                if (cache.TryGetValue(name, out var cached))
                {
                    return cached;
                }

                var found = Search(name);
                if (found == null && !referencesLoaded)
                {
                    referencesLoaded = true;
                    LoadReferences();
                    found = Search(name);
                }

                if (found != null)
                {
                    cache[name] = found;
                }
                return found;
            }
        }

        private static Type Search(string name)
        {
            var candidates = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                candidates.AddRange(types.Where(t => t.Name == name || t.FullName == name));
            }

            return candidates
                .OrderBy(t => t.Namespace == "Hope.Common.Code" ? 0 : (t.Namespace ?? string.Empty).StartsWith("Hope.", StringComparison.Ordinal) ? 1 : t.IsEnum ? 2 : 3)
                .FirstOrDefault();
        }

        private static void LoadReferences()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry == null)
            {
                return;
            }

            foreach (var reference in entry.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (Exception)
                {
                    // Not loadable here; skip.
                }
            }
        }

        /// <summary>
        /// The value of a member of the named enum (or a constant field of the named class), or a
        /// plain number, boxed as the enum's underlying type. False when the type or member is unknown.
        /// </summary>
        public static bool TryValue(string typeName, string member, out object value)
        {
            value = null;
            var type = FindType(typeName);
            if (type == null || member == null)
            {
                return false;
            }

            member = member.Trim();
            if (type.IsEnum)
            {
                var underlying = Enum.GetUnderlyingType(type);
                if (long.TryParse(member, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    value = Convert.ChangeType(number, underlying, CultureInfo.InvariantCulture);
                    return true;
                }

                if (!Enum.GetNames(type).Contains(member))
                {
                    return false;
                }
                value = Convert.ChangeType(Enum.Parse(type, member), underlying, CultureInfo.InvariantCulture);
                return true;
            }

            var field = type.GetField(member, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return false;
            }
            value = field.IsLiteral ? field.GetRawConstantValue() : field.GetValue(null);
            if (value != null && value.GetType().IsEnum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            return value != null;
        }

        /// <summary>Like TryValue, trying each type name in turn; throws ArgumentException naming what was missing.</summary>
        public static object Value(string member, params string[] typeNames)
        {
            foreach (var typeName in typeNames)
            {
                if (TryValue(typeName, member, out var value))
                {
                    return value;
                }
            }

            if (long.TryParse(member, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                return number;
            }

            throw new ArgumentException("unknown code '" + member + "' (looked in " + string.Join(", ", typeNames) + ")");
        }

        /// <summary>The member name of the named enum for a value, or null.</summary>
        public static string NameOf(string enumName, long value)
        {
            var type = FindType(enumName);
            if (type == null || !type.IsEnum)
            {
                return null;
            }

            foreach (var member in Enum.GetValues(type))
            {
                if (Convert.ToInt64(member, CultureInfo.InvariantCulture) == value)
                {
                    return member.ToString();
                }
            }
            return null;
        }
    }
}
