namespace Hope.Common.Protocol
{
    /// <summary>
    /// The announcement the web API serves at /announcement.
    /// </summary>
    public class AnnouncementObject
    {
        public string title;
        public string content;
    }
}
