namespace Hope.Common.Protocol
{
    /// <summary>
    /// The signed-in user as the web API returns it at /userwechat.
    /// </summary>
    public class DiscuzUser
    {
        public string username;
        public string avatarUrl;
        public bool game_manager;
    }
}
