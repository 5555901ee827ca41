/*
 * Response component with no data whose Invoke does nothing.
 */
using Hope.Common.Protocol;
using Hope.Components.Responses;

namespace Components.Responses
{
    public class ShopBuy : ResponseComponent
    {
        public override void Invoke()
        {
        }
    }
}
