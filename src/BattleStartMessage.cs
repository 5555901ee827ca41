/*
 * Builds a BattleStartMessage from a battle-start packet and sends it. Key 3 gives the camp,
 * optional key 8 gives the read-only flag, and key 6 gives the unit dictionaries, each
 * deserialized into a snapshot in list order.
 */
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;

public class BattleStartMessage : Doozy.Engine.Message
{
    static BattleStartMessage e = null;

    public BattleCamp Camp;
    public bool Readonly;
    public List<BattleClientUnitSnapshot> Snapshots;

    public static void Trigger(Dictionary<byte, object> dic)
    {
        e = new BattleStartMessage();
        e.Camp = (BattleCamp)dic[3];
        GameUtils.TryReadDic(dic, (byte)8, out bool isreleay);
        e.Readonly = isreleay;


        e.Snapshots = new List<BattleClientUnitSnapshot>();
        // Key 6 must be present and enumerable, and each element must be a Dictionary<byte,
        // object>, or the foreach cast throws.
        foreach (Dictionary<byte, object> d in (IList)dic[6])
        {
            var snapshot = new BattleClientUnitSnapshot();
            NetworkDataContract<BattleClientUnitSnapshot>.Deserialize(d, snapshot);
            e.Snapshots.Add(snapshot);
        }

        Send(e);
    }
}
