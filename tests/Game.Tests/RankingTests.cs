/*
 * Each test shows a view through GameRun, checks the request it sends, pushes a keyed sub-event
 * reply, and asserts the view's bound properties. Row, PushTower and PushLeague build those
 * replies, so any key change in a contract must be mirrored in these helpers. Several tests open
 * 视图_排行榜 from another view, then check both its RankType and the RankList request it sends, so the
 * two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Xunit;

namespace Game.Tests
{
    /// <summary>The leaderboards, the tower climb and the personal league.</summary>
    public class RankingTests
    {
        /// <summary>A board row as the rank item contracts read it: rank 1, player 2, guild 3, value 4 (floor, score, VIP id...).</summary>
        private static Dictionary<byte, object> Row(int rank, string player, int value)
        {
            // The guild at key 3 is fixed, so every row yields the same FactionName. A test that
            // needs a missing guild builds its own dictionary, as the castle-board test does.
            return new Dictionary<byte, object> { { 1, rank }, { 2, player }, { 3, "逍遥派" }, { 4, value } };
        }

        /// <summary>The tower page: cleared floor 1, top-three rows 2, reward prop ids 3, my rank 4, days left 5.</summary>
        private static void PushTower(GameRun run, byte cleared, short rank, params Dictionary<byte, object>[] top)
        {
            // Key 2 takes the rows as they are passed. A slot is filled only by a row whose key 1
            // names its rank, so no row has to be given for an empty slot.
            run.PushSub(SubEventCode.通天塔_页面数据, new Dictionary<byte, object>
            {
                { 1, cleared }, { 2, top }, { 3, new short[] { 3001, 9999 } }, { 4, rank }, { 5, (byte)3 }
            });
        }

        /// <summary>The league page: 2 today, countdown 2, end 3, matching 4, rank 5, score 6, rows 7 (林月如 first with 300).</summary>
        private static void PushLeague(GameRun run, short seconds, bool matching)
        {
            // The countdown at key 2 is in seconds, and key 3 is a DateTime that the view formats
            // into EndDate.
            run.PushSub(SubEventCode.个人联赛_页面数据, new Dictionary<byte, object>
            {
                { 1, (byte)2 }, { 2, seconds }, { 3, new DateTime(2026, 12, 1, 10, 0, 0) }, { 4, matching }, { 5, (byte)4 }, { 6, (short)120 },
                { 7, new[] { new Dictionary<byte, object> { { 1, (byte)1 }, { 2, "林月如" }, { 3, (short)300 } } } }
            });
        }

        [Fact]
        public void TheTowerShowsTheFloorsTopThreeAndRewardsChallengesAndOpensTheTowerBoard()
        {
            // Showing the view sends the page request by itself, which is why LastSent can check
            // it before any reply is pushed.
            using var run = GameRun.InWorldShowing("通天塔");
            run.LastSent("OperationEvent:通天塔_页面数据");
            // Cleared floor 7 gives current floor 8. The single row names rank 2, so it lands in
            // RankItemList[1] and slot 0 stays inactive.
            PushTower(run, 7, 0, new Dictionary<byte, object> { { 1, (byte)2 }, { 2, "林月如" }, { 3, (byte)12 }, { 4, (byte)3 } });
            var view = 视图_通天塔.Instance;
            Assert.Equal(8, view.Floor);
            // Past the seventh floor, the floor list is a block of ten that starts at the current
            // floor, here floors 8 through 17.
            Assert.Equal(Enumerable.Range(8, 10), view.FloorItemList.Select(p => p.Floor));
            Assert.Equal(视图_通天塔.FloorStatusType.进行中, view.FloorItemList[0].Status);
            // The Award text comes from the view itself, not from the pushed row, which carries no
            // reward field.
            Assert.Equal(("林月如", (byte)12, "元宝x300", false), (view.RankItemList[1].PlayerName, view.RankItemList[1].MaxFloor, view.RankItemList[1].Award, view.RankItemList[0].Active));
            // Rank 0 reads as 未入榜. Only one of the two pushed prop ids, 3001 and 9999, yields a
            // prop item.
            Assert.Equal((1, "未入榜", (byte)3), (view.PropItemList.Count, view.Rank, view.RemainDays));

            view.开始挑战();
            var challenge = run.LastSent("OperationEvent:进入秘境").Parameters;
            // The challenge goes out as a 进入秘境 request whose first two parameters are the bytes
            // asserted here.
            Assert.Equal(((byte)2, (byte)110), ((byte)challenge[1], (byte)challenge[2]));
            view.查看通天塔排行();
            // Two frames let the board open and send its request before the checks run.
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "排行榜"));
            Assert.Equal(视图_排行榜.RankTypeCode.通天塔榜, 视图_排行榜.Instance.RankType);
            run.LastSent("OperationEvent:RankList5");
        }

        [Fact]
        public void TheSeventhFloorStaysInTheFirstBlockAndANewPageHidesTopSlotsItNoLongerNames()
        {
            using var run = GameRun.InWorldShowing("通天塔");
            // The two pushes replace each other. The second one names only rank 3, so it must hide
            // the slot-1 row left by the first.
            PushTower(run, 6, 0, new Dictionary<byte, object> { { 1, (byte)1 }, { 2, "林月如" } });
            PushTower(run, 6, 5, new Dictionary<byte, object> { { 1, (byte)3 }, { 2, "赵灵儿" } });
            var view = 视图_通天塔.Instance;
            // With 6 floors cleared, the current floor is 7, and the list still starts at floor 1.
            Assert.Equal((1, 7), (view.FloorItemList[0].Floor, view.Floor));
            // Index 5 is floor 6 (cleared), index 6 is floor 7 (current), and index 7 is floor 8
            // (not reached).
            Assert.Equal((视图_通天塔.FloorStatusType.已完成, 视图_通天塔.FloorStatusType.进行中, 视图_通天塔.FloorStatusType.未达到),
                (view.FloorItemList[5].Status, view.FloorItemList[6].Status, view.FloorItemList[7].Status));
            // Slot 0 goes inactive because the newest page has no rank-1 row. A nonzero rank shows
            // as its number, so 5 becomes "5".
            Assert.Equal((false, true, "5"), (view.RankItemList[0].Active, view.RankItemList[2].Active, view.Rank));
        }

        [Fact]
        public void TheLeagueAsksForItsPageCountsDownMatchesOpensItsBoardAndCancelsOnHide()
        {
            using var run = GameRun.InWorldShowing("个人联赛");
            // Showing the league first sends a 个人联赛_菜单 request with 返回, before any page data
            // arrives.
            var back = run.LastSent("OperationEvent:个人联赛_菜单").Parameters;
            Assert.Equal(((byte)1, (byte)ActivityPersonalLeagueMenu.返回), ((byte)back[1], (byte)back[2]));
            PushLeague(run, 3700, false);
            var view = 视图_个人联赛.Instance;
            // Score reaches the view as a short and is compared here as an int. EndDate is
            // formatted with 年, 月 and 日 markers and a 24-hour time.
            Assert.Equal(((byte)2, "2026年12月01日10:00:00", (byte)4, 120), (view.TodayAmount, view.EndDate, view.Rank, view.Score));
            Assert.Equal(("林月如", 300), (view.RankItemList[0].PlayerName, view.RankItemList[0].Score));
            // 3700 seconds is 1 h 1 min 40 s, so one tick of countdown brings it to 01:01:39.
            Assert.True(run.RunUntil(() => view.RemainString == "01:01:39", 100));

            GameRun.Do("视图_个人联赛", "MatchCommand");
            // With matching off, MatchCommand sends 自动挑战 as the second menu request.
            Assert.Equal((byte)ActivityPersonalLeagueMenu.自动挑战, (byte)run.Nth("OperationEvent:个人联赛_菜单", 2)[2]);
            view.查看排名();
            run.RunFrames(2);
            Assert.Equal(视图_排行榜.RankTypeCode.个人联赛榜, 视图_排行榜.Instance.RankType);
            run.LastSent("OperationEvent:RankList3");
            // Hiding the view cancels matching, which is the third menu request.
            Doozy.Engine.UI.UIView.HideView("Level3", "个人联赛");
            Assert.Equal((byte)ActivityPersonalLeagueMenu.取消匹配, (byte)run.Nth("OperationEvent:个人联赛_菜单", 3)[2]);
        }

        [Fact]
        public void WhileMatchingTheButtonCancelsTheCancelButtonGoesThroughTheActivityMenuAndNoTimeLeftShowsNotStarted()
        {
            using var run = GameRun.InWorldShowing("个人联赛");
            // Zero seconds left and matching already on set up both the cancel branch and the 未开始
            // text.
            PushLeague(run, 0, true);
            // With matching on, the same MatchCommand sends 取消匹配 instead of 自动挑战.
            GameRun.Do("视图_个人联赛", "MatchCommand");
            Assert.Equal((byte)ActivityPersonalLeagueMenu.取消匹配, (byte)run.Nth("OperationEvent:个人联赛_菜单", 2)[2]);
            GameRun.Do("视图_个人联赛", "CancelCommand");
            // CancelCommand does not use 个人联赛_菜单. It goes through InvokeActivityMenu with the same
            // first byte.
            var cancel = run.LastSent("OperationEvent:InvokeActivityMenu").Parameters;
            Assert.Equal(((byte)1, (byte)ActivityPersonalLeagueMenu.取消匹配), ((byte)cancel[1], (byte)cancel[2]));
            Assert.True(run.RunUntil(() => 视图_个人联赛.Instance.RemainString == "未开始", 100));
        }

        [Fact]
        public void TheLeagueBoardListsItsRowsAndMyOwnEntry()
        {
            using var run = GameRun.InWorldShowing("个人联赛");
            视图_个人联赛.Instance.查看排名();
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "排行榜"));
            run.LastSent("OperationEvent:RankList3");
            // Key 1 holds the board rows and key 2 holds my own entry, which fills the header
            // fields.
            run.PushSub(SubEventCode.RankList3, new Dictionary<byte, object> { { 1, new[] { Row(1, "林月如", 300), Row(2, "李逍遥", 120) } }, { 2, Row(2, "李逍遥", 120) } });
            var board = 视图_排行榜.Instance;
            Assert.Equal(new[] { "林月如:300", "李逍遥:120" }, board.个人联赛榜.Select(p => p.PlayerName + ":" + p.RankValue));
            // Rank and value become strings. AnimalName falls back to "-" because the entry has no
            // key 5.
            Assert.Equal(("2", "120", "逍遥派", "李逍遥", "-"), (board.Rank, board.RankValue, board.FactionName, board.PlayerName, board.AnimalName));
        }

        [Fact]
        public void OpenedPlainlyItAsksForTheCastleBoardTheLastReplyOwnsMyEntryUnknownTitlesAreDroppedAndUnknownButtonsAskNothing()
        {
            using var run = GameRun.InWorldShowing("排行榜");
            var board = 视图_排行榜.Instance;
            // Opening the view plainly has already asked for RankList8. This button switches to
            // the RankList2 board.
            board.点击排行榜按钮("武将战力榜");
            // The empty row array leaves the board list empty while my entry still fills the
            // header.
            run.PushSub(SubEventCode.RankList2, new Dictionary<byte, object>
            {
                { 1, new object[0] }, { 2, new Dictionary<byte, object> { { 1, 7 }, { 2, "李逍遥" }, { 4, 1800 }, { 5, "曹操" } } }
            });
            // With no key 3 in the entry, FactionName falls back to "-", and key 5 gives
            // AnimalName.
            Assert.Equal(("7", "1800", "-", "曹操"), (board.Rank, board.RankValue, board.FactionName, board.AnimalName));

            board.点击排行榜按钮("官职排行榜");
            run.LastSent("OperationEvent:RankList7");
            run.PushSub(SubEventCode.RankList7, new Dictionary<byte, object> { { 1, new[] { Row(1, "林月如", 2), Row(2, "赵灵儿", 9) } } });
            // A row value maps to a title name, so 2 shows as 太守. The row with value 9 has no
            // title and is dropped.
            Assert.Equal(new[] { "林月如:太守" }, board.官职排行榜.Select(p => p.PlayerName + ":" + p.RankValue));
            // This reply has no key 2, so my entry resets: rank and guild become "-", the value
            // becomes 布衣 and the name becomes empty.
            Assert.Equal(("-", "布衣", "-", "-", ""), (board.Rank, board.RankValue, board.FactionName, board.AnimalName, board.PlayerName));

            board.点击排行榜按钮("富豪榜");
            // An unknown button leaves RankType as it was and sends no request.
            Assert.Equal(视图_排行榜.RankTypeCode.官职排行榜, board.RankType);
            board.点击排行榜按钮("城堡等级榜");
            // Pressing the first board again sends a second RankList8 rather than reusing the
            // earlier reply.
            run.Nth("OperationEvent:RankList8", 2);
            // Substring(23) removes "OperationEvent:RankList", which is 15 + 8 characters. The
            // order shows the plain open, the three known buttons and nothing for 富豪榜.
            Assert.Equal(new[] { "8", "2", "7", "8" }, run.SentNames.Where(p => p.StartsWith("OperationEvent:RankList")).Select(p => p.Substring(23)));
        }
    }
}
