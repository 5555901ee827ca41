using System.Collections.Generic;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Handles one kind of server event: Parameters holds the event's parameters and Invoke acts on
    /// them.
    /// </summary>
    public abstract class EventComponent
    {
        public Dictionary<byte, object> Parameters;

        public abstract void Invoke();
    }
}
