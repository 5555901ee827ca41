// Stand-in for Unity's script type lookup (engine stand-in): finds a type by full name, else by unique short name, in every loaded assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine.CoreInternal
{
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();
        private static bool s_ProbedBaseDirectory;

        // A short name only counts types that derive from baseType (when given), so "Image" finds the component.
        internal static Type Find(string name, Type baseType = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string cacheKey = baseType == null ? name : name + "|" + baseType.FullName;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(cacheKey, out Type cached))
                {
                    return cached;
                }
                Type found = Search(name, baseType);
                if (found == null && !s_ProbedBaseDirectory)
                {
                    s_ProbedBaseDirectory = true;
                    LoadBaseDirectoryAssemblies();
                    found = Search(name, baseType);
                }
                if (found != null)
                {
                    s_Cache[cacheKey] = found;
                }
                return found;
            }
        }

        private static bool IsFrameworkAssembly(Assembly asm)
        {
            string n = asm.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft.", StringComparison.Ordinal)
                || n.StartsWith("Newtonsoft.", StringComparison.Ordinal) || n.StartsWith("MongoDB.", StringComparison.Ordinal) || n.StartsWith("xunit", StringComparison.Ordinal);
        }

        private static Type Search(string name, Type baseType)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in assemblies)
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            List<Type> matches = new List<Type>();
            foreach (Assembly asm in assemblies)
            {
                if (asm.IsDynamic || IsFrameworkAssembly(asm))
                {
                    continue;
                }
                foreach (Type t in SafeTypes(asm))
                {
                    if (baseType != null && !baseType.IsAssignableFrom(t))
                    {
                        continue;
                    }
                    if (t.Name == name || (t.FullName != null && t.FullName.Replace('+', '.') == name))
                    {
                        matches.Add(t);
                    }
                }
            }
            if (matches.Count == 1)
            {
                return matches[0];
            }
            if (matches.Count > 1)
            {
                // Prefer the game's own type, then a Unity type, when a short name is shared.
                Type game = matches.Find(t => t.Assembly.GetName().Name == "Game");
                if (game != null && matches.FindAll(t => t.Assembly.GetName().Name == "Game").Count == 1)
                {
                    return game;
                }
                Debug.LogError("Type name '" + name + "' is ambiguous: " + string.Join(", ", matches.ConvertAll(t => t.FullName)));
            }
            return null;
        }

        private static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }

        // The game's assembly may not be loaded yet when a scene is first read (nothing has touched it).
        private static void LoadBaseDirectoryAssemblies()
        {
            HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                loaded.Add(asm.GetName().Name);
            }
            string dir = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(dir, "*.dll"))
            {
                string simple = Path.GetFileNameWithoutExtension(file);
                if (loaded.Contains(simple) || simple.StartsWith("System.", StringComparison.Ordinal) || simple.StartsWith("Microsoft.", StringComparison.Ordinal))
                {
                    continue;
                }
                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
