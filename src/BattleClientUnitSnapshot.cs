/*
 * Carries one unit's state in network form; each property is tagged with a numeric
 * NetworkDataMember code. The codes are not in declaration order (Buffs is 15, Message 8, Star
 * 16), so fields are identified by code rather than position.
 */
using System.Collections.Generic;
using Hope.Common.Model;
using Hope.Common.Protocol;

public class BattleClientUnitSnapshot
{
    [NetworkDataMember(Code = 1)] public BattleUnitId Id { get; set; }
    
    [NetworkDataMember(Code = 2)] public string Name { get; set; }

    [NetworkDataMember(Code = 3)] public int ModelTypeId { get; set; }
    
    [NetworkDataMember(Code = 4)] public int Hp { get; set; }
    [NetworkDataMember(Code = 5)] public int HpMax { get; set; }
    [NetworkDataMember(Code = 6)] public int Mp { get; set; }
    [NetworkDataMember(Code = 7)] public int MpMax { get; set; }
    /// <summary>
    /// BattleClientUnit1 reads the keys of this map as BattleBuffType values.
    /// </summary>
    [NetworkDataMember(Code =15)] public Dictionary<byte, byte> Buffs { get; set; }

    [NetworkDataMember(Code = 8)] public string Message { get; set; }

    [NetworkDataMember(Code = 16)] public byte Star { get; set; }
}
