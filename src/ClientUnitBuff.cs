/*
 * Groups one buff's type, remaining rounds, parent object and the effect objects spawned for it.
 */
using System.Collections.Generic;
using Hope.Common.Code;
using UnityEngine;

public class ClientUnitBuff
{
    public BattleBuffType BuffType;
    public byte Round;
    public GameObject Parent;
    public List<GameObject> BuffInstance = new List<GameObject>();
}
