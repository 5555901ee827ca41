// Stand-in for Doozy's GameEventMessage and SystemGameEvent (UI framework stand-in).
namespace Doozy.Engine
{
    public enum SystemGameEvent
    {
        Back
    }

    /// <summary>
    /// A named game event sent through Message; graph controllers move their active node on it.
    /// </summary>
    public class GameEventMessage : Message
    {
        public string EventName { get; }

        public bool IsSystemEvent { get; }

        public GameEventMessage(string eventName, bool isSystemEvent = false)
        {
            EventName = eventName;
            IsSystemEvent = isSystemEvent;
        }

        public static void SendEvent(string eventName)
        {
            Send(new GameEventMessage(eventName));
        }

        public static void SendEvent(SystemGameEvent systemEvent)
        {
            Send(new GameEventMessage(systemEvent.ToString(), true));
        }
    }
}
