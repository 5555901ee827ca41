namespace Components.Events
{
    /// <summary>
    /// A message sent to a friend, as 视图_好友.AddMessageEvent takes it.
    /// </summary>
    public class SendFriendMessage
    {
    }
}
