/*
 * The tests drive the NPC shops, the store, the currency shop, recharge, the monthly card and the
 * ingot history through GameRun. Each test opens a view, chooses a row, changes the amount and
 * checks the buy request's parameters. Row builds the store's six-key item dictionary, used for
 * both the item list and single-item updates. Prices and names come from the views' own data, with
 * the server sending only ids, counts, limits and stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The NPC shops, the official store, the currency shop, recharge, monthly card and ingot history.</summary>
    public class ShopTests
    {
        /// <summary>
        /// Keys 1 to 6 are id, price, bought count, global max, personal max and stock. The same
        /// shape serves StoreGetItemList rows and StoreItemUpdate bodies.
        /// </summary>
        private static Dictionary<byte, object> Row(short id, int price, int bought, int globalMax, int personalMax, int stock)
        {
            return new Dictionary<byte, object> { { 1, id }, { 2, price }, { 3, bought }, { 4, globalMax }, { 5, personalMax }, { 6, stock } };
        }

        [Fact]
        public void ThePharmacySelectsTheServersPropBuysItAndClosesOnAnotherMap()
        {
            using var run = GameRun.InWorld();
            // Loading the graph node opens the pharmacy, and two frames let it bind its list.
            GraphNodeLoader.LoadNode("其他", "药店");
            run.RunFrames(2);
            Assert.Equal("金创药", run.Get("视图_药店", "ViewModelList[0].Name"));
            // The server chooses the prop by id, 3001, whose name is 金创药.
            run.PushSub(SubEventCode.选中道具_药店, new Dictionary<byte, object> { { 1, (short)3001 } });
            GameRun.Do("视图_药店", "AddAmountCommand");
            // AddAmountCommand raises the amount from 1 to 2, so the total of 50 covers two units.
            Assert.Equal(("金创药", 50), ((string)run.Get("视图_药店", "PropName"), (int)run.Get("视图_药店", "TotalPrice")));
            GameRun.Do("视图_药店", "BuyCommand");
            var buy = run.LastSent("游戏_商店购买道具").Parameters;
            // Parameter 2 is the amount, 2. The request name has no OperationEvent prefix.
            Assert.Equal((1, 2), ((int)buy[1], (int)buy[2]));

            run.PushSub(SubEventCode.场景_加载地图, new Dictionary<byte, object> { { 1, (byte)1 } });
            Assert.True(GameRun.Visible("Level3", "药店"));
            // A load with 1 keeps the shop open, while a load with another value, 2, closes it.
            run.PushSub(SubEventCode.场景_加载地图, new Dictionary<byte, object> { { 1, (byte)2 } });
            Assert.False(GameRun.Visible("Level3", "药店"));
        }

        [Fact]
        public void TheGroceryBuysTheClickedRowAndClosesWhenTheHeroWalksAway()
        {
            using var run = GameRun.InWorld();
            GraphNodeLoader.LoadNode("其他", "杂货店");
            run.RunFrames(2);
            GameRun.Do("视图_杂货店", "ViewModelList[0].ClickCommand");
            // Clicking a row chooses it and sets the amount to 1, so the total is one unit's
            // price.
            Assert.Equal(("补天缺神兵片", 100), ((string)run.Get("视图_杂货店", "PropName"), (int)run.Get("视图_杂货店", "TotalPrice")));
            GameRun.Do("视图_杂货店", "BuyCommand");
            var buy = run.LastSent("购买道具").Parameters;
            // Here the amount of 1 is parameter 2 and the row value 2 is parameter 1.
            Assert.Equal((2, 1), ((int)buy[1], (int)buy[2]));

            // The seller 商人 stands at (10, 6): (6, 6) is within 5 tiles, (5, 6) is not.
            var hero = HeroManager.Instance.ViewModel.MyBinder.transform;
            hero.position = new Vector3(6, 6, 0);
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "杂货店"));
            hero.position = new Vector3(5, 6, 0);
            run.RunFrames(2);
            Assert.False(GameRun.Visible("Level3", "杂货店"));
        }

        [Fact]
        public void TheStoreListsTheServersRowsAndBuysTheTypedAmount()
        {
            using var run = GameRun.InWorldShowing("商城");
            // Showing the store sends the list request by itself.
            Assert.Contains("OperationEvent:StoreGetItemList", run.SentNames);
            run.PushSub(SubEventCode.StoreGetItemList, new Dictionary<byte, object> { { 1, new[] { Row(3, 12, 2, 1000, 5, 7) } } });
            GameRun.Do("视图_商城", "ViewModelList[0].ClickCommand");
            视图_商城.Instance.OnAmountValueChanged("3");
            // FreeAmount is personal max minus bought, 5 - 2 = 3. The total is 3 × 12 = 36.
            Assert.Equal(("九彩云龙珠", 3, 36), ((string)run.Get("视图_商城", "PropName"), (int)run.Get("视图_商城", "ViewModelList[0].FreeAmount"), (int)run.Get("视图_商城", "TotalPrice")));
            GameRun.Do("视图_商城", "BuyCommand");
            var buy = run.LastSent("OperationEvent:StoreBuyShopItem").Parameters;
            // Parameter 1 goes out as a short id and parameter 2 is the typed amount.
            Assert.Equal(((short)3, 3), ((short)buy[1], (int)buy[2]));
        }

        [Fact]
        public void TheStoreSkipsUnknownRowsHidesUnlimitedLimitsAndUpdatesOnlyListedRows()
        {
            using var run = GameRun.InWorldShowing("商城");
            run.PushSub(SubEventCode.StoreGetItemList, new Dictionary<byte, object>
            {
                { 1, new[] { Row(99, 1, 0, 10, 1, 1), Row(3, 12, 0, 999999999, 5, 7) } }
            });
            // Id 99 has no known item and is skipped, leaving only id 3.
            var row = Assert.Single(视图_商城.Instance.ViewModelList);
            // A global max of 999999999 counts as unlimited, so the buy count starts hidden.
            Assert.False(row.ShowBuyAmount);

            run.PushSub(SubEventCode.StoreItemUpdate, Row(3, 15, 4, 999999999, 5, 6));
            run.PushSub(SubEventCode.StoreItemUpdate, Row(99, 1, 0, 10, 1, 1));
            // The update replaces price and stock, and FreeAmount becomes 5 - 4 = 1. ShowBuyAmount
            // reads true after it.
            Assert.Equal((15, 1, true, 6), (row.Price, row.FreeAmount, row.ShowBuyAmount, row.Stock));
            // An update for an unknown id adds no row.
            Assert.Single(视图_商城.Instance.ViewModelList);
        }

        [Fact]
        public void TheCurrencyShopOpensOnTheServersShopNameAndBuysInItsCurrency()
        {
            using var run = GameRun.InWorld();
            // The reply's shop name picks which shop opens.
            run.PushSub(SubEventCode.打开货币商店, new Dictionary<byte, object> { { 1, "帮战积分" } });
            Assert.True(GameRun.Visible("Level3", "货币商店"));
            Assert.Equal("FactionBattleScore", run.Get("视图_货币商店", "ViewModelList[0].CurrencyName"));
            GameRun.Do("视图_货币商店", "ViewModelList[0].ClickCommand");
            GameRun.Do("视图_货币商店", "AddAmountCommand");
            // After AddAmountCommand the amount is 2, and 2 × 50 = 100.
            Assert.Equal(100, run.Get("视图_货币商店", "TotalPrice"));
            GameRun.Do("视图_货币商店", "BuyCommand");
            var buy = run.LastSent("购买").Parameters;
            // Parameter 2 is the amount, 2.
            Assert.Equal((4, 2), ((int)buy[1], (int)buy[2]));
        }

        [Fact]
        public void ShopQuantitiesStayWithinOneAndTheCapAndAnUnknownShopDoesNotOpen()
        {
            using var run = GameRun.InWorld();
            视图_货币商店.Show("没有的商店");
            run.RunFrames(2);
            // An unknown shop name logs 未找到商店 with the name and leaves the list empty.
            Assert.Contains(run.Log, l => l.Contains("未找到商店:没有的商店"));
            Assert.Empty(视图_货币商店.Instance.ViewModelList);

            视图_货币商店.Show("帮战积分");
            run.RunFrames(2);
            var shop = 视图_货币商店.Instance;
            shop.OnAmountValueChanged("5");
            // A typed amount before any row is chosen is ignored, so TotalAmount stays null.
            Assert.Null(shop.TotalAmount);
            GameRun.Do("视图_货币商店", "ViewModelList[0].ClickCommand");
            shop.OnAmountValueChanged("100000");
            // Typed amounts are clamped to 99999.
            Assert.Equal("99999", shop.TotalAmount);
            GameRun.Do("视图_货币商店", "ReduceAmountCommand");
            shop.OnAmountValueChanged("0");
            GameRun.Do("视图_货币商店", "ReduceAmountCommand");
            // Reducing below 1, whether by the button or by typing 0, stays at 1, and one unit
            // costs 50.
            Assert.Equal(("1", 50), (shop.TotalAmount, shop.TotalPrice));
        }

        [Fact]
        public void RechargeListsTheGiftOrdersAndHandsTheOrderToThePayBridge()
        {
            using var run = GameRun.InWorld();
            // The first-pay request goes out on entering the world, without showing the view.
            Assert.Contains("OperationEvent:货币_获取首充礼包", run.SentNames);
            run.PushSub(SubEventCode.货币_获取首充礼包, new Dictionary<byte, object>
            {
                { 1, true }, { 2, false }, { 3, new[] { new IntIntItem { Id = 3001, V = 5 }, new IntIntItem { Id = 9999, V = 1 } } }
            });
            // Key 1 sets ShowFirstPay. Of the two gifts, only id 3001 (amount 5) makes a row, so
            // 9999 is dropped.
            Assert.Equal((true, 1, 5), ((bool)run.Get("视图_充值", "ShowFirstPay"), 视图_充值.Instance.ViewModelList.Count, (int)run.Get("视图_充值", "ViewModelList[0].Amount")));
            GameRun.Do("视图_充值", "ViewModelList[0].ClickCommand");
            // Clicking a gift opens the static prop detail for its id.
            run.RunFrames(2);
            Assert.Equal("金创药", run.Get("视图_道具静态详情", "PropName"));

            // GoldUpdated is a top-level event, not a sub-event. Key 1 feeds Crystal and key 2
            // feeds Gold.
            run.Server.Push((byte)EventCode.GoldUpdated, new Dictionary<byte, object> { { 1, 300 }, { 2, 1200 } });
            run.RunFrames(3);
            Assert.Equal((300, 1200), ((int)run.Get("视图_充值", "Crystal"), (int)run.Get("视图_充值", "Gold")));

            UIView.ShowView("Level3", "充值");
            run.RunFrames(2);
            // Showing 充值 sends the official order request.
            Assert.Contains("OperationEvent:订单_提交官方下单", run.SentNames);
            视图_充值.Instance.官方充值("sn-60");
            var order = run.LastSent("OperationEvent:订单_商品下单").Parameters;
            // The order carries the product code and the quantity 1.
            Assert.Equal(("sn-60", 1), ((string)order[1], (int)order[2]));
            run.PushSub(SubEventCode.订单_商品下单, new Dictionary<byte, object>
            {
                { 1, "wx-prepay-1" }, { 2, "Sign=WXPay" }, { 3, "nonce" }, { 4, "1700000000" }, { 5, "sig" }
            });
            // The five reply fields are passed to the pay bridge, which shows up in the log.
            Assert.Contains(run.Log, l => l.Contains("WeixinPay"));
        }

        [Fact]
        public void TheMonthlyCardShowsEachCardsStateAndSendsItsClaims()
        {
            using var run = GameRun.InWorldShowing("超级月卡");
            Assert.Contains("OperationEvent:福利_月卡状态", run.SentNames);
            // Keys 1 and 2 are the days left on each card, where 0 disables a card. Keys 3 and 4
            // mark today's claim.
            run.PushSub(SubEventCode.福利_月卡状态, new Dictionary<byte, object> { { 1, 20 }, { 2, 0 }, { 3, 1 }, { 4, 0 } });
            var card = 视图_超级月卡.Instance;
            Assert.Equal((20, true, false, true, false), (card.Card1Remain, card.Card1Enabled, card.Card2Enabled, card.Card1TodayReceived, card.Card2TodayReceived));
            GameRun.Do("视图_超级月卡", "ReceiveCard1Command");
            // ReceiveCard1Command sends the claim even though key 3 marks today's reward as
            // received.
            Assert.NotNull(run.LastSent("OperationEvent:福利_领取月卡奖励一"));
            card.购买月卡("card-30");
            // The purchase sends the given product code as parameter 1.
            Assert.Equal("card-30", run.LastSent("OperationEvent:购买月卡").Parameters[1]);
        }

        [Fact]
        public void TheIngotHistorySignsGainsAndKeepsLossesBalancesAndTimes()
        {
            using var run = GameRun.InWorldShowing("元宝变更记录");
            Assert.Contains("OperationEvent:金币_元宝变更记录", run.SentNames);
            var at = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            // Each row holds the type at key 1, the change at key 2, the balance after it at key
            // 3, and the time at key 4.
            run.PushSub(SubEventCode.金币_元宝变更记录, new Dictionary<byte, object>
            {
                { 1, new[]
                {
                    new Dictionary<byte, object> { { 1, (byte)1 }, { 2, 60 }, { 3, 160 }, { 4, at } },
                    new Dictionary<byte, object> { { 1, (byte)2 }, { 2, -50 }, { 3, 110 }, { 4, at } }
                } }
            });
            var rows = 视图_元宝变更记录.Instance.ViewModelList;
            // A gain gets a leading "+", while a loss keeps its own "-". Balances stay as numbers.
            Assert.Equal(new[] { ("+60", 160, (TransactionTypeCode)1), ("-50", 110, (TransactionTypeCode)2) }, rows.Select(p => (p.Amount, p.Balance, p.TransactionType)));
            Assert.Equal(at, rows[0].CreatedAt);
        }
    }
}
