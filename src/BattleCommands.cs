/*
 * Turns battle packets, each a dictionary keyed by byte codes, into typed Doozy messages and sends
 * them. Each class has a static Trigger that builds a new instance, casts the keys it needs into
 * fields, and then calls Send. The static field only keeps the last message built. Unit lists
 * arrive as lists of nested dictionaries, and each one is deserialized into a new
 * BattleClientUnitSnapshot in list order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using UnityEngine;

public class BattleEndMessage : Doozy.Engine.Message
{

    static BattleEndMessage e = null;


    public static void Trigger(Dictionary<byte, object> dic)
    {
        // The end message carries no data, so the dictionary is not read.
        e = new BattleEndMessage();
        Send(e);
    }
}

public class BattleRoundStageEvent : Doozy.Engine.Message
{
    public RoundStageTypeCode Stage;
    public short Round;
    public byte Timer;

    static BattleRoundStageEvent e = null;

    public static void Trigger(Dictionary<byte, object> dic)
    {
        e = new BattleRoundStageEvent();
        // Unboxing casts need key 1 to hold a short and key 3 to hold a byte. A missing key or a
        // value of another boxed type throws before anything is sent.
        e.Round = (short)dic[1];
        e.Stage =(RoundStageTypeCode)dic[2];
        e.Timer = (byte)dic[3];
        Send(e);
    }
}

public class BattleInputStageEvent : Doozy.Engine.Message
{
    public InputStageTypeCode Stage;

    static BattleInputStageEvent e = null;

    public static void Trigger(Dictionary<byte, object> dic)
    {
        e = new BattleInputStageEvent();
        e.Stage = (InputStageTypeCode)dic[1];

        Send(e);
    }
}

public class BattleUnitsEvent : Doozy.Engine.Message
{
    public List<BattleClientUnitSnapshot> Snapshots;
    public BattleCamp Camp;

    static BattleUnitsEvent e = null;

    public static void Trigger(Dictionary<byte, object> dic)
    {
        e = new BattleUnitsEvent();
        e.Camp = (BattleCamp)dic[1];

        e.Snapshots = new List<BattleClientUnitSnapshot>();
        foreach (Dictionary<byte, object> d in (IList)dic[2])
        {
            var snapshot = new BattleClientUnitSnapshot();
            NetworkDataContract<BattleClientUnitSnapshot>.Deserialize(d, snapshot);
            e.Snapshots.Add(snapshot);
        }

        Send(e);
    }
}

public class BattleVideoEvent : Doozy.Engine.Message
{
    static BattleVideoEvent e = null;
    public List<Dictionary<byte,object>> Video;

    public bool ReadOnlyVideo;

    public static void Trigger(Dictionary<byte, object> dic)
    {
        e = new BattleVideoEvent();
        e.Video = ((IList)dic[1]).Cast<Dictionary<byte, object>>().ToList();
        // Key 2 is optional. Without it, ReadOnlyVideo stays false.
        if (dic.ContainsKey(2))
            e.ReadOnlyVideo = (bool)dic[2];

        Send(e);
    }
}
