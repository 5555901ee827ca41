/*
 * Defines four Doozy messages for local table data: a full list, an added item, a deleted id and
 * an updated item, each tagged with its TableTypeCode. Each static Trigger wraps its arguments in
 * a new message and sends it at once. Listeners filter on EntityType and cast the payload
 * themselves, as PlayerHudViewModel does for Player updates. The static field only holds the last
 * instance sent.
 */
using System.Collections;
using Doozy.Engine;
using Hope.Common.Code;

public class DBListEvent : Message
{
    static DBListEvent e = null;
    public TableTypeCode EntityType;
    public IList ItemList;

    public static void Trigger(TableTypeCode entityTypeCode, IList itemlist)
    {
        e = new DBListEvent
        {
            EntityType = entityTypeCode,
            ItemList = itemlist
        };
        Send(e);
    }
}

public class DBAddEvent : Message
{
    static DBAddEvent e = null;
    public TableTypeCode EntityType;
    public object Item;

    public static void Trigger(TableTypeCode entityTypeCode, object item)
    {
        e = new DBAddEvent
        {
            EntityType = entityTypeCode,
            Item = item
        };
        Send(e);
    }
}

public class DBDeleteEvent : Message
{
    static DBDeleteEvent e = null;
    public TableTypeCode EntityType;
    /// <summary>
    /// Id is typed object, so listeners must cast it to the key type of that table.
    /// </summary>
    public object Id;

    public static void Trigger(TableTypeCode entityTypeCode, object id)
    {
        e = new DBDeleteEvent
        {
            EntityType = entityTypeCode,
            Id = id
        };
        Send(e);
    }
}

public class DBUpdateEvent : Message
{
    static DBUpdateEvent e = null;
    public TableTypeCode EntityType;
    public object Item;

    public static void Trigger(TableTypeCode entityTypeCode, object item)
    {
        e = new DBUpdateEvent
        {
            EntityType = entityTypeCode,
            Item = item
        };
        Send(e);
    }
}
