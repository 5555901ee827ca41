using System;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// The player's membership of a faction, as the faction info replies send it. Role and
    /// contribution have the codes of a member list row.
    /// </summary>
    public class FactionMemberEntity
    {
        [NetworkDataMember(Code = 1)] public ObjectId FactionId { get; set; }
        [NetworkDataMember(Code = 2)] public FactionRoleType Role { get; set; }
        [NetworkDataMember(Code = 3)] public DateTime CreatedAt { get; set; }
        [NetworkDataMember(Code = 5)] public int Contribution { get; set; }
    }
}
