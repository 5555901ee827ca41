/*
 * Exercises the 集市 views through sub-events. Each test opens a view and checks the OperationEvent
 * it sends. It then pushes a reply with PushSub and reads view properties by path with run.Get or
 * fires commands with GameRun.Do. Good builds a stall or listing row of serial, prop, amount and
 * price, and List wraps rows under one key. The cases cover slots rebuilt on each reply and relist
 * totals. They also cover amount clamping and price cutting on the sell screen, buying capped at
 * stock with the stock then changed by the buy reply, and history line totals.
 */
using System.Collections.Generic;
using Doozy.Engine.UI;
using Hope.Common.Code;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The market (集市): stall slots, putting an item on sale, relisting, browsing and buying, trade history.</summary>
    public class MarketTests
    {
        /// <summary>
        /// Two distinct ids so the sell screen case can tell which picked item survives a reload of
        /// the same list.
        /// </summary>
        private static readonly ObjectId Pill = ObjectId.Parse("65a1b2c3d4e5f60718298001");
        private static readonly ObjectId Pearl = ObjectId.Parse("65a1b2c3d4e5f60718298002");

        /// <summary>A stall or listing good: serial, prop type, amount, unit price.</summary>
        private static Dictionary<byte, object> Good(string sn, short prop, int amount, float price)
        {
            return new Dictionary<byte, object> { { 1, sn }, { 2, prop }, { 3, amount }, { 4, price }, { 5, (byte)12 } };
        }

        /// <summary>
        /// Puts the rows array under a key the caller picks: ParameterCode.Data for stall and
        /// unsold-item replies, 1 for the relist and goods-list replies.
        /// </summary>
        private static Dictionary<byte, object> List(byte key, params Dictionary<byte, object>[] rows)
        {
            return new Dictionary<byte, object> { { key, rows } };
        }

        [Fact]
        public void TheStallFillsItsSlotsFreshOnEachReplyAndAnEmptySlotOpensTheSellScreen()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "集市_列出摊位");
            // Opening the stall view is expected to have sent the stall-goods request before any
            // reply is pushed.
            run.LastSent("OperationEvent:集市_获取摊位商品");
            // A good of a prop without a row leaves its slot free for the next good.
            run.PushSub(SubEventCode.集市_获取摊位商品, List(ParameterCode.Data, Good("G-0", 999, 1, 1f), Good("G-1", 3001, 5, 2.5f)));
            var slots = 视图_集市_列出摊位.Instance.ViewModelList;
            // Ten slots exist whatever the reply holds; G-0 uses prop 999 and is skipped, so G-1
            // takes slot 0 and slot 1 stays free.
            Assert.Equal((10, "G-1", "金创药", 2.5f, false), (slots.Count, slots[0].GoodSn, slots[0].Name, slots[0].Price, slots[1].HasItem));

            // An empty reply empties slot 0, showing the slots are rebuilt from each reply rather
            // than merged with the last one.
            run.PushSub(SubEventCode.集市_获取摊位商品, List(ParameterCode.Data));
            Assert.False(slots[0].HasItem);
            // Clicking an empty slot opens the sell screen, which asks for the unsold items.
            GameRun.Do("视图_集市_列出摊位", "ViewModelList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "集市_上架物品"));
            run.LastSent("OperationEvent:集市_获取未上架物品");
        }

        [Fact]
        public void AFilledSlotOpensTheRelistOnItsGoodWhichSellsForTheTotalOrIsTakenBack()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "集市_列出摊位");
            run.PushSub(SubEventCode.集市_获取摊位商品, List(ParameterCode.Data, Good("G-2", 8001, 3, 10f)));
            // A filled slot opens the relist view on its own good and requests the listing.
            GameRun.Do("视图_集市_列出摊位", "ViewModelList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "集市_重新上架"));
            run.LastSent("OperationEvent:集市_列出摊位");

            // The reply holds G-1 first, yet the view selects G-2, the clicked slot's good: amount
            // "3" and total 3 × 10 = 30.
            run.PushSub(SubEventCode.集市_列出摊位, List(1, Good("G-1", 3001, 5, 2.5f), Good("G-2", 8001, 3, 10f)));
            Assert.Equal(("九彩云龙珠", "3", 30f), ((string)run.Get("视图_集市_重新上架", "SelectedName"),
                (string)run.Get("视图_集市_重新上架", "TotalAmount"), (float)run.Get("视图_集市_重新上架", "TotalPrice")));
            GameRun.Do("视图_集市_重新上架", "AddAmountCommand");
            GameRun.Do("视图_集市_重新上架", "ReduceAmountCommand");
            // The sell event carries the selected serial at key 1 and a float price at key 2.
            GameRun.Do("视图_集市_重新上架", "SellCommand");
            var sell = run.LastSent("OperationEvent:集市_摆摊").Parameters;
            Assert.Equal(("G-2", 20f), ((string)sell[1], (float)sell[2]));
            // Taking back needs only the good's serial.
            GameRun.Do("视图_集市_重新上架", "ReceiveCommand");
            Assert.Equal("G-2", run.LastSent("OperationEvent:集市_取回摊位物品").Parameters[1]);
        }

        [Fact]
        public void TheSellScreenKeepsThePickedItemOnReloadClampsTheAmountAndCutsThePriceToCents()
        {
            using var run = GameRun.InWorld();
            // Showing with an empty argument requests the unsold items with nothing chosen yet.
            视图_集市_上架物品.Show("");
            run.LastSent("OperationEvent:集市_获取未上架物品");
            var items = List(ParameterCode.Data, new Dictionary<byte, object> { { 1, Pill }, { 2, (short)3001 }, { 3, 5 } },
                new Dictionary<byte, object> { { 1, Pearl }, { 2, (short)8001 }, { 3, 2 } });
            run.PushSub(SubEventCode.集市_获取未上架物品, items);
            // With no earlier pick, the first row is selected on the first reply.
            Assert.Equal("金创药", run.Get("视图_集市_上架物品", "SelectedName"));
            GameRun.Do("视图_集市_上架物品", "ViewModelList[1].ClickCommand");
            // Reloading the same list keeps the clicked second item selected instead of falling
            // back to the first row.
            run.PushSub(SubEventCode.集市_获取未上架物品, items);
            Assert.Equal("九彩云龙珠", run.Get("视图_集市_上架物品", "SelectedName"));

            // Amount 9 is clamped to the pearl's stock of 2 and price 3.456 is cut, not rounded,
            // to 3.45, giving a total of 2 × 3.45 = 6.9.
            视图_集市_上架物品.Instance.OnAmountValueChanged("9");
            视图_集市_上架物品.Instance.OnPriceValueChanged("3.456");
            Assert.Equal(("2", "3.45"), ((string)run.Get("视图_集市_上架物品", "TotalAmount"), (string)run.Get("视图_集市_上架物品", "SinglePrice")));
            // Compared to three decimal places because the float product is not exact.
            Assert.Equal(6.9f, (float)run.Get("视图_集市_上架物品", "TotalPrice"), 3);
            GameRun.Do("视图_集市_上架物品", "SellCommand");
            var sell = run.LastSent("OperationEvent:入驻交易所").Parameters;
            // The sell event carries the ObjectId, the clamped int amount and the cut float price.
            Assert.Equal((Pearl, 2, 3.45f), ((ObjectId)sell[1], (int)sell[2], (float)sell[3]));
        }

        [Fact]
        public void TheMarketListsASubcategorysGoodsAndBuysCappedAtTheStockWhichTheBuyReplyLowersOrClears()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "集市_商品列表");
            // Two frames let the category list fill before it is read.
            run.RunFrames(2);
            Assert.Equal(("药品", "材料"), ((string)run.Get("视图_集市_商品列表", "CategoryList[0].Category"), (string)run.Get("视图_集市_商品列表", "CategoryList[1].Category")));
            GameRun.Do("视图_集市_商品列表", "CategoryList[0].ClickCommand");
            Assert.True((bool)run.Get("视图_集市_商品列表", "ShowSubCategory"));
            // Picking the first sub-category requests the goods list with the category and
            // sub-category names at keys 1 and 2.
            GameRun.Do("视图_集市_商品列表", "SubCategoryList[0].ClickCommand");
            var list = run.LastSent("OperationEvent:交易_商品列表").Parameters;
            Assert.Equal(("药品", "气血"), ((string)list[1], (string)list[2]));

            // S-8 uses prop 999 and is dropped, leaving only S-9.
            run.PushSub(SubEventCode.交易_商品列表, List(1, Good("S-9", 3001, 5, 2.5f), Good("S-8", 999, 1, 1f)));
            Assert.Single(视图_集市_商品列表.Instance.ViewModelList);
            GameRun.Do("视图_集市_商品列表", "ViewModelList[0].ClickCommand");
            // Asking for 7 of a stock of 5 is capped at 5, so the total is 5 × 2.5 = 12.5 and the
            // buy sends 5.
            视图_集市_商品列表.Instance.OnAmountValueChanged("7");
            Assert.Equal(("5", 12.5f), ((string)run.Get("视图_集市_商品列表", "TotalAmount"), (float)run.Get("视图_集市_商品列表", "TotalPrice")));
            GameRun.Do("视图_集市_商品列表", "BuyCommand");
            var buy = run.LastSent("OperationEvent:交易_购买物品").Parameters;
            Assert.Equal(("S-9", 5), ((string)buy[1], (int)buy[2]));

            // A buy reply for S-9 with 2 left updates the good in place; the next reply, with 0
            // left, removes it and closes its detail.
            run.PushSub(SubEventCode.交易_购买物品, new Dictionary<byte, object> { { 1, "S-9" }, { 2, 2 } });
            Assert.Equal((2, "1"), ((int)run.Get("视图_集市_商品列表", "SelectedAmount"), (string)run.Get("视图_集市_商品列表", "TotalAmount")));
            run.PushSub(SubEventCode.交易_购买物品, new Dictionary<byte, object> { { 1, "S-9" }, { 2, 0 } });
            Assert.Empty(视图_集市_商品列表.Instance.ViewModelList);
            Assert.False((bool)run.Get("视图_集市_商品列表", "ShowItemDetail"));
        }

        [Fact]
        public void TheTradeHistoryShowsLineTotalsOfSalesAndPurchasesAndDropsUnknownProps()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "集市_交易记录");
            run.LastSent("OperationEvent:集市_交易记录");
            // Data holds sales and Data1 purchases; each row is prop, amount and unit price.
            run.PushSub(SubEventCode.集市_交易记录, new Dictionary<byte, object>
            {
                { ParameterCode.Data, new[] { new Dictionary<byte, object> { { 1, (short)3001 }, { 2, 7 }, { 3, 3 } },
                    new Dictionary<byte, object> { { 1, (short)999 }, { 2, 1 }, { 3, 1 } } } },
                { ParameterCode.Data1, new[] { new Dictionary<byte, object> { { 1, (short)8001 }, { 2, 2 }, { 3, 50 } } } }
            });
            var history = 视图_集市_交易记录.Instance;
            Assert.Single(history.SellerViewModelList);
            // Line totals are amount × price: 7 × 3 = 21 for the sale and 2 × 50 = 100 for the
            // purchase, while the prop 999 sale is dropped.
            Assert.Equal(("金创药", 7, 21), (history.SellerViewModelList[0].Name, history.SellerViewModelList[0].Amount, history.SellerViewModelList[0].Price));
            Assert.Equal(("九彩云龙珠", 100), (history.BuyerViewModelList[0].Name, history.BuyerViewModelList[0].Price));
        }
    }
}
