/*
 * PayUnifiedOrderResponse holds five strings under codes 1 to 5 and passes itself to
 * PayController.UnifiedOrderResponse. PayOrderQueryResponse holds no data, and its Invoke does
 * nothing.
 */
using Hope.Common.Protocol;
using Hope.Components.Responses;

namespace Components.Responses
{
    public class PayUnifiedOrderResponse:ResponseComponent
    {
        [NetworkDataMember(Code = 1)]
        public string PrepayId { get; set; }
        [NetworkDataMember(Code = 2)]
        public string Package { get; set; }
        [NetworkDataMember(Code = 3)]
        public string Noncestr { get; set; }
        [NetworkDataMember(Code = 4)]
        public string Timestamp { get; set; }
        [NetworkDataMember(Code = 5)]
        public string Sign { get; set; }
        public override void Invoke()
        {
            // Static call, so it needs no PayController instance.
            PayController.UnifiedOrderResponse(this);
        }
    }

    public class PayOrderQueryResponse:ResponseComponent
    {
        public override void Invoke()
        {
        }
    }
}
