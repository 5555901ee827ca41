namespace Hope.Common.Protocol
{
    /// <summary>
    /// A user signed in through WeChat, as the web API returns it.
    /// </summary>
    public class WechatObject
    {
        public int user_id;
        public string nickname;
        public string headimgurl;
    }
}
