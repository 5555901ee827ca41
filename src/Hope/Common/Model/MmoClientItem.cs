using Hope.Common.Code;
using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// What a client knows of one map object (a player, a team member, a computer character).
    /// Sent as custom type ClientItem through FastSerializer; the codes fix the wire order.
    /// </summary>
    public class MmoClientItem
    {
        [NetworkDataMember(Code = 1)] public ObjectId Id { get; set; }

        [NetworkDataMember(Code = 2)] public string Name { get; set; }

        [NetworkDataMember(Code = 3)] public string Title { get; set; }

        /// <summary>
        /// Id of the ModelObject row that draws it.
        /// </summary>
        [NetworkDataMember(Code = 4)] public int ModelTypeId { get; set; }

        [NetworkDataMember(Code = 5)] public MmoTypeCode MmoType { get; set; }

        [NetworkDataMember(Code = 6)] public bool IsTeamLeader { get; set; }

        [NetworkDataMember(Code = 7)] public bool IsInBattle { get; set; }

        [NetworkDataMember(Code = 8)] public byte Star { get; set; }
    }
}
