/*
 * Drives the market view models against the run's server in a live world. Each test first
 * registers a canned Answer for an operation code. It then triggers a view-model action and checks
 * the parameters of the last request sent. Finally it pumps frames with RunUntil until the reply
 * has changed the view. The shared Listing id and the Goods helper build the rows carried by the
 * on-sale and available-item replies. The pay case checks that a unified-order reply is handed on
 * as a pay call whose outcome appears in the log.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Hope.Common.Code;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The typed market replies (detail, buy, on-sale and available lists, relist, retrieve, sell) and the WeChat pay order.</summary>
    public class MarketReplyTests
    {
        /// <summary>
        /// One id serves as the requested listing and as the id in every reply row, so sent
        /// parameters can be compared against it directly.
        /// </summary>
        private static readonly ObjectId Listing = ObjectId.Parse("65b1c2d3e4f5a60718290b01");

        /// <summary>
        /// Builds a reply row keyed 1 to 3: listing id, prop id and amount.
        /// </summary>
        private static Dictionary<byte, object> Goods(short propId, int amount)
        {
            // The prop id is widened to int here, so these rows carry it as an int rather than a
            // short.
            return new Dictionary<byte, object> { { 1, Listing }, { 2, (int)propId }, { 3, amount } };
        }

        [Fact]
        public void TheDetailAsksForTheListingShowsItAndABuyClosesIt()
        {
            using var run = GameRun.InWorld();
            // Registered before the action so the server answers the detail request as soon as it
            // goes out; keys 1 to 4 carry listing, prop, amount and price, read back below as 5
            // and 120.
            run.Server.OnOperation((byte)OperationCode.GetMarketItemDetailResponse, new Answer(ErrorCodes.OK,
                new Dictionary<byte, object> { { 1, Listing }, { 2, 3001 }, { 3, 5 }, { 4, 120 } }));
            run.Server.OnOperation((byte)OperationCode.BuyFromMarketResponse, new Answer(ErrorCodes.OK));
            MarketItemDetailViewModel.Instance.ShowById(Listing);
            Assert.Equal(Listing, run.LastSent("GetMarketItemDetailResponse").Parameters[1]);
            // The reply lands on a later frame, so SellPrice read straight after ShowById would
            // still hold the old value; RunUntil pumps frames until it changes.
            Assert.True(run.RunUntil(() => MarketItemDetailViewModel.Instance.SellPrice == 120));
            Assert.Equal("金创药", MarketItemDetailViewModel.Instance.Name);
            Assert.Equal(5, MarketItemDetailViewModel.Instance.SellAmount);
            Assert.True(GameRun.Visible("Level3", "集市_物品详情"));

            MarketItemDetailViewModel.Instance.Buy();
            Assert.Equal(Listing, run.LastSent("BuyFromMarketResponse").Parameters[1]);
            // The detail view hides only after the buy reply is processed, which again needs
            // frames to run.
            Assert.True(run.RunUntil(() => !GameRun.Visible("Level3", "集市_物品详情")));
        }

        [Fact]
        public void TheOnSaleListFillsAPickedItemIsRelistedOrTakenBackAndTheRelistClosesTheView()
        {
            using var run = GameRun.InWorld();
            run.Server.OnOperation((byte)OperationCode.ListSellerOnSaleItemsResponse, new Answer(ErrorCodes.OK,
                new Dictionary<byte, object> { { 1, new[] { Goods(8001, 20) } } }));
            run.Server.OnOperation((byte)OperationCode.ReSellToMarketResponse, new Answer(ErrorCodes.OK));
            var view = 重新上架视图.Instance;
            view.打开重新上架页面();
            Assert.True(run.RunUntil(() => view.ViewModelList.Count == 1));
            Assert.Equal("九彩云龙珠", view.ViewModelList[0].Name);

            view.ViewModelList[0].ClickCommand.Execute();
            // Picking the row copies its amount into SellAmount, so with the price set to 15 the
            // relist below carries listing, 20 and 15 at keys 1 to 3.
            Assert.Equal(20, view.SellAmount);
            view.SellPrice = 15;
            // No answer is registered for the retrieve, so only its outgoing listing id is
            // checked.
            view.RetrieveFromMarket();
            Assert.Equal(Listing, run.LastSent("RetrieveFromMarketResponse").Parameters[1]);
            view.ReSellToMarket();
            var relist = run.LastSent("ReSellToMarketResponse").Parameters;
            Assert.Equal(new object[] { Listing, 20, 15 }, new[] { relist[1], relist[2], relist[3] });
            Assert.True(run.RunUntil(() => !GameRun.Visible("Level3", "重新上架")));
        }

        [Fact]
        public void TheAvailableListSkipsUnknownPropsAndASaleReplyTellsTheStall()
        {
            using var run = GameRun.InWorld();
            run.Server.OnOperation((byte)OperationCode.ListSellerAvailableItemsResponse, new Answer(ErrorCodes.OK,
                new Dictionary<byte, object> { { 1, new[] { Goods(3001, 3), Goods(9999, 1) } } }));
            run.Server.OnOperation((byte)OperationCode.SellToMarketResponse, new Answer(ErrorCodes.OK));
            SellerAvailablePropsViewModel.Instance.打开上架页面();
            Assert.True(run.RunUntil(() => SellerAvailablePropsViewModel.Instance.ViewModelList.Count == 1));
            Assert.Equal(3, SellerAvailablePropsViewModel.Instance.ViewModelList[0].Amount);

            SellerAvailablePropsViewModel.Instance.ViewModelList[0].ClickCommand.Execute();
            SellerAvailablePropsViewModel.Instance.SellPrice = 40;
            // The sale request takes the picked row's listing and amount plus the price set just
            // above, here 3 and 40.
            SellerAvailablePropsViewModel.Instance.SellToMarket();
            var sale = run.LastSent("SellToMarketResponse").Parameters;
            Assert.Equal(new object[] { Listing, 3, 40 }, new[] { sale[1], sale[2], sale[3] });
            // The sale reply is observed through the bubble message it adds, not through the list.
            Assert.True(run.RunUntil(() => 视图_冒泡消息.Instance.ItemViewModel.Any(p => p.Content == "寄售成功")));
        }

        [Fact]
        public void AnOrderReplyOpensWeChatPayWhichAnswersUnpaid()
        {
            using var run = GameRun.InWorld();
            // Five string values at keys 1 to 5; the log line asserted below shows them joined by
            // commas in the same order.
            run.Server.OnOperation((byte)OperationCode.PayUnifiedOrderResponse, new Answer(ErrorCodes.OK,
                new Dictionary<byte, object> { { 1, "wx01" }, { 2, "Sign=WXPay" }, { 3, "n1" }, { 4, "1700000000" }, { 5, "s1" } }));
            PayController.Instance.PayUnifiedOrder(6);
            // The argument 6 passed to PayUnifiedOrder goes out as parameter 1.
            Assert.Equal(6, run.LastSent("PayUnifiedOrderResponse").Parameters[1]);
            // The pay result arrives on a later frame, so frames are pumped until the end callback
            // has logged.
            Assert.True(run.RunUntil(() => run.Log.Any(p => p.Contains("OnPayEnd 1"))));
            Assert.Contains(run.Log, p => p.Contains("WeixinPay wx01,Sign=WXPay,n1,1700000000,s1: not paid"));
        }
    }
}
