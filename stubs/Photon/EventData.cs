// Stand-in for the Photon client library's ExitGames.Client.Photon.EventData.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>An event the server pushed.</summary>
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>The parameter at the key, or null when absent.</summary>
        public object this[byte key]
        {
            get
            {
                Parameters.TryGetValue(key, out var value);
                return value;
            }
            set
            {
                Parameters[key] = value;
            }
        }

        public override string ToString()
        {
            return string.Format("Event {0}: {1}", Code, PhotonWire.Describe(Parameters));
        }
    }
}
