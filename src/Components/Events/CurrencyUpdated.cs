/*
 * Receives the server's full currency balances, crystal and gold, as keyed members, and on Invoke
 * hands the whole event to the shared CurrencyViewModel instance.
 */
using Hope.Common.Protocol;

namespace Components.Events
{
    /// <summary>
    /// EventCode.GoldUpdated: the full balances, handed to CurrencyViewModel.
    /// </summary>
    public class CurrencyUpdated : EventComponent
    {
        [NetworkDataMember(Code = 1)]
        public int Crystal { get; set; }

        [NetworkDataMember(Code = 2)]
        public int Gold { get; set; }

        public override void Invoke()
        {
            CurrencyViewModel.Instance.OnCurrencyUpdated(this);
        }
    }
}
