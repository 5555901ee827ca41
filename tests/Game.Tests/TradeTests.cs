/*
 * Checks the trade screens by pushing market replies built with List and reading back each view
 * and the request it sends. The catalog, the history, the stall, the sell screen and the relist
 * screen are covered. Catalog and Stall open their screens with fixed listings that the tests
 * reuse. Several screens clamp what is typed to the stock and a minimum price. Sell sends the unit
 * price, while a relist sends the total.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The trade screens: the market catalog, the trade history, the stall, listing an item and relisting one.</summary>
    public class TradeTests
    {
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718290001");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718290002");

        /// <summary>A reply's list (key 1) of entries keyed 1, 2, 3...</summary>
        private static Dictionary<byte, object> List(params object[][] rows)
        {
            // Each row's values are keyed by position from 1, for example { A, 8001, 10, 5 }
            // becomes {1: A, 2: 8001, 3: 10, 4: 5}. The rows are gathered as an array under key 1.
            return new Dictionary<byte, object>
            {
                { 1, rows.Select(r => r.Select((v, i) => (i, v)).ToDictionary(p => (byte)(p.i + 1), p => p.v)).ToArray() }
            };
        }

        private static Dictionary<byte, object> Sent(GameRun run, string name)
        {
            return run.LastSent("OperationEvent:" + name).Parameters;
        }

        /// <summary>Opens the catalog, picks 材料/炼化 and gets one listing of 10 at 5.</summary>
        private static 视图_商品列表 Catalog(GameRun run)
        {
            // Two frames pass before the category clicks so that the catalog is ready for them.
            UIView.ShowView("Level3", "商品列表");
            run.RunFrames(2);
            GameRun.Do("视图_商品列表", "CategoryList[1].ClickCommand");
            GameRun.Do("视图_商品列表", "SubCategoryList[0].ClickCommand");
            // One listing: id A, item 8001 (九彩云龙珠), stock 10, unit price 5.
            run.PushSub(SubEventCode.MarketCatalog, List(new object[] { A, (short)8001, 10, 5 }));
            GameRun.Do("视图_商品列表", "ViewModelList[0].ClickCommand");
            return 视图_商品列表.Instance;
        }

        [Fact]
        public void TheCatalogAsksBySubcategoryAndBuysAQuantityCappedAtTheStock()
        {
            using var run = GameRun.InWorld();
            var catalog = Catalog(run);
            Assert.Equal(("材料", "炼化"), ((string)Sent(run, "MarketCatalog")[1], (string)Sent(run, "MarketCatalog")[2]));
            Assert.Equal("九彩云龙珠", catalog.SelectedName);

            // 12 is over the stock of 10, so the amount is cut to 10 and the price is 10 × 5 = 50.
            catalog.OnAmountValueChanged("12");
            Assert.Equal(("10", 50), (catalog.TotalAmount, catalog.TotalPrice));
            GameRun.Do("视图_商品列表", "BuyCommand");
            Assert.Equal((A, 10), ((ObjectId)Sent(run, "MarketBuy")[1], (int)Sent(run, "MarketBuy")[2]));
        }

        [Fact]
        public void ABuyReplyResetsTheQuantityToTheNewStockAndASellOutDropsTheListing()
        {
            using var run = GameRun.InWorld();
            var catalog = Catalog(run);
            catalog.OnAmountValueChanged("8");
            // The reply sets the stock to 4 and resets the typed 8 to "1".
            run.PushSub(SubEventCode.MarketBuy, new Dictionary<byte, object> { { 1, A }, { 2, 4 } });
            Assert.Equal((4, "1"), (catalog.SelectedAmount, catalog.TotalAmount));
            // 9 is now cut to the new stock: 4 × 5 = 20.
            catalog.OnAmountValueChanged("9");
            Assert.Equal(("4", 20), (catalog.TotalAmount, catalog.TotalPrice));

            // A stock of 0 drops the listing and hides the item detail.
            run.PushSub(SubEventCode.MarketBuy, new Dictionary<byte, object> { { 1, A }, { 2, 0 } });
            Assert.Empty(catalog.ViewModelList);
            Assert.False(catalog.ShowItemDetail);
            // The categories are those of the props the market supports; 货币 (银币) is not one.
            Assert.Equal(new[] { "药品", "材料" }, catalog.CategoryList.Select(p => p.Category));
        }

        [Fact]
        public void TheHistoryPricesEachRecordByItsCountAndSkipsUnknownItems()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "交易记录");
            Assert.NotNull(Sent(run, "CH_TRADE_TRADE_VIEW_ROLE"));
            run.PushSub(SubEventCode.CH_TRADE_TRADE_VIEW_ROLE, new Dictionary<byte, object>
            {
                { 1, List(new object[] { (short)3001, 3, 20 })[1] },
                { 2, List(new object[] { (short)999, 1, 1 }, new object[] { (short)8001, 2, 50 })[1] }
            });
            // Price is count times unit price: 3 × 20 = 60.
            Assert.Equal(("金创药", 3, 60), ((string)run.Get("视图_交易记录", "SellerViewModelList[0].Name"),
                (int)run.Get("视图_交易记录", "SellerViewModelList[0].Amount"), (int)run.Get("视图_交易记录", "SellerViewModelList[0].Price")));
            // Item 999 is unknown and skipped, which leaves item 8001 with 2 × 50 = 100 as the
            // only bought record.
            Assert.Equal(("九彩云龙珠", 100), ((string)run.Get("视图_交易记录", "BuyerViewModelList[0].Name"), (int)run.Get("视图_交易记录", "BuyerViewModelList[0].Price")));
            Assert.Single(视图_交易记录.Instance.BuyerViewModelList);
        }

        /// <summary>Opens the stall with 金创药 (5 at 20, 12 hours) and 九彩云龙珠 (sold, 100 to collect).</summary>
        private static 视图_列出摊位 Stall(GameRun run)
        {
            UIView.ShowView("Level3", "列出摊位");
            // The rows hold id, item, count, price, hours and the payment to collect. B's slot has
            // 100 waiting.
            run.PushSub(SubEventCode.MarketList, List(new object[] { A, (short)3001, 5, 20, (byte)12, 0 }, new object[] { B, (short)8001, 2, 50, (byte)0, 100 }));
            return 视图_列出摊位.Instance;
        }

        [Fact]
        public void TheStallFillsItsSlotsAndAnEmptySlotOpensTheSellScreen()
        {
            using var run = GameRun.InWorld();
            var stall = Stall(run);
            Assert.NotNull(Sent(run, "MarketList"));
            // The stall always shows 10 slots; the two listings fill the first two and the rest
            // are empty.
            Assert.Equal(10, stall.ViewModelList.Count);
            Assert.Equal(("金创药", 5, 20, (byte)12), (stall.ViewModelList[0].Name, stall.ViewModelList[0].Amount, stall.ViewModelList[0].Price, stall.ViewModelList[0].Hours));

            GameRun.Do("视图_列出摊位", "ViewModelList[2].ClickCommand");
            // The sell screen needs two frames after the click before it shows and asks for items.
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "交易_上架物品"));
            Assert.NotNull(Sent(run, "QueryItems"));
        }

        [Fact]
        public void PaymentComesFirstAListedSlotRelistsAndSlotsGoneFromTheListOpenTheSellScreenAgain()
        {
            using var run = GameRun.InWorld();
            var stall = Stall(run);
            // B's slot has a payment, so its click collects the payment and does not open the
            // relist screen.
            GameRun.Do("视图_列出摊位", "ViewModelList[1].ClickCommand");
            Assert.Equal(B, Sent(run, "MarketPickupPayment")[1]);
            Assert.False(GameRun.Visible("Level3", "交易_重新上架"));

            // A's slot has no payment, so its click opens the relist screen with A selected.
            GameRun.Do("视图_列出摊位", "ViewModelList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "交易_重新上架"));
            Assert.Equal(A, 视图_交易_重新上架.Instance.SelectedId);

            // A sale asks for the list again; the reply without 金创药 empties its slot.
            run.PushSub(SubEventCode.MarketSale, new Dictionary<byte, object>());
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:MarketList") == 2));
            // The reply now lists B only.
            run.PushSub(SubEventCode.MarketList, List(new object[] { B, (short)8001, 2, 50, (byte)0, 100 }));
            // After that reply slot 1 has an empty id while its Status reads OnSale, and its click
            // opens the sell screen.
            Assert.Equal((MarketSlotStatus.OnSale, ObjectId.Empty), (stall.ViewModelList[1].Status, stall.ViewModelList[1].Id));
            GameRun.Do("视图_列出摊位", "ViewModelList[1].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "交易_上架物品"));
        }

        [Fact]
        public void TheServerOpensTheSellScreenOnAnItemAndTheSaleSendsTheClampedAmountAndPrice()
        {
            using var run = GameRun.InWorld();
            // The server names item B, so the sell screen opens with B preselected once the items
            // arrive.
            run.PushSub(SubEventCode.UIOpenSell, new Dictionary<byte, object> { { 1, B } });
            Assert.True(GameRun.Visible("Level3", "交易_上架物品"));
            Assert.NotNull(Sent(run, "QueryItems"));
            run.PushSub(SubEventCode.QueryItems, List(new object[] { A, (short)6001, 1 }, new object[] { B, (short)3001, 5 }));
            var sell = 视图_交易_上架物品.Instance;
            Assert.Equal(("金创药", false), (sell.SelectedName, sell.ShowSBLabel));
            // Item 6001 shows as "1级青锋剑" with the SB label, and the selected 金创药 shows without it.
            Assert.Equal(("1级青锋剑", true), (sell.ViewModelList[0].Label, sell.ViewModelList[0].ShowSBLabel));

            sell.OnAmountValueChanged("9");
            sell.OnPriceValueChanged("0");
            // 9 is cut to B's count of 5 and a price of 0 is raised to 1, so the total is 5 × 1 =
            // 5.
            Assert.Equal(("5", "1", 5), (sell.TotalAmount, sell.SinglePrice, sell.TotalPrice));
            sell.OnPriceValueChanged("20");
            GameRun.Do("视图_交易_上架物品", "SellCommand");
            var sent = Sent(run, "Sell");
            // Sell sends the unit price 20, not the total.
            Assert.Equal((B, 5, 20), ((ObjectId)sent[1], (int)sent[2], (int)sent[3]));
        }

        [Fact]
        public void TheRelistScreenSelectsItsListingAndSendsTheTotalOrTakesItBack()
        {
            using var run = GameRun.InWorld();
            // Showing with A asks for the sellable list and marks A to be selected when it
            // arrives.
            视图_交易_重新上架.Show(A);
            Assert.NotNull(Sent(run, "CH_TRADE_SELL_ROLE"));
            run.PushSub(SubEventCode.CH_TRADE_SELL_ROLE, List(new object[] { B, (short)7001, 1 }, new object[] { A, (short)3001, 5 }));
            var relist = 视图_交易_重新上架.Instance;
            // Item 7001 shows as "1级玲珑塔" with the XQ label.
            Assert.Equal(("金创药", "1级玲珑塔", true), (relist.SelectedName, relist.ViewModelList[0].Label, relist.ViewModelList[0].ShowXQLabel));

            // The amount starts at 1, so two presses make 3.
            GameRun.Do("视图_交易_重新上架", "AddAmountCommand");
            GameRun.Do("视图_交易_重新上架", "AddAmountCommand");
            relist.OnPriceValueChanged("30");
            GameRun.Do("视图_交易_重新上架", "SellCommand");
            // A relist sends the total, 3 × 30 = 90, not the unit price.
            Assert.Equal((A, 90), ((ObjectId)Sent(run, "CH_TRADE_RESELL_ROLE")[1], (int)Sent(run, "CH_TRADE_RESELL_ROLE")[2]));

            // Selecting B, which has a count of 1, means the next press cannot raise the amount
            // above "1".
            GameRun.Do("视图_交易_重新上架", "ViewModelList[0].ClickCommand");
            GameRun.Do("视图_交易_重新上架", "AddAmountCommand");
            Assert.Equal("1", relist.TotalAmount);
            // Taking back sends the selected listing, B.
            GameRun.Do("视图_交易_重新上架", "ReceiveCommand");
            Assert.Equal(B, Sent(run, "CH_TRADE_RECOVERY_ROLE")[1]);
        }
    }
}
