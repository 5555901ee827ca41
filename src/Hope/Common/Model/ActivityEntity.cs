using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// An activity open to the player, as the Activity table sends it.
    /// </summary>
    public class ActivityEntity
    {
        [NetworkDataMember(Code = 0)] public ObjectId Id { get; set; }
    }
}
