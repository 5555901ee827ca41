// Stand-in for Unity's script message dispatch (engine stand-in): finds Awake/Start/Update... by name via reflection, cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.CoreInternal
{
    internal static class MessageInvoker
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The parameterless method of that name, private ones and those of base classes included (null if none).
        private static MethodInfo Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (!s_Cache.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
                {
                    byName = new Dictionary<string, MethodInfo>();
                    s_Cache[type] = byName;
                }
                if (byName.TryGetValue(name, out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(Flags))
                    {
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == 0)
                        {
                            found = mi;
                            break;
                        }
                    }
                }
                byName[name] = found;
                return found;
            }
        }

        // Calls a message; a returned IEnumerator runs as a coroutine. Exceptions are logged and do not propagate.
        internal static void Call(Object target, string name)
        {
            MethodInfo mi = Find(target.GetType(), name);
            if (mi == null)
            {
                return;
            }
            try
            {
                object result = mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    CoroutineScheduler.Start(mb, routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }
    }
}
