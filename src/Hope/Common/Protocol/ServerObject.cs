namespace Hope.Common.Protocol
{
    /// <summary>
    /// A game server as the web API lists it. A status of -1 hides it.
    /// </summary>
    public class ServerObject
    {
        public int id;
        public string name;

        /// <summary>
        /// Address the Photon peer connects to.
        /// </summary>
        public string url;

        public int status;
        public string category;
        public bool recommend;
    }
}
