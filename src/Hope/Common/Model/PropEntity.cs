using Hope.Common.Protocol;
using MongoDB.Bson;

namespace Hope.Common.Model
{
    /// <summary>
    /// A prop the player owns. Sent as custom type Property.
    /// </summary>
    public class PropEntity
    {
        [NetworkDataMember(Code = 0)] public ObjectId Id { get; set; }
    }
}
