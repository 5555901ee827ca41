// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (engine stand-in).
namespace UnityEngine.Networking
{
    /// <summary>
    /// The operation of a sent request; the request is already finished when it is made, so it is done at once.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            Complete();
        }

        public UnityWebRequest webRequest { get; }
    }
}
