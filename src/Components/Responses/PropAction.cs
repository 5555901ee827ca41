/*
 * Response components for props. Invoke does nothing in any of them. PropAction holds one ObjectId
 * under code 1, and PropDetail holds no data. PropList holds a list of prop dictionaries under
 * code 1 and one ObjectId each under codes 2 to 6, for weapon, hat, clothes, shoe and necklace.
 */
using Hope.Common.Protocol;
using Hope.Components.Responses;
using MongoDB.Bson;

namespace Components.Responses
{
    public class PropAction : ResponseComponent
    {
        [NetworkDataMember(Code = 1)]
        public ObjectId Id { get; set; }

        public override void Invoke()
        {
        }
    }

    public class PropDetail : ResponseComponent
    {
        public override void Invoke()
        {
        }
    }

    public class PropList : ResponseComponent
    {
        /// <summary>
        /// Starts as an empty list, so Props is never null before a value is assigned.
        /// </summary>
        [NetworkDataMember(Code = 1)]
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<byte, object>> Props { get; set; } = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<byte, object>>();

        [NetworkDataMember(Code = 2)]
        public ObjectId Weapon { get; set; }

        [NetworkDataMember(Code = 3)]
        public ObjectId Hat { get; set; }

        [NetworkDataMember(Code = 4)]
        public ObjectId Clothes { get; set; }

        [NetworkDataMember(Code = 5)]
        public ObjectId Shoe { get; set; }
        
        [NetworkDataMember(Code = 6)]
        public ObjectId Necklace { get; set; }
        
        public override void Invoke()
        {
        }
    }
}
