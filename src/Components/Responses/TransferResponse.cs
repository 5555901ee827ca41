/*
 * Market response components. Each Invoke passes the component itself to a handler on a singleton
 * view, found through its Instance property. The seller's available-items list goes to
 * SellerAvailablePropsViewModel. The on-sale list, re-sell and retrieve responses go to 重新上架视图.
 * The sell response goes to 视图_列出摊位. The item detail and buy responses go to
 * MarketItemDetailViewModel. Only the two list responses and the detail response carry data. The
 * sell, re-sell, retrieve and buy responses hold no fields.
 */
using System.Collections.Generic;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Protocol;
using Hope.Components.Responses;
using MongoDB.Bson;

namespace Components.Responses
{
    public class ListSellerAvailableItemsResponse:ResponseComponent
    {
        /// <summary>
        /// Each dictionary is one item, with byte keys, tagged with network code 1.
        /// </summary>
        [NetworkDataMember(Code = 1)]
        public List<Dictionary<byte, object>> ItemList { get; set; }
        public override void Invoke()
        {
            // Needs SellerAvailablePropsViewModel.Instance to be set when the response arrives.
            SellerAvailablePropsViewModel.Instance.OnListResponse(this);
        }
    }
    
    public class ListSellerOnSaleItemsResponse:ResponseComponent
    {
        /// <summary>
        /// Same shape as the available-items list, but handled by the re-sell view.
        /// </summary>
        [NetworkDataMember(Code = 1)]
        public List<Dictionary<byte, object>> ItemList { get; set; }
        public override void Invoke()
        {
            重新上架视图.Instance.OnListResponse(this);
        }
    }
    
    /// <summary>
    /// 上架响应
    /// </summary>
    public class SellToMarketResponse:ResponseComponent
    {
        public override void Invoke()
        {
            视图_列出摊位.Instance.OnSellResponse(this);
        }
    }
    
    public class ReSellToMarketResponse:ResponseComponent
    {
        public override void Invoke()
        {
            重新上架视图.Instance.OnSellResponse(this);
        }
    }
    /// <summary>
    /// 下架响应
    /// </summary>
    public class RetrieveFromMarketResponse:ResponseComponent
    {
        public override void Invoke()
        {
            重新上架视图.Instance.OnRetrieveResponse(this);
        }
    }
    /// <summary>
    /// 物品详情
    /// </summary>
    public class GetMarketItemDetailResponse : ResponseComponent
    {
        /// <summary>
        /// The item's id, prop meta id, amount and price, under codes 1 to 4.
        /// </summary>
        [NetworkDataMember(Code = 1)] public ObjectId Id { get; set; }
        [NetworkDataMember(Code = 2)] public int PropMetaId { get; set; }
        [NetworkDataMember(Code = 3)] public int Amount { get; set; }
        [NetworkDataMember(Code = 4)] public int Price { get; set; }
        public override void Invoke()
        {
            MarketItemDetailViewModel.Instance.OnResponse(this);
            
        }
    }
    /// <summary>
    /// 市场购买响应
    /// </summary>
    public class BuyFromMarketResponse : ResponseComponent
    {
        public override void Invoke()
        {
            MarketItemDetailViewModel.Instance.OnBuyResponse(this);
        }
    }


    
}
