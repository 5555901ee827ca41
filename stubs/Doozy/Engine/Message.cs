// Stand-in for Doozy's Doozy.Engine.Message typed message bus (UI framework stand-in).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Doozy.Engine
{
    /// <summary>
    /// Base of every message. Listeners are kept per message type; Send calls, in the order they
    /// were added, the listeners of the message's own type.
    /// </summary>
    public class Message
    {
        private static readonly Dictionary<Type, List<Delegate>> s_Listeners = new Dictionary<Type, List<Delegate>>();

        static Message()
        {
            // The frame driver's Reset (between tests) drops every listener.
            UnityEngine.FrameDriver.Resetting += () => s_Listeners.Clear();
        }

        public static void AddListener<T>(Action<T> callback) where T : Message
        {
            if (callback == null)
            {
                return;
            }

            if (!s_Listeners.TryGetValue(typeof(T), out var list))
            {
                list = new List<Delegate>();
                s_Listeners.Add(typeof(T), list);
            }
            list.Add(callback);
        }

        public static void RemoveListener<T>(Action<T> callback) where T : Message
        {
            if (callback != null && s_Listeners.TryGetValue(typeof(T), out var list))
            {
                list.Remove(callback);
            }
        }

        public static void Send<T>(T message) where T : Message
        {
            if (message == null)
            {
                return;
            }

            if (!s_Listeners.TryGetValue(message.GetType(), out var list))
            {
                return;
            }

            // A snapshot lets a listener add or remove listeners while the message is delivered.
            foreach (var callback in list.ToArray())
            {
                if (callback is Action<T> typed)
                {
                    typed(message);
                    continue;
                }

                try
                {
                    callback.DynamicInvoke(message);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
