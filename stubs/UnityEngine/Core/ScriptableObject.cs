// Stand-in for Unity's UnityEngine.ScriptableObject (engine stand-in).
using System;
using UnityEngine.CoreInternal;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateUninitialized(type);
            Awaken(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // Builds the instance without messages (the loader fills fields first, then calls Awaken).
        internal static ScriptableObject CreateUninitialized(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }

        internal static void Awaken(ScriptableObject so)
        {
            MessageInvoker.Call(so, "Awake");
            MessageInvoker.Call(so, "OnEnable");
        }
    }
}
