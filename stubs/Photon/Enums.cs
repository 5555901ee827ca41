// Stand-in for the Photon client library's ExitGames.Client.Photon enums (StatusCode, DebugLevel, ConnectionProtocol).
namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Status changes the peer reports through IPhotonPeerListener.OnStatusChanged. The stand-in
    /// raises Connect, Disconnect, DisconnectByServerLogic and ExceptionOnConnect; the rest are named
    /// because the game's switches list them.
    /// </summary>
    public enum StatusCode
    {
        SecurityExceptionOnConnect = 1022,
        ExceptionOnConnect = 1023,
        Connect = 1024,
        Disconnect = 1025,
        Exception = 1026,
        QueueOutgoingReliableWarning = 1027,
        QueueOutgoingUnreliableWarning = 1029,
        SendError = 1030,
        QueueOutgoingAcksWarning = 1031,
        QueueIncomingReliableWarning = 1033,
        QueueIncomingUnreliableWarning = 1035,
        QueueSentWarning = 1037,
        ExceptionOnReceive = 1039,
        TimeoutDisconnect = 1040,
        DisconnectByServerTimeout = 1041,
        DisconnectByServerUserLimit = 1042,
        DisconnectByServerLogic = 1043,
        DisconnectByServerReasonUnknown = 1044,
        EncryptionEstablished = 1048,
        EncryptionFailedToEstablish = 1049
    }

    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }

    /// <summary>The stand-in always talks TCP to the game-server stand-in; the value is kept only.</summary>
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1
    }
}
