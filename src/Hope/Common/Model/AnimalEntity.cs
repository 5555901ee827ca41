using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A companion (武将) the player owns, as the Animal table sends it.
    /// </summary>
    public class AnimalEntity
    {
        [NetworkDataMember(Code = 0)] public ObjectId Id { get; set; }
        [NetworkDataMember(Code = 1)] public short AnimalTypeId { get; set; }
        [NetworkDataMember(Code = 3)] public int Level { get; set; }
        [NetworkDataMember(Code = 4)] public bool Active { get; set; }
    }
}
