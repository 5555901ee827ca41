// Stand-in for the Photon client library's ExitGames.Client.Photon.TrafficStats.
using System.Threading;

namespace ExitGames.Client.Photon
{
    /// <summary>Counts of the messages a peer sent or received (while PhotonPeer.TrafficStatsEnabled).</summary>
    public class TrafficStats
    {
        private int reliableCommandCount;
        private int unreliableCommandCount;
        private int controlCommandCount;
        private long totalPacketBytes;

        /// <summary>Operations, responses and events sent reliably.</summary>
        public int ReliableCommandCount => Volatile.Read(ref reliableCommandCount);

        public int UnreliableCommandCount => Volatile.Read(ref unreliableCommandCount);

        /// <summary>Connect, acknowledgement and disconnect messages.</summary>
        public int ControlCommandCount => Volatile.Read(ref controlCommandCount);

        public long TotalPacketBytes => Interlocked.Read(ref totalPacketBytes);

        internal void CountReliable(int bytes)
        {
            Interlocked.Increment(ref reliableCommandCount);
            Interlocked.Add(ref totalPacketBytes, bytes);
        }

        internal void CountUnreliable(int bytes)
        {
            Interlocked.Increment(ref unreliableCommandCount);
            Interlocked.Add(ref totalPacketBytes, bytes);
        }

        internal void CountControl(int bytes)
        {
            Interlocked.Increment(ref controlCommandCount);
            Interlocked.Add(ref totalPacketBytes, bytes);
        }

        internal void Reset()
        {
            Volatile.Write(ref reliableCommandCount, 0);
            Volatile.Write(ref unreliableCommandCount, 0);
            Volatile.Write(ref controlCommandCount, 0);
            Interlocked.Exchange(ref totalPacketBytes, 0);
        }

        public override string ToString()
        {
            return string.Format("Reliable: {0} Unreliable: {1} Control: {2} Bytes: {3}",
                ReliableCommandCount, UnreliableCommandCount, ControlCommandCount, TotalPacketBytes);
        }
    }
}
