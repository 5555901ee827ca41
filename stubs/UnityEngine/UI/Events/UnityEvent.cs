// Stand-in for Unity's UnityEngine.Events.UnityEvent and UnityAction (engine stand-in).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// A list of listeners called in the order they were added.
    /// </summary>
    public class UnityEvent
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
            // A snapshot lets a listener add or remove listeners while it runs.
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}
