/*
 * The tests run the building detail and upgrade views, the official-rank view and the set-gold
 * dialog by pushing sub-events built with GameRun.Building or PushVip. Then they check countdown
 * strings, requirement rows and sent commands. The upgrade tests read static wood and iron values
 * on 视图_攻城战_SLG, so a test that sets them must reset them. Rows flattens each requirement row into
 * name, content and met flag for one-line comparisons.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Hope.Common.Code;
using Xunit;

namespace Game.Tests
{
    /// <summary>The castle's building detail and upgrade screens, the official rank (VIP) screen and the set-gold dialog.</summary>
    public class SiegeBuildingTests
    {
        /// <summary>The official rank reply: level 1, paid 2, donated 3.</summary>
        private static void PushVip(GameRun run, int level, int pay, int donate)
        {
            run.PushSub(SubEventCode.官职_获取信息, new Dictionary<byte, object> { { 1, level }, { 2, pay }, { 3, donate } });
        }

        private static string[] Rows()
        {
            // Each row becomes "name content met", so one array checks text and flag together.
            return 视图_SLG_建筑物升级.Instance.ResourceList.Select(p => p.ResourceName + " " + p.Content + " " + p.IsMeet).ToArray();
        }

        [Fact]
        public void TheBuildingDetailShowsTheBuildingCountsDownTakesUpdatesAndSendsItsCommands()
        {
            using var run = GameRun.InWorld();
            // The detail view opens itself on this sub-event, without being shown first.
            run.PushSub(SubEventCode.SLG_建筑物详情, GameRun.Building(1, 1, SLGWorkingStatus.升级中, 90));
            var view = 视图_SLG_建筑物详情.Instance;
            Assert.True(GameRun.Visible("Level3", "SLG_建筑物详情"));
            // The pushed 90 seconds shows as 00:01:29. NextLevel is Level + 1.
            Assert.Equal(("主城", (byte)1, (byte)2, "兵力上限+100", "征兵", SLGWorkingStatus.升级中, "00:01:29"),
                (view.BuildingName, view.Level, view.NextLevel, view.BuildingGain, view.MakeButtonName, view.WorkingStatus, view.RemainTimeSpan));
            // Reaching 00:01:27 shows the countdown ticking.
            Assert.True(run.RunUntil(() => view.RemainTimeSpan == "00:01:27", 100));

            // The update replaces level, status and remaining time on the open view.
            run.PushSub(SubEventCode.SLG_建筑物更新, GameRun.Building(1, 2, SLGWorkingStatus.Idle, 10));
            Assert.Equal(((byte)2, SLGWorkingStatus.Idle, "00:00:09"), (view.Level, view.WorkingStatus, view.RemainTimeSpan));
            view.加速完成();
            // The acceleration commands carry building 1's id as parameter 1.
            Assert.Equal(1, run.LastSent("OperationEvent:SLG建筑物加速完成").Parameters[1]);
            view.加速1小时();
            run.LastSent("OperationEvent:SLG建筑物加速1小时");
            view.开始生产();
            Assert.Equal(1, run.LastSent("OperationEvent:SLG建筑物开始生产").Parameters[1]);
            // Starting production closes the detail view.
            Assert.False(GameRun.Visible("Level3", "SLG_建筑物详情"));
            view.领取产出物品();
            run.LastSent("OperationEvent:SLG建筑物领取物品");
        }

        [Fact]
        public void TheDetailCountdownStopsAtZeroAndALevelWithoutARowOpensNothing()
        {
            using var run = GameRun.InWorld();
            // Level 3 of building 2 has no data row, so nothing opens.
            run.PushSub(SubEventCode.SLG_建筑物详情, GameRun.Building(2, 3, SLGWorkingStatus.Idle, 50));
            Assert.False(GameRun.Visible("Level3", "SLG_建筑物详情"));
            run.PushSub(SubEventCode.SLG_建筑物详情, GameRun.Building(2, 1, SLGWorkingStatus.建造中, 2));
            var view = 视图_SLG_建筑物详情.Instance;
            Assert.True(run.RunUntil(() => view.RemainTimeSpan == "00:00:00", 100));
            run.RunFrames(60);
            // After 60 more frames the countdown stays at zero instead of going negative.
            Assert.Equal((0, "00:00:00"), (view.RemainSecond, view.RemainTimeSpan));
        }

        [Fact]
        public void TheDetailsUpgradeButtonOpensTheRequirementsBuildingRowFirstThenTheNeededResourcesAgainstTheCastleStock()
        {
            using var run = GameRun.InWorld();
            // The server answers the upgrade request with the requirement sub-event instead of a
            // normal reply.
            run.Server.OnOperationEvent((short)OperationEventCode.SLG建筑物升级, new Answer { Respond = false }
                .Then(ServerEvent.Sub(SubEventCode.SLG_建筑物升级需求, GameRun.Building(2, 1, SLGWorkingStatus.Idle, 0))));
            // These values are static and outlive the test, hence the reset at the end.
            视图_攻城战_SLG.WoodValue = 60;
            视图_攻城战_SLG.IronValue = 5;
            run.PushSub(SubEventCode.SLG_建筑物详情, GameRun.Building(2, 1, SLGWorkingStatus.Idle, 0));
            视图_SLG_建筑物详情.Instance.升级建筑物();
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "SLG_建筑物升级"), 50));
            // Opening the upgrade view closes the detail view.
            Assert.False(GameRun.Visible("Level3", "SLG_建筑物详情"));

            var view = 视图_SLG_建筑物升级.Instance;
            Assert.Equal(("农田", (byte)1, (byte)2, "粮食+20/时", "00:02:00"), (view.BuildingName, view.Level, view.NextLevel, view.BuildingGain, view.RemainTimeSpan));
            // The building row comes first and compares current with required level. Resources
            // compare the castle stock with the need, so 60 ≥ 50 is met and 5 < 20 is not.
            Assert.Equal(new[] { "主城 Lv.1/Lv.2 False", "木材 60/50 True", "精铁 5/20 False" }, Rows());
            // The building row has no sprite. Resource rows show their resource sprite.
            Assert.Equal(("", false, "攻城战_木材", true), (view.ResourceList[0].Sprite, view.ResourceList[0].ShowSprite, view.ResourceList[1].Sprite, view.ResourceList[1].ShowSprite));
            view.正常升级();
            Assert.Equal(2, run.LastSent("OperationEvent:SLG_升级_常规排队").Parameters[1]);
            // A normal upgrade sends building 2's id and closes the view.
            Assert.False(GameRun.Visible("Level3", "SLG_建筑物升级"));
            视图_攻城战_SLG.WoodValue = 视图_攻城战_SLG.IronValue = 0;
        }

        [Fact]
        public void ABusyBuildingWarnsButStillOpensAndCountsDownItsUpgradeAndInstantCompletionSendsIt()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.SLG_建筑物升级需求, GameRun.Building(1, 1, SLGWorkingStatus.Upgrade_Working, 100));
            var view = 视图_SLG_建筑物升级.Instance;
            // A busy building posts a bubble message but still opens the screen.
            Assert.Equal("该建筑物不可升级", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            Assert.True(GameRun.Visible("Level3", "SLG_建筑物升级"));
            Assert.Equal("00:05:00", view.RemainTimeSpan);
            // After starting at 00:05:00, within 100 frames it reads 00:01:38, below the pushed
            // 100 seconds.
            Assert.True(run.RunUntil(() => view.RemainTimeSpan == "00:01:38", 100));
            Assert.Equal(4, view.ResourceList.Count);
            // Instant completion sends building 1's id.
            view.立即完成();
            Assert.Equal(1, run.LastSent("OperationEvent:SLG_升级_立即生效").Parameters[1]);
        }

        [Fact]
        public void AtTheTopLevelTheUpgradeScreenStaysShut()
        {
            using var run = GameRun.InWorld();
            // Level 2 is the top for building 1, so the requirement reply opens nothing and leaves
            // the list empty.
            run.PushSub(SubEventCode.SLG_建筑物升级需求, GameRun.Building(1, 2, SLGWorkingStatus.Idle, 0));
            Assert.False(GameRun.Visible("Level3", "SLG_建筑物升级"));
            Assert.Empty(视图_SLG_建筑物升级.Instance.ResourceList);
        }

        [Fact]
        public void TheRankScreenAsksForTheRankShowsItsBarsSendsItsClaimsAndOpensTheRankBoard()
        {
            using var run = GameRun.InWorld();
            var view = 视图_官职系统.Instance;
            // Before any reply, the view shows the first rank with its daily silver and crystal
            // amounts.
            Assert.Equal(("县令", 1000, 10), (view.VipName, view.SliverDayAmount, view.CrystalDayAmount));
            Doozy.Engine.UI.UIView.ShowView("Level3", "官职系统");
            // Showing the view sends the info request.
            run.LastSent("OperationEvent:官职_获取信息");
            PushVip(run, 2, 250, 100);
            // The bars measure against the next rank's needs, 2000 paid and 1000 donated.
            Assert.Equal(("太守", "太守", "充值500元宝并捐献200元宝", "充值2000元宝并捐献1000元宝", true), (view.VipName, view.ActiveVipName, view.VipNeed, view.NextNeed, view.ActiveLevel));
            // PayBar is 250 / 2000 = 0.125 and DonateBar is 100 / 1000 = 0.1.
            Assert.Equal((250, 2000, 0.125f, 100, 1000, 0.1f), (view.PayAmount, view.PayMaxAmount, view.PayBar, view.DonateAmount, view.DonateMaxAmount, view.DonateBar));

            GameRun.Do("视图_官职系统", "ReceiveSliverCommand");
            run.LastSent("OperationEvent:官职_领取银币");
            GameRun.Do("视图_官职系统", "ReceiveCrystalCommand");
            run.LastSent("OperationEvent:官职_领取元宝");
            GameRun.Do("视图_官职系统", "DonateCommand");
            run.LastSent("OperationEvent:官职_捐献银币");
            GameRun.Do("视图_官职系统", "ReturnCommand");
            run.LastSent("OperationEvent:官职_退还银币");
            view.官职排行榜();
            run.RunFrames(2);
            // The rank screen opens the board on the rank list and sends RankList7.
            Assert.True(GameRun.Visible("Level3", "排行榜"));
            Assert.Equal(视图_排行榜.RankTypeCode.官职排行榜, 视图_排行榜.Instance.RankType);
            run.LastSent("OperationEvent:RankList7");
        }

        [Fact]
        public void BrowsingWrapsAtBothEndsAndKeepsTheBarsOnTheRankAboveThePlayers()
        {
            using var run = GameRun.InWorldShowing("官职系统");
            PushVip(run, 2, 250, 100);
            var view = 视图_官职系统.Instance;
            GameRun.Do("视图_官职系统", "NextCommand");
            // Browsing changes only VipName. The active rank and PayMaxAmount stay on the player's
            // rank and the one above it.
            Assert.Equal(("丞相", "太守", false, 2000), (view.VipName, view.ActiveVipName, view.ActiveLevel, view.PayMaxAmount));
            GameRun.Do("视图_官职系统", "NextCommand");
            // Next from 丞相 wraps to 县令.
            Assert.Equal("县令", view.VipName);
            GameRun.Do("视图_官职系统", "LastCommand");
            // Last from 县令 wraps to 丞相.
            Assert.Equal("丞相", view.VipName);
        }

        [Fact]
        public void AtTheTopRankTheNextNeedSaysSoAndTheBarsMeasureAgainstTheTopRank()
        {
            using var run = GameRun.InWorldShowing("官职系统");
            PushVip(run, 3, 3000, 500);
            var view = 视图_官职系统.Instance;
            // At the top rank there is no next rank, so the bars use 丞相's own needs. That gives
            // 3000 / 2000 = 1.5 and 500 / 1000 = 0.5, with no cap at 1.
            Assert.Equal(("丞相", "已达到最高官职", 1.5f, 0.5f), (view.VipName, view.NextNeed, view.PayBar, view.DonateBar));
        }

        [Fact]
        public void TheSetGoldDialogSendsThePlayerAndAmountAndCloses()
        {
            using var run = GameRun.InWorldShowing("皇宫挑战输入框");
            var view = 视图_皇宫挑战输入框.Instance;
            view.PlayerId = 7;
            view.GoldAmount = 500;
            GameRun.Do("视图_皇宫挑战输入框", "SubmitCommand");
            var sent = run.LastSent("OperationEvent:Operation_Game_SetGold").Parameters;
            // Player id and amount go out as parameters 1 and 2, and the dialog closes.
            Assert.Equal((7, 500), ((int)sent[1], (int)sent[2]));
            Assert.False(GameRun.Visible("Level3", "皇宫挑战输入框"));
        }

        [Fact]
        public void ANegativeValueSendsNothingAndKeepsTheDialogOpenUntilClosed()
        {
            using var run = GameRun.InWorldShowing("皇宫挑战输入框");
            视图_皇宫挑战输入框.Instance.GoldAmount = -1;
            // A negative amount sends nothing and leaves the dialog open.
            GameRun.Do("视图_皇宫挑战输入框", "SubmitCommand");
            Assert.True(GameRun.Visible("Level3", "皇宫挑战输入框"));
            GameRun.Do("视图_皇宫挑战输入框", "CloseCommand");
            Assert.False(GameRun.Visible("Level3", "皇宫挑战输入框"));
            // Five more frames check that no delayed send follows the close.
            run.RunFrames(5);
            Assert.DoesNotContain("OperationEvent:Operation_Game_SetGold", run.SentNames);
        }
    }
}
