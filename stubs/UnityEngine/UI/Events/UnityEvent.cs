// Stand-in for Unity's UnityEngine.Events.UnityEventBase, UnityEvent, UnityEvent<T0> and UnityAction (engine stand-in).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// A call wired to the event in the scene (Unity's inspector): a public method taking the
    /// event's arguments, by name, on the target or, for a GameObject, on its first component that has it.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object Target;
        public string MethodName;

        internal void Invoke(params object[] arguments)
        {
            var targets = Target is GameObject go ? (object[])go.GetComponents(typeof(Component)) : new object[] { Target };
            foreach (var target in targets)
            {
                var method = target?.GetType().GetMethod(MethodName, BindingFlags.Public | BindingFlags.Instance, Type.GetTypeArray(arguments));
                if (method != null)
                {
                    method.Invoke(target, arguments);
                    return;
                }
            }
            Debug.LogError("UnityEvent: no method " + MethodName + " on " + Target);
        }
    }

    /// <summary>
    /// The calls wired to an event in the scene, each given the event's arguments.
    /// </summary>
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistentCalls(params object[] arguments)
        {
            foreach (var call in m_PersistentCalls)
            {
                if (call.Target != null)
                {
                    call.Invoke(arguments);
                }
            }
        }
    }

    /// <summary>
    /// The calls wired in the scene, then the listeners, called in the order they were added.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null)
            {
                _listeners.Add(call);
            }
        }

        public void RemoveListener(UnityAction call)
        {
            _listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistentCalls();
            // A snapshot lets a listener add or remove listeners while it runs.
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>
    /// An event with one argument, which each call wired in the scene gets.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(arg0);
        }
    }
}
