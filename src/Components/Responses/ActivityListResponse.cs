/*
 * Response component that holds a list of byte-keyed dictionaries, tagged with network code 1, as
 * RankList. Its Invoke does nothing.
 */
using System.Collections.Generic;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Protocol;
using Hope.Components.Responses;

namespace Components.Responses
{
    public class ActivityListResponse:ResponseComponent
    {
        [NetworkDataMember(Code = 1)]
        public List<Dictionary<byte, object>> RankList { get; set; }
        public override void Invoke()
        {
        
        }
    }
}
