/*
 * Drives the siege-map popups through GameRun. Each test pushes a server sub-event built by the
 * helpers below, either serialized contracts or raw byte-keyed dictionaries. It then reads the
 * popup's view model and checks the operation events the popup sends back with LastSent or Nth.
 * The helpers fix the payload keys each popup reads, so a key change in a view must be mirrored
 * here. Some popups turn 视图_攻城战_SLG.EnableDrag off while they are shown and back on when they
 * close, so the tests check that flag next to visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The strategy-map popups: searches, tile detail and action menu, march setup, report list and detail.</summary>
    public class SiegeMapTests
    {
        /// <summary>
        /// Serves as a tile owner, a busy commander and every report's Id, so a report row's click
        /// is expected to send this value.
        /// </summary>
        private static readonly ObjectId Master = ObjectId.Parse("65a1b2c3d4e5f60718293a4c");
        private static readonly ObjectId Hero = ObjectId.Parse("65a1b2c3d4e5f60718293a4d");

        /// <summary>Tile (X, Y) of 林月如 (逍遥), 木材 level 2, 18000 an hour (one a tick), 1000 left, 10 taken.</summary>
        private static Dictionary<byte, object> Land(short x, short y)
        {
            return NetworkDataContract<LandInfo>.Serialize(new LandInfo
            {
                Lv = new LandVector(x, y), MasterId = Master, MasterName = "林月如", FactionShortName = "逍遥", Level = 2,
                ResourceType = SLGResourceType.木材, BaseSpeed = 18000, TotalRemain = 1000, TotalCollected = 10
            });
        }

        /// <summary>The tile detail: tile 1, menu ids 2, travel seconds 3.</summary>
        private static void PushDetail(GameRun run, short y, params byte[] menus)
        {
            // The 125 travel seconds are expected back as "00:02:05": two minutes and five
            // seconds.
            run.PushSub(SubEventCode.SLG_地块详情, new Dictionary<byte, object> { { 1, Land(3, y) }, { 2, menus }, { 3, 125 } });
        }

        /// <summary>A commander row: id 1, animal type 2, power 3, name 4, busy 5, level 6.</summary>
        private static Dictionary<byte, object> Commander(ObjectId id, short type, bool busy)
        {
            // The animal type at key 2 picks the avatar: type 2 shows "avatar_202", and type 99
            // gets no row at all. A busy row gets no click command.
            return new Dictionary<byte, object> { { 1, id }, { 2, type }, { 3, 900 }, { 4, "孟德" }, { 5, busy }, { 6, 12 } };
        }

        /// <summary>The march setup: target 1, seconds 2, action 3 (采集), commanders 4, troop cap 5, castle 7, alliance 8.</summary>
        private static void PushSetup(GameRun run, params Dictionary<byte, object>[] commanders)
        {
            // The 90 seconds read back as "00:01:30". The troop cap of 500 is also the starting
            // value of SoldierBar.
            run.PushSub(SubEventCode.SLG_出征设置, new Dictionary<byte, object>
            {
                { 1, new LandVector(3, 7) }, { 2, 90 }, { 3, (byte)FormationAction.采集 }, { 4, commanders }, { 5, 500 }, { 7, "洛阳" }, { 8, "逍遥" }
            });
        }

        private static Dictionary<byte, object> Report(string title, bool win)
        {
            return NetworkDataContract<SLGFormationLogInfo>.Serialize(new SLGFormationLogInfo
            {
                Id = Master, Title = title, Content = "攻打(3,7)", Win = win, CreatedAt = new DateTime(2026, 12, 1), LandVector = new LandVector(3, 7)
            });
        }

        private static void PushReports(GameRun run, FormationAction action, params Dictionary<byte, object>[] rows)
        {
            // Key 1 says which report kind the rows belong to, and that kind decides which of the
            // view's three lists they replace.
            run.PushSub(SubEventCode.SLG_战报_列表, new Dictionary<byte, object> { { 1, (byte)action }, { 2, rows } });
        }

        /// <summary>The region answer (region 1, no tiles) with the close flags at keys 3 and ParameterCode.Flag.</summary>
        private static void PushOuterMap(GameRun run, bool key3, bool flag)
        {
            // With both flags false nothing closes. Key 3 closes only part of the popups, while
            // ParameterCode.Flag leaves none visible and turns dragging back on.
            run.PushSub(SubEventCode.SLG_城外信息, new Dictionary<byte, object>
            {
                { 1, new LandRegion(1, 1) }, { 2, new Dictionary<byte, object>[0] }, { 3, key3 }, { ParameterCode.Flag, flag }
            });
        }

        [Fact]
        public void TheCoordinateSearchStopsDraggingAndSendsTheTypedTile()
        {
            // Merely showing the coordinate search turns map dragging off.
            using var run = GameRun.InWorldShowing("SLG_搜索坐标");
            Assert.False(视图_攻城战_SLG.EnableDrag);
            视图_SLG_搜索坐标.Instance.搜索坐标();
            // Nothing is typed in this test, so (100, 50) is the tile the search view holds on its
            // own.
            Assert.Equal(new LandVector(100, 50), run.LastSent("OperationEvent:SLG出城_坐标").Parameters[1]);
        }

        [Fact]
        public void TheResourceSearchSendsThePickedResource()
        {
            using var run = GameRun.InWorldShowing("SLG_搜索资源");
            视图_SLG_搜索资源.Instance.ClickPageTab("矿石");
            视图_SLG_搜索资源.Instance.搜索资源();
            Assert.Equal((byte)SLGResourceType.矿石, run.LastSent("OperationEvent:SLG_城中搜索开始").Parameters[1]);
        }

        [Fact]
        public void AnUnknownTabFallsBackToGrainAndToAttackReports()
        {
            using var run = GameRun.InWorldShowing("SLG_战报列表");
            // The resource view's ResourceType becomes 粮食 after 铜矿, a tab it does not know, even
            // though 木材 was picked just before.
            视图_SLG_搜索资源.Instance.ClickPageTab("木材");
            视图_SLG_搜索资源.Instance.ClickPageTab("铜矿");
            Assert.Equal(SLGResourceType.粮食, 视图_SLG_搜索资源.Instance.ResourceType);
            视图_SLG_战报列表.Instance.ClickPageTab("侦查");
            视图_SLG_战报列表.Instance.ClickPageTab("全部");
            // The first 战报列表 request goes out when the list is shown. 侦查 makes the second request
            // with byte 3, and the unknown 全部 tab makes the third with byte 1, the same kind the
            // list asks for when it opens.
            Assert.Equal(new object[] { (byte)3, (byte)1 }, new[] { run.Nth("OperationEvent:SLG战报列表", 2)[1], run.Nth("OperationEvent:SLG战报列表", 3)[1] });
        }

        [Fact]
        public void TheTileDetailShowsTheTileCountsCollectionAndSendsTheChosenMenu()
        {
            using var run = GameRun.InWorld();
            PushDetail(run, 7, 3, 4);
            var view = 视图_SLG_地块详情.Instance;
            Assert.True(GameRun.Visible("Level3", "SLG_地块详情"));
            // Showing the detail turns dragging off and formats the 125 travel seconds as
            // "00:02:05".
            Assert.Equal(("林月如", "逍遥", (byte)2, SLGResourceType.木材, "00:02:05", false), (view.MasterName, view.ShortName, view.ResourceLevel,
                view.ResourceType, view.DistanceInfo, 视图_攻城战_SLG.EnableDrag));
            // Ids up to 3 are icons without a label; higher ids are labelled on the round background.
            Assert.Equal((false, "3", true, "圆形深色背景"), (view.MenuList[0].ShowName, view.MenuList[0].Sprite, view.MenuList[1].ShowName, view.MenuList[1].Sprite));
            // Collection counts up from the 10 already taken at one a tick, so the loop waits
            // until three ticks have passed.
            Assert.True(run.RunUntil(() => view.CollectedAmount >= 13, 100));
            // Three collected means three fewer left: 1000 - 3 = 997, so RemainAmount drops as
            // CollectedAmount rises.
            Assert.Equal(997, view.RemainAmount);

            // Clicking the second menu sends its id 4 together with the shown tile. It also closes
            // the detail and turns dragging back on.
            GameRun.Do("视图_SLG_地块详情", "MenuList[1].ClickCommand");
            var menu = run.LastSent("OperationEvent:SLG开放菜单").Parameters;
            Assert.Equal((new LandVector(3, 7), (byte)4), ((LandVector)menu[1], (byte)menu[2]));
            Assert.False(GameRun.Visible("Level3", "SLG_地块详情"));
            Assert.True(视图_攻城战_SLG.EnableDrag);
        }

        [Fact]
        public void ATileUpdateReRequestsTheDetailOnlyForTheShownTileWhileShown()
        {
            using var run = GameRun.InWorld();
            PushDetail(run, 7, 1);
            // An update for (3, 8) must not re-request, because the shown tile is (3, 7).
            run.PushSub(SubEventCode.SLG_地块更新, new Dictionary<byte, object> { { 1, Land(3, 8) } });
            run.PushSub(SubEventCode.SLG_地块更新, new Dictionary<byte, object> { { 1, Land(3, 7) } });
            Doozy.Engine.UI.UIView.HideView("Level3", "SLG_地块详情");
            // The detail is hidden by now, so this matching update must not re-request either.
            run.PushSub(SubEventCode.SLG_地块更新, new Dictionary<byte, object> { { 1, Land(3, 7) } });
            Assert.Equal(new LandVector(3, 7), run.Nth("OperationEvent:查看地块", 1)[1]);
            // No second 查看地块 is sent within 30 waits, so only the shown tile's update while shown
            // produced a request.
            Assert.False(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:查看地块") > 1, 30));
        }

        [Fact]
        public void TheTileMenuOpensOnTheTileEventAndSendsTheTileAndAction()
        {
            using var run = GameRun.InWorld();
            // Key 2 holds the action ids, and the menu lists them as names "1" and "2".
            run.PushSub(SubEventCode.SLG_地块操作, new Dictionary<byte, object> { { 1, Land(4, 8) }, { 2, new byte[] { 1, 2 } } });
            Assert.True(GameRun.Visible("Level3", "SLG_战略地图"));
            Assert.Equal(new[] { "1", "2" }, 视图_SLG_战略地图.Instance.MenuList.Select(p => p.Name));
            GameRun.Do("视图_SLG_战略地图", "MenuList[1].ClickCommand");
            var step = run.LastSent("OperationEvent:SLG踩地块").Parameters;
            // The second entry sends action 2 for tile (4, 8), and the menu closes.
            Assert.Equal((new LandVector(4, 8), (byte)2), ((LandVector)step[1], (byte)step[2]));
            Assert.False(GameRun.Visible("Level3", "SLG_战略地图"));
        }

        [Fact]
        public void TheMarchSetupShowsTargetAndCommandersAndSendsTheChosenMarch()
        {
            using var run = GameRun.InWorld();
            // Only the first commander is free; the second is marked busy.
            PushSetup(run, Commander(Hero, 2, false), Commander(Master, 3, true));
            var view = 视图_SLG_出征设置.Instance;
            Assert.True(GameRun.Visible("Level3", "SLG_出征设置"));
            Assert.Equal(("洛阳", new LandVector(3, 7), "00:01:30", 500f), (view.TargetLandVm.Name, view.TargetLandVm.Lv, view.RemainTimeSpan, view.SoldierBar));
            Assert.Equal(("avatar_202", "孟德", 900), (view.AnimalList[0].Sprite, view.AnimalList[0].Name, view.AnimalList[0].Power));

            // Clicking the free commander selects it, so the march carries exactly Hero's id.
            GameRun.Do("视图_SLG_出征设置", "AnimalList[0].ClickCommand");
            // The bar's slider starts at the cap, so an untouched march sends every troop.
            view.出征();
            var march = run.LastSent("OperationEvent:SLG_作出行军").Parameters;
            // Key 2 goes through Convert.ToByte because only its byte value is checked here. Key 4
            // is the troop count, which equals the 500 cap while the slider is untouched.
            Assert.Equal((new LandVector(3, 7), (byte)FormationAction.采集, 500), ((LandVector)march[1], Convert.ToByte(march[2]), (int)march[4]));
            Assert.Equal(new[] { Hero }, ((Array)march[3]).Cast<ObjectId>());
            Assert.False(GameRun.Visible("Level3", "SLG_出征设置"));

            // The bar is a float, but the count is truncated: 37.8 shows as "37/500" and sends 37.
            view.SoldierBar = 37.8f;
            Assert.Equal("37/500", view.SoldierSelected);
            view.出征();
            // A second march can be sent after the first one closed the view, and it uses the new
            // bar value.
            Assert.Equal(37, (int)run.Nth("OperationEvent:SLG_作出行军", 2)[4]);
        }

        [Fact]
        public void AMarchWithoutAFreeCommanderOnlyShowsABubbleAndUnknownCommandersAreLeftOut()
        {
            using var run = GameRun.InWorld();
            // The busy commander gets a row without a click command, and the type-99 commander
            // gets no row, so nothing can be picked.
            PushSetup(run, Commander(Master, 3, true), Commander(Hero, 99, false));
            var view = 视图_SLG_出征设置.Instance;
            Assert.Equal(1, view.AnimalList.Count);
            Assert.Null(view.AnimalList[0].ClickCommand);
            // With no commander selected, 出征 only posts the bubble message: nothing is sent and
            // the setup stays open.
            view.出征();
            Assert.Equal("请至少选择一个武将", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            Assert.False(run.RunUntil(() => run.SentNames.Contains("OperationEvent:SLG_作出行军"), 30));
            Assert.True(GameRun.Visible("Level3", "SLG_出征设置"));
        }

        [Fact]
        public void TheReportListAsksForAttackReportsAndARowAsksForItsDetail()
        {
            using var run = GameRun.InWorldShowing("SLG_战报列表");
            // Showing the list asks for 进攻 reports before any tab is clicked.
            Assert.Equal((byte)FormationAction.进攻, run.LastSent("OperationEvent:SLG战报列表").Parameters[1]);
            PushReports(run, FormationAction.进攻, Report("攻占洛阳", true));
            Assert.Equal(("攻占洛阳", true), (视图_SLG_战报列表.Instance.战斗报告[0].Title, 视图_SLG_战报列表.Instance.战斗报告[0].Win));
            GameRun.Do("视图_SLG_战报列表", "战斗报告[0].ClickCommand");
            Assert.Equal(Master, run.LastSent("OperationEvent:SLG战报详情").Parameters[1]);
        }

        [Fact]
        public void EachReportKindFillsOnlyItsOwnListAndANewAnswerReplacesIt()
        {
            using var run = GameRun.InWorldShowing("SLG_战报列表");
            var view = 视图_SLG_战报列表.Instance;
            // Two 进攻 rows fill 战斗报告 only. The single 采集 row goes to 采集报告.
            PushReports(run, FormationAction.进攻, Report("攻占洛阳", true), Report("败走长安", false));
            PushReports(run, FormationAction.采集, Report("采集木材", true));
            PushReports(run, FormationAction.侦查, Report("侦查许昌", true));
            // The second 侦查 answer replaces the first instead of adding to it, so 侦查报告 ends with
            // one row.
            PushReports(run, FormationAction.侦查, Report("侦查洛阳", false));
            Assert.Equal((2, "采集木材", "侦查洛阳"), (view.战斗报告.Count, view.采集报告.Single().Title, view.侦查报告.Single().Title));
        }

        [Fact]
        public void TheReportDetailShowsTheBriefAndBothSides()
        {
            using var run = GameRun.InWorld();
            // Builds one side of the battle; only the owner name and the troops lost differ
            // between the two sides.
            var side = new Func<string, int, Dictionary<byte, object>>((name, lost) => NetworkDataContract<SLGBattleLogItemInfo>.Serialize(
                new SLGBattleLogItemInfo { OwnerName = name, LandVector = new LandVector(3, 7), SoldierTotalAmount = 500, SoldierLoseAmount = lost, GetWood = 40 }));
            // Key 1 is the brief, key 2 the attacker and key 3 the defender.
            run.PushSub(SubEventCode.SLG_战报_详情, new Dictionary<byte, object> { { 1, Report("攻占洛阳", true) }, { 2, side("李逍遥", 20) }, { 3, side("林月如", 300) } });
            var view = 视图_SLG_战报详情.Instance;
            Assert.True(GameRun.Visible("Level3", "SLG_战报详情"));
            Assert.Equal(("攻占洛阳", true, new LandVector(3, 7)), (view.BriefVm.Title, view.BriefVm.Win, view.BriefVm.Lv));
            Assert.Equal(("李逍遥", 20, "林月如", 300, 40), (view.AttackerVm.OwnerName, view.AttackerVm.SoldierLoseAmount,
                view.DefenderVm.OwnerName, view.DefenderVm.SoldierLoseAmount, view.DefenderVm.GetWood));
        }

        [Fact]
        public void TheRegionAnswerClosesThePopupsByTheirOwnFlagKeyOnlyWhenTrue()
        {
            using var run = GameRun.InWorld();
            var names = new[] { "SLG_搜索资源", "SLG_出征设置", "SLG_搜索坐标", "SLG_战报列表", "SLG_战报详情" };
            foreach (var name in names)
            {
                Doozy.Engine.UI.UIView.ShowView("Level3", name);
            }
            // Both flags false: all five popups stay visible.
            PushOuterMap(run, false, false);
            Assert.All(names, p => Assert.True(GameRun.Visible("Level3", p), p));
            // Key 3 closes just the resource search and the march setup; the other three stay
            // open.
            PushOuterMap(run, true, false);
            Assert.Equal(new[] { false, false, true, true, true }, names.Select(p => GameRun.Visible("Level3", p)));
            // ParameterCode.Flag leaves none of the five visible and turns map dragging back on.
            PushOuterMap(run, false, true);
            Assert.All(names, p => Assert.False(GameRun.Visible("Level3", p), p));
            Assert.True(视图_攻城战_SLG.EnableDrag);
        }
    }
}
