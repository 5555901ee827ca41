/*
 * Covers the gift code, the daily check-in, the prize wheel and the level-pack views, each opened
 * with GameRun.InWorldShowing before server answers are pushed. Day, PushPrizes and Pack build the
 * byte-keyed dictionaries those answers carry. Prop 9999 is used as an id the tests expect the
 * client to drop. The wheel tests depend on frame-driven spinning: RunUntil with a frame limit
 * waits for a spin to end, and the log line 抽奖结束了 marks each finished spin.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using Peppermint.DataBinding;
using Xunit;

namespace Game.Tests
{
    /// <summary>The gift code, the daily check-in, the prize wheel and the level reward packs.</summary>
    public class RewardTests
    {
        /// <summary>A check-in day: day 1, status 2, prop 3, amount 4.</summary>
        private static Dictionary<byte, object> Day(byte day, byte status, short prop, int amount)
        {
            return new Dictionary<byte, object> { { 1, day }, { 2, status }, { 3, prop }, { 4, amount } };
        }

        /// <summary>The prize list: 7 tokens, score 120, price 20, 3 draws left, ten slots 1..10 and the exchange row 21 (金创药).</summary>
        private static void PushPrizes(GameRun run)
        {
            // Ten prop kinds fill slots 1 to 10 in order, so slot 2 holds 8001.
            var props = new short[] { 3001, 8001, 8002, 5001, 5002, 16, 17, 6001, 6002, 7001 };
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖_奖品列表, new Dictionary<byte, object>
            {
                { 1, 7 }, { 2, 120 }, { 5, 20 }, { 6, (byte)3 },
                { 3, props.Select((p, i) => new Dictionary<byte, object> { { 1, i + 1 }, { 2, p } }).ToArray() },
                { 4, new[] { new Dictionary<byte, object> { { 1, 21 }, { 2, (short)3001 }, { 3, 50 }, { 4, 1 }, { 5, 5 }, { 6, 10 } } } }
            });
        }

        /// <summary>A level pack: award 1, name 2, received 3, props 4.</summary>
        private static Dictionary<byte, object> Pack(short id, string name, bool received, params IntIntItem[] props)
        {
            return new Dictionary<byte, object> { { 1, id }, { 2, name }, { 3, received }, { 4, props } };
        }

        [Fact]
        public void TheGiftCodeViewSendsTheTypedCode()
        {
            using var run = GameRun.InWorldShowing("礼包码");
            // SetValue writes RefCode the way typing would, and the submit sends it as parameter
            // 1.
            BindingUtility.SetValue(视图_礼包码.Instance, "RefCode", "VIP-2026");
            GameRun.Do("视图_礼包码", "SubmitCommand");
            Assert.Equal("VIP-2026", run.LastSent("OperationEvent:Operation_ActivationCodeRequest").Parameters[1]);
        }

        [Fact]
        public void TheCheckInListsTheDaysAndClaimsOrMakesUpTheClickedDay()
        {
            using var run = GameRun.InWorldShowing("每日签到");
            // Opening the view requests the check-in list under code 3105.
            run.LastSent("OperationEvent:3105");
            // Day 1 has status 1 and day 2 status 2, and key 2 carries the check-in count of 2.
            run.PushSub((SubEventCode)3105, new Dictionary<byte, object> { { 1, new[] { Day(1, 1, 3001, 5), Day(2, 2, 5001, 100) } }, { 2, (byte)2 } });
            // Status 2 shows as 补签, and prop 3001 as the 金创药 sprite.
            Assert.Equal(((byte)2, "道具/金创药", 100, DailyCheckinStatus.补签), ((byte)run.Get("视图_每日签到", "CheckinAmount"),
                (string)run.Get("视图_每日签到", "ViewModelList[0].Sprite"), (int)run.Get("视图_每日签到", "ViewModelList[1].Amount"), (DailyCheckinStatus)run.Get("视图_每日签到", "ViewModelList[1].Status")));

            // A status-1 day claims with 3106 and a 补签 day makes up with 3107, each sending the
            // day.
            GameRun.Do("视图_每日签到", "ViewModelList[0].ClickCommand");
            Assert.Equal((byte)1, run.LastSent("OperationEvent:3106").Parameters[1]);
            GameRun.Do("视图_每日签到", "ViewModelList[1].ClickCommand");
            Assert.Equal((byte)2, run.LastSent("OperationEvent:3107").Parameters[1]);
        }

        [Fact]
        public void TheCheckInDropsUnknownPropsSendsNothingForOtherDaysAndKeepsTheGiftDotUntilCleared()
        {
            using var run = GameRun.InWorldShowing("每日签到");
            // Prop 9999 is expected to be dropped, so day 2 never becomes a row.
            run.PushSub((SubEventCode)3105, new Dictionary<byte, object> { { 1, new[] { Day(1, 0, 3001, 5), Day(2, 1, 9999, 1), Day(3, 1, 3001, 5) } } });
            Assert.Equal(new byte[] { 1, 3 }, 视图_每日签到.Instance.ViewModelList.Select(p => p.Day));
            // Day 1 has status 0 and sends nothing, while day 3 sends 3106.
            GameRun.Do("视图_每日签到", "ViewModelList[0].ClickCommand");
            GameRun.Do("视图_每日签到", "ViewModelList[1].ClickCommand");
            Assert.Equal((byte)3, run.LastSent("OperationEvent:3106").Parameters[1]);
            // Only one claim of either kind went out.
            Assert.Single(run.SentNames, p => p == "OperationEvent:3106" || p == "OperationEvent:3107");

            // Event 3435 raises the gift dot, which stays until ClearRedPoint.
            run.PushSub((SubEventCode)3435, new Dictionary<byte, object>());
            Assert.True((bool)run.Get("视图_每日签到", "ShowLevelRedPoint"));
            视图_每日签到.Instance.ClearRedPoint();
            Assert.False((bool)run.Get("视图_每日签到", "ShowLevelRedPoint"));
        }

        [Fact]
        public void TheWheelListsPrizesDrawsExchangesAndStopsOnTheDrawnSlot()
        {
            using var run = GameRun.InWorldShowing("福利抽奖");
            // Opening the wheel requests the prize list.
            run.LastSent("OperationEvent:OPERATION_CODE_福利_抽奖_奖品列表");
            PushPrizes(run);
            var view = 视图_福利抽奖.Instance;
            Assert.Equal((7, 120, 20, 3, 10), (view.LotteryTokenAmount, view.Score, view.Price, view.RemainCount, view.LotteryItemList.Count));
            // Slot 2 (8001) is 九彩云龙珠 with RotationZ 24. The exchange row reads key 4 as 1, key 5
            // as 5 and key 6 as 10.
            Assert.Equal(("九彩云龙珠", 24f, 1, 5, 10), (view.LotteryItemList[1].Name, view.LotteryItemList[1].RotationZ,
                view.ExchangeItemList[0].ExchangeAmount, view.ExchangeItemList[0].ExchangeTotalAmount, view.ExchangeItemList[0].PropAmount));

            // AutoBuyCommand sets the flag that the next draw sends as true.
            GameRun.Do("视图_福利抽奖", "AutoBuyCommand");
            GameRun.Do("视图_福利抽奖", "BuyTenCommand");
            Assert.Equal(true, run.LastSent("OperationEvent:OPERATION_CODE_福利_抽奖_10次").Parameters[1]);
            // An exchange sends the row id 21.
            GameRun.Do("视图_福利抽奖", "ExchangeItemList[0].ExchangeCommand");
            Assert.Equal(21, run.LastSent("OperationEvent:OPERATION_CODE_福利_抽奖积分兑换").Parameters[1]);

            // The ten-draw result names slot 4; the item prompt shows only after the spin stops
            // there.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖_10次, new Dictionary<byte, object> { { 1, 4 }, { 2, new[] { new IntIntItem { Id = 5001, V = 100 } } } });
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "获得道具提示"), 600));
            // Only slot 4 is marked selected.
            Assert.Equal(new[] { 4 }, view.LotteryItemList.Where(p => p.Selected).Select(p => p.Id));
            Assert.Equal(100, run.Get("视图_获得道具提示", "ViewModelList[0].Amount"));
        }

        [Fact]
        public void TheWheelDropsDrawsWhileSpinningAndGivesUpOnADrawnIdWithNoSlot()
        {
            using var run = GameRun.InWorldShowing("福利抽奖");
            PushPrizes(run);
            // Draw id 99 has no slot, so the spin ends without a prompt.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖, new Dictionary<byte, object> { { 1, 99 }, { 2, new[] { new IntIntItem { Id = 5001, V = 100 } } } });
            // This click comes while the spin runs and sends nothing.
            GameRun.Do("视图_福利抽奖", "BuySingleCommand");
            Assert.True(run.RunUntil(() => run.Log.Contains("抽奖结束了"), 1000));
            Assert.False(GameRun.Visible("Level3", "获得道具提示"));

            // After the spin ends, a single draw goes out with auto-buy off, sent as false.
            GameRun.Do("视图_福利抽奖", "BuySingleCommand");
            Assert.Equal(false, run.LastSent("OperationEvent:OPERATION_CODE_福利_抽奖").Parameters[1]);
            // Only that one request exists.
            Assert.Single(run.SentNames, p => p == "OperationEvent:OPERATION_CODE_福利_抽奖");
        }

        [Fact]
        public void TheWheelSpinsOnceForTwoQuickResultsAndGoesOnWhenTheScreenComesBack()
        {
            using var run = GameRun.InWorldShowing("福利抽奖");
            PushPrizes(run);
            var draw = new Dictionary<byte, object> { { 1, 4 }, { 2, new[] { new IntIntItem { Id = 5001, V = 100 } } } };
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖, draw);
            // A second result arrives before the first spin ends.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖, draw);
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "获得道具提示"), 1000));
            run.RunFrames(300);
            // The two results make one spin: a single end line, even after 300 more frames.
            Assert.Single(run.Log, p => p.StartsWith("抽奖结束了"));

            // The object goes inactive mid-spin and the spin goes on once it is active again.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_福利_抽奖, draw);
            run.RunFrames(10);
            // A new spin is deactivated after 10 frames and reactivated 10 frames later.
            视图_福利抽奖.Instance.gameObject.SetActive(false);
            run.RunFrames(10);
            视图_福利抽奖.Instance.gameObject.SetActive(true);
            // A second end line shows the spin finished after reactivation.
            Assert.True(run.RunUntil(() => run.Log.Count(p => p.StartsWith("抽奖结束了")) == 2, 1000));
            GameRun.Do("视图_福利抽奖", "BuySingleCommand");
            // A draw can be sent again once that spin is over.
            Assert.Contains("OperationEvent:OPERATION_CODE_福利_抽奖", run.SentNames);
        }

        [Fact]
        public void TheLevelPacksListAwardsMarkTheRemindedOneAndClaimOnTheServersWord()
        {
            using var run = GameRun.InWorldShowing("等级礼包");
            // Opening the view requests the pack list.
            run.LastSent("OperationEvent:等级礼包_列表");
            // The reminder for award 20 arrives before the list, and the list then marks that row.
            run.PushSub(SubEventCode.等级礼包提醒, new Dictionary<byte, object> { { 1, (short)20 } });
            run.PushSub(SubEventCode.等级礼包_列表, new Dictionary<byte, object> { { 1, new[] {
                Pack(10, "十级礼包", true, new IntIntItem { Id = 3001, V = 5 }),
                Pack(20, "二十级礼包", false, new IntIntItem { Id = 5001, V = 1000 }, new IntIntItem { Id = 9999, V = 1 }) } } });
            var rows = 视图_等级礼包.Instance.ViewModelList;
            // Pack 10 is already received and has no ring, while pack 20 carries the reminder
            // ring.
            Assert.Equal(new[] { ("十级礼包", true, false), ("二十级礼包", false, true) }, rows.Select(p => (p.AwardName, p.Received, p.ShowRedRing)));
            // The 9999 prop is dropped, leaving only the 1000 entry.
            Assert.Equal(1000, Assert.Single(rows[1].PropList).Amount);

            // Clicking sends the claim for 20.
            GameRun.Do("视图_等级礼包", "ViewModelList[1].ClickCommand");
            Assert.Equal((short)20, run.LastSent("OperationEvent:等级礼包_领取").Parameters[1]);
            // The ring clears at once, but Received waits for the server.
            Assert.Equal((false, false), (rows[1].ShowRedRing, rows[1].Received));
            // The server's claim for 20 marks the row as received.
            run.PushSub(SubEventCode.等级礼包_领取, new Dictionary<byte, object> { { 1, (short)20 } });
            Assert.True(rows[1].Received);
        }

        [Fact]
        public void AClaimClearsTheReminderForLaterListsAndAnotherAwardsConfirmationChangesNothing()
        {
            using var run = GameRun.InWorldShowing("等级礼包");
            run.PushSub(SubEventCode.等级礼包提醒, new Dictionary<byte, object> { { 1, (short)20 } });
            var list = new Dictionary<byte, object> { { 1, new[] { Pack(20, "二十级礼包", false) } } };
            run.PushSub(SubEventCode.等级礼包_列表, list);
            // Claiming 20 clears the reminder.
            GameRun.Do("视图_等级礼包", "ViewModelList[0].ClickCommand");
            // The same list pushed again shows no ring.
            run.PushSub(SubEventCode.等级礼包_列表, list);
            // A confirmation for 99 matches no row and changes nothing.
            run.PushSub(SubEventCode.等级礼包_领取, new Dictionary<byte, object> { { 1, (short)99 } });
            var row = Assert.Single(视图_等级礼包.Instance.ViewModelList);
            Assert.Equal((false, false), (row.ShowRedRing, row.Received));
        }
    }
}
