// Stand-in for the Photon client library's ExitGames.Client.Photon.OperationResponse.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>The server's answer to one operation.</summary>
    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>The parameter at the key, or null when absent.</summary>
        public object this[byte parameterCode]
        {
            get
            {
                Parameters.TryGetValue(parameterCode, out var value);
                return value;
            }
            set
            {
                Parameters[parameterCode] = value;
            }
        }

        public override string ToString()
        {
            return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}). Parameters: {3}",
                OperationCode, ReturnCode, DebugMessage, PhotonWire.Describe(Parameters));
        }
    }
}
