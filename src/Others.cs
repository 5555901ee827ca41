/*
 * Three Doozy messages, each sent by a static Trigger that builds a new instance from its
 * arguments. A hero-path-reached message carries no data, a worker start carries a name, and a
 * character-ready message carries an id, model type id, name and title. PathFindingViewModel hides
 * its view on the first of these.
 */
using Doozy.Engine;
using MongoDB.Bson;

public class HeroPathReachedEvent : Message
{
    static HeroPathReachedEvent e = null;

    public static void Trigger()
    {
        e = new HeroPathReachedEvent();
        Send(e);
    }
}

public class WorkerStartMessage : Message
{
    static WorkerStartMessage e = null;

    public string Name;

    public static void Trigger(string name)
    {
        e = new WorkerStartMessage();

        e.Name = name;
        Send(e);
    }
}

public class CharacterReadyMEssage : Doozy.Engine.Message
{
  static CharacterReadyMEssage e = null;

    public ObjectId Id;
    public byte ModelTypeId;

    public string Name;
    public string Title;

    public static void Trigger(ObjectId id, byte modelTypeId, string name, string title)
    {
        e = new CharacterReadyMEssage();

        e.Id = id;
        e.ModelTypeId = modelTypeId;
        e.Name = name;
        e.Title = title;
        Send(e);
    }
}
