// Stand-in for the Photon client library's ExitGames.Client.Photon.IPhotonPeerListener.
namespace ExitGames.Client.Photon
{
    /// <summary>Callbacks of a PhotonPeer; all of them run inside PhotonPeer.Service (or on the thread calling OpCustom for DebugReturn).</summary>
    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);
    }
}
