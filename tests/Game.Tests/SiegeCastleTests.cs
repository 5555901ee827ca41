/*
 * Drives the siege castle view model through the GameRun harness. Each test pushes server
 * sub-events built as byte-keyed dictionaries, then checks either the singleton view's state or
 * the parameters of the last operation sent to the server. The private helpers build the castle
 * reply, map tiles and march rows, so each test varies only the fields it checks. Timed behaviour
 * is stepped with RunUntil and RunFrames, and countdowns are compared as displayed strings. Count
 * pauses briefly before it tallies sent operation names, so repeated sends can be checked.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>The castle screen (buildings, outer map, march queues, king's court) and its speed-up and march detail panels.</summary>
    public class SiegeCastleTests
    {
        /// <summary>
        /// The tests rely on Me being read as the current player: tile (7,6) owned by Me shows
        /// 我的城堡, and with Me as court holder the assignment flow goes ahead. Other is any second
        /// player.
        /// </summary>
        private static readonly ObjectId Me = ObjectId.Parse("65a1b2c3d4e5f60718293a4b");
        private static readonly ObjectId Other = ObjectId.Parse("65a1b2c3d4e5f60718290002");
        /// <summary>
        /// Every test reads the same singleton, so each assertion sees the state left by the pushes
        /// before it in that test.
        /// </summary>
        private static 视图_攻城战_SLG Castle => 视图_攻城战_SLG.Instance;

        /// <summary>The castle reply: the main castle's tile 1, its buildings 2.</summary>
        private static void PushCastle(GameRun run, LandVector lv, params Dictionary<byte, object>[] buildings)
        {
            // Key 2 carries the params array itself, so a call without buildings sends a
            // zero-length array rather than no key.
            run.PushSub(SubEventCode.SLG_城内信息, new Dictionary<byte, object> { { 1, lv }, { 2, buildings } });
        }

        private static Dictionary<byte, object> Land(short x, short y, ObjectId master, string name, ObjectId faction, SLGResourceType type)
        {
            // Key 6 is fixed at 3, and the outer map test reads it back as the tile's Level. Key 5
            // is never set.
            return new Dictionary<byte, object>
            {
                { 1, new LandVector(x, y) }, { 2, master }, { 3, name }, { 4, faction }, { 6, (byte)3 }, { 7, (byte)type }
            };
        }

        /// <summary>A queue row: 进攻, with that status, TotalSecond of which PastSecond have gone by.</summary>
        private static Dictionary<byte, object> March(ObjectId id, int total, int past, FormationStatus status = FormationStatus.返回)
        {
            // Key 4 is left out and the action is always 进攻, so a row's Title is 进攻 plus its
            // status, e.g. "进攻 召回" when status is 召回.
            return new Dictionary<byte, object> { { 1, id }, { 2, (byte)FormationAction.进攻 }, { 3, (byte)status }, { 5, total }, { 6, past } };
        }

        /// <summary>
        /// Wraps a single value under key 1. Single-item events such as deletes, faction queue
        /// updates and castle moves take this shape.
        /// </summary>
        private static Dictionary<byte, object> Key1(object value) => new Dictionary<byte, object> { { 1, value } };

        private static int Count(GameRun run, string name)
        {
            // The 100 ms pause comes before counting, so sends made during the pause are included
            // in the tally.
            System.Threading.Thread.Sleep(100);
            return run.SentNames.Count(p => p == "OperationEvent:" + name);
        }

        [Fact]
        public void TheCastleAsksForItsDataAtStartShowsBuildingsAndResourcesAndABuildingAsksForItsInfo()
        {
            using var run = InWorld();
            run.LastSent("OperationEvent:SLG_申请城内信息");
            PushCastle(run, new LandVector(7, 6), GameRun.Building(1, 2, SLGWorkingStatus.Idle, 0));
            // The currency keys map as the next assertion shows: 1 is Crystal, and 6 to 10 are
            // Wood, Iron, Mine, Grain and Soldier. The grain value 40 also appears in the static
            // GrainValue.
            run.PushSub(SubEventCode.货币_更新, new Dictionary<byte, object> { { 1, 5 }, { 6, 100 }, { 7, 20 }, { 8, 30 }, { 9, 40 }, { 10, 50 } });
            var main = Castle.BuildingList.Single();
            // A building pushed at level 2 shows NextLevel 3, one above its level.
            Assert.Equal(("主城", (byte)2, (byte)3), (main.Name, main.Level, main.NextLevel));
            Assert.Equal(("100", "20", "30", "40", "50", "5", 40), (Castle.Wood, Castle.Iron, Castle.Mine, Castle.Grain, Castle.Soldier, Castle.Crystal, 视图_攻城战_SLG.GrainValue));
            Do("视图_攻城战_SLG", "BuildingList[0].ClickCommand");
            // Clicking the row sends parameter 1 equal to 1, the first argument given to
            // GameRun.Building for that row.
            Assert.Equal(1, run.LastSent("OperationEvent:SLG_建筑物信息").Parameters[1]);
        }

        [Fact]
        public void BuildingsFollowTheTablesOrderAndALevelWithoutATableRowIsLeftOut()
        {
            using var run = InWorld();
            // Pushed in the order type 2, type 1 at level 9, type 1 at level 1. The result lists
            // type 1 before type 2, and drops the level 9 row because it has no table row.
            PushCastle(run, new LandVector(0, 0), GameRun.Building(2, 1, SLGWorkingStatus.Idle, 0), GameRun.Building(1, 9, SLGWorkingStatus.Idle, 0), GameRun.Building(1, 1, SLGWorkingStatus.Idle, 0));
            Assert.Equal(new[] { ("主城", (byte)1), ("农田", (byte)1) }, Castle.BuildingList.Select(p => (p.Name, p.Level)));
        }

        [Fact]
        public void AtZeroABuildingUnderConstructionOrUpgradePraysEachSecondUntilAnUpdateMakesItIdle()
        {
            using var run = InWorld();
            PushCastle(run, new LandVector(0, 0), GameRun.Building(1, 1, SLGWorkingStatus.Idle, 0), GameRun.Building(2, 1, SLGWorkingStatus.建造中, 2));
            // Sent with 2 seconds left, it shows 00:00:01, one second less than the value pushed.
            Assert.Equal("00:00:01", Castle.BuildingList[1].RemainTimeSpan);
            // Waiting for at least two prayers shows that prayer repeats every second once the
            // timer hits zero. Up to 120 frames are allowed.
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:SLG_祈祷") >= 2, 120));
            run.PushSub(SubEventCode.SLG_建筑物更新, GameRun.Building(2, 2, SLGWorkingStatus.Idle, 0));
            var prayers = Count(run, "SLG_祈祷");
            // Every prayer so far names building 2, the one under construction.
            Assert.All(run.Server.Sent.Where(p => p.Name == "OperationEvent:SLG_祈祷"), p => Assert.Equal(2, p.Parameters[1]));
            run.RunFrames(60);
            // After the update makes the building Idle, 60 more frames add no prayers.
            Assert.Equal(prayers, Count(run, "SLG_祈祷"));

            run.PushSub(SubEventCode.SLG_建筑物更新, GameRun.Building(1, 1, SLGWorkingStatus.升级中, 0));
            // A 升级中 building pushed with 0 seconds starts praying at once, within 10 frames.
            Assert.True(run.RunUntil(() => run.Server.Sent.Any(p => p.Name == "OperationEvent:SLG_祈祷" && (int)p.Parameters[1] == 1), 10));
        }

        [Fact]
        public void ABattleClosesTheOpenCastleAndItsEndOpensItAgain()
        {
            using var run = InWorld();
            // Loading the 攻城战 graph node shows the castle screen on Level3, so the battle has an
            // open screen to close.
            GraphNodeLoader.LoadNode("攻城战", "SLG");
            Assert.True(Visible("Level3", "攻城战_SLG"));
            run.StartBattle(Fighter(BattleCamp.Attacker, BattleUnitOrder.Third, "李逍遥"), Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼"));
            Assert.False(Visible("Level3", "攻城战_SLG"));
            run.PushFight(FightEventCode.BattleEnd, new Dictionary<byte, object>());
            // BattleEnd with an empty payload is enough to bring the screen back. The reopening
            // takes frames, hence RunUntil.
            Assert.True(run.RunUntil(() => Visible("Level3", "攻城战_SLG")));
        }

        [Fact]
        public void TheOuterMapOpensOnTheCastlesRegionFillsAndPatchesItsTilesAndATileAsksForItsDetail()
        {
            using var run = InWorld();
            PushCastle(run, new LandVector(7, 6));
            Castle.ClickPageTab("城外");
            // The asserts across these tests fit regions of five columns by four rows: region =
            // (x/5+1, y/4+1). For tile (7,6) that gives (7/5+1, 6/4+1) = (2,2).
            Assert.Equal(new LandRegion(2, 2), run.LastSent("OperationEvent:SLG_城外信息").Parameters[1]);
            run.PushSub(SubEventCode.SLG_城外信息, new Dictionary<byte, object> { { 1, new LandRegion(2, 2) }, { 2, new[] {
                Land(7, 6, Me, "李逍遥", ObjectId.Empty, SLGResourceType.Empty), Land(5, 7, Other, "林月如", Other, SLGResourceType.木材) } } });
            // Rows run from the top y down, five per row. In region (2,2), which covers x 5..9 and
            // y 4..7, tile (5,7) is index 0. Tile (7,6) is row 1, column 2, so index 1*5+2 = 7.
            var (enemy, mine) = (Castle.CityList[0], Castle.CityList[7]);
            // The tile owned by Other with faction Other is flagged as an enemy. Its sprite comes
            // from its resource type.
            Assert.Equal(("林月如", true, "攻城战_木材"), (enemy.MasterName, enemy.ShowEnemyFlag, enemy.Sprite));
            Assert.Equal(("我的城堡", (byte)3, false), (mine.MasterName, mine.Level, mine.ShowEnemyFlag));
            Do("视图_攻城战_SLG", "CityList[7].ClickCommand");
            Assert.Equal(new LandVector(7, 6), run.LastSent("OperationEvent:SLG_城外请求地块详细").Parameters[1]);

            // enemy and mine are the row objects captured above. These asserts therefore show that
            // an empty reply for the same region and a single-tile patch rewrite existing rows in
            // place. The emptied tile reads 空地, and my tile with a resource type reads 我的资源.
            run.PushSub(SubEventCode.SLG_城外信息, new Dictionary<byte, object> { { 1, new LandRegion(2, 2) }, { 2, new Dictionary<byte, object>[0] } });
            run.PushSub(SubEventCode.SLG_地块更新, Key1(Land(7, 6, Me, "李逍遥", ObjectId.Empty, SLGResourceType.粮食)));
            Assert.Equal(("空地", "我的资源"), (enemy.MasterName, mine.MasterName));
        }

        [Fact]
        public void SwipesStepTheRegionWithinTheMapOnlyOnTheOuterTabAndNotUnderAPopup()
        {
            using var run = InWorldShowing("攻城战_SLG");
            run.PushSub(SubEventCode.SLG_主城迁移成功, Key1(new LandVector(49, 39)));
            // On the default inner tab a swipe leaves the region at (1,1), even though the castle
            // has moved.
            Castle.向左滑动();
            Assert.Equal(new LandRegion(1, 1), Castle.CurrentLandRegion);
            Castle.ClickPageTab("城外");
            Castle.向左滑动();
            Castle.向下滑动();
            // Tile (49,39) lies in region (49/5+1, 39/4+1) = (10,10). Swiping left and down keeps
            // it there, so the region is held at that edge. Index 0 is the top-left tile (45,39)
            // and index 19 the bottom-right (49,36).
            Assert.Equal((new LandRegion(10, 10), new LandVector(45, 39), new LandVector(49, 36)), (Castle.CurrentLandRegion, Castle.CityList[0].Lv, Castle.CityList[19].Lv));

            run.PushSub(SubEventCode.SLG_主城迁移成功, Key1(new LandVector(0, 0)));
            Castle.ClickPageTab("城外");
            Castle.向上滑动();
            Castle.向右滑动();
            // From tile (0,0) the region is (1,1). Swiping up and right also holds it at (1,1),
            // with tiles (0,3) to (4,0).
            Assert.Equal((new LandRegion(1, 1), new LandVector(0, 3), new LandVector(4, 0)), (Castle.CurrentLandRegion, Castle.CityList[0].Lv, Castle.CityList[19].Lv));
            // Opening the speed-up panel puts a popup over the map. The down swipe that follows
            // leaves the region unchanged.
            run.PushSub(SubEventCode.SLG_队列加速, new Dictionary<byte, object> { { 1, Other }, { 2, 10 } });
            Castle.向下滑动();
            Assert.Equal(new LandRegion(1, 1), Castle.CurrentLandRegion);
        }

        [Fact]
        public void TheQueuesRefreshInFullTickEachSecondFollowUpdatesAndTheRowsAskForDetailSpeedUpAndRetreat()
        {
            using var run = InWorld();
            var march = ObjectId.GenerateNewId();
            // Key 1 carries my marches, key 2 marches attacking me, key 3 attacks on my faction.
            // Here the faction list is empty, so its count is 0.
            run.PushSub(SubEventCode.SLG_更新出征队列, new Dictionary<byte, object>
            {
                { 1, new[] { March(march, 60, 30) } }, { 2, new[] { March(Other, 10, 10) } }, { 3, new Dictionary<byte, object>[0] }
            });
            var (row, attacked) = (Castle.FormationList.Single(), Castle.PersonalAttackedFormationList.Single());
            // An incoming march with all 10 of 10 seconds gone reads 已抵达, with a full bar.
            Assert.Equal(("已抵达", 1f, 1, 0), (attacked.RemainTime, attacked.ProgressBar, Castle.PersonalAttackedAmount, Castle.FactionAttackedAmount));
            Assert.True(run.RunUntil(() => row.RemainTime == "00:00:28", 90));
            // Sent with 30 of 60 seconds gone, the row reaches 00:00:28 when 32 seconds have
            // passed, so the bar is 32/60.
            Assert.Equal(32f / 60, row.ProgressBar);
            run.PushSub(SubEventCode.SLG_出征队列_更新, March(march, 60, 50, FormationStatus.召回));
            // The update swaps the row's status to 召回 and restarts its clock at 50 of 60 seconds,
            // so it counts from 10 down to 8.
            Assert.True(run.RunUntil(() => row.Title == "进攻 召回" && row.RemainTime == "00:00:08", 100));

            Do("视图_攻城战_SLG", "FormationList[0].ClickCommand");
            Do("视图_攻城战_SLG", "FormationList[0].SpeedCommand");
            Do("视图_攻城战_SLG", "FormationList[0].BackCommand");
            Assert.Equal(march, run.LastSent("OperationEvent:SLG_申请出征队列详细").Parameters[1]);
            Assert.Equal(march, run.LastSent("OperationEvent:SLG_出征队列加速").Parameters[1]);
            var back = run.LastSent("OperationEvent:SLG_出征队列撤退").Parameters;
            // Retreat sends the march id plus the byte 8 as its second parameter.
            Assert.Equal((march, (byte)8), (back[1], back[2]));
            Castle.ClickFormationPageTab("帮派");
            Assert.Equal(视图_攻城战_SLG.SLGFormationPageTab.帮派, Castle.FormationPageTab);
        }

        [Fact]
        public void AddsSkipAListedMarchAndDeletesAndUpdatesKeepTheBadgesWhileUnknownIdsChangeNothing()
        {
            using var run = InWorld();
            var (a, b) = (ObjectId.GenerateNewId(), ObjectId.GenerateNewId());
            // Each add is pushed twice. The single count per list afterwards shows that an id
            // already listed is skipped. The faction add comes wrapped under key 1, while the
            // others come as bare rows.
            for (var i = 0; i < 2; i++)
            {
                run.PushSub(SubEventCode.SLG_出征队列_增加, March(a, 10, 10));
                run.PushSub(SubEventCode.SLG_个人受攻击队列_增加, March(a, 10, 10));
                run.PushSub(SubEventCode.SLG_帮派受攻击队列_增加, Key1(March(b, 10, 10)));
            }
            Assert.Equal((1, 1, 1), (Castle.FormationList.Count, Castle.PersonalAttackedAmount, Castle.FactionAttackedAmount));
            run.PushSub(SubEventCode.SLG_帮派受攻击队列_更新, Key1(March(a, 10, 10, FormationStatus.召回)));
            run.PushSub(SubEventCode.SLG_帮派受攻击队列_更新, Key1(March(b, 10, 10, FormationStatus.召回)));
            // The update for a, which is not in the faction list, changes nothing. The update for
            // b changes its title.
            Assert.Equal((1, "进攻 召回"), (Castle.FactionAttackedAmount, Castle.FactionAttackedFormationList[0].Title));

            run.PushSub(SubEventCode.SLG_个人受攻击队列_删除, Key1(b));
            // Deleting b, which is not in the personal list, leaves the count at 1.
            Assert.Equal(1, Castle.PersonalAttackedAmount);
            run.PushSub(SubEventCode.SLG_个人受攻击队列_删除, Key1(a));
            run.PushSub(SubEventCode.SLG_帮派受攻击队列_删除, Key1(b));
            run.PushSub(SubEventCode.SLG_出征队列_删除, Key1(a));
            Assert.Equal((0, 0, 0), (Castle.FormationList.Count, Castle.PersonalAttackedAmount, Castle.FactionAttackedAmount));
        }

        /// <summary>The court reply: 君主 (特殊) held by HOLDER, 大将军 (正面) and 罪臣 (负面) vacant, and an unknown position 99.</summary>
        private static void PushCourt(GameRun run, ObjectId holder)
        {
            // Keys 5 and 6 of the king row read back as ModelName 剑客 and Level 30. Position 99
            // matches no seat and is dropped.
            run.PushSub(SubEventCode.攻城战_王城信息, Key1(new[]
            {
                new Dictionary<byte, object> { { 1, 4 }, { 2, holder }, { 3, "李逍遥" }, { 5, 1 }, { 6, 30 } },
                new Dictionary<byte, object> { { 1, 5 }, { 2, ObjectId.Empty } },
                new Dictionary<byte, object> { { 1, 6 }, { 2, ObjectId.Empty } },
                new Dictionary<byte, object> { { 1, 99 }, { 2, ObjectId.Empty } }
            }));
        }

        [Fact]
        public void TheCourtShowsTheKingAndPositionsPastKingsAndTheKingAssignsAPickedPlayer()
        {
            using var run = InWorld();
            Castle.ClickPageTab("王城");
            // Opening the 王城 tab sends 请求帮派日志 with the byte 2.
            Assert.Equal((byte)2, run.LastSent("OperationEvent:攻城战_请求帮派日志").Parameters[1]);
            PushCourt(run, Me);
            Assert.Equal(("李逍遥", "剑客", 30), (Castle.KingVm.PlayerName, Castle.KingVm.ModelName, Castle.KingVm.Level));
            Assert.Equal(("大将军", "罪臣", false), (Castle.PositiveOfficialPositionList.Single().PositionName, Castle.NegativeOfficialPositionList.Single().PositionName, Castle.PositiveOfficialPositionList[0].IsAssigned));

            Do("视图_攻城战_SLG", "PositiveOfficialPositionList[0].AssignCommand");
            // Assigning first asks for the candidate list with the byte 0.
            Assert.Equal((byte)0, run.LastSent("OperationEvent:攻城战_请求分配官职人员列表").Parameters[1]);
            run.PushSub(SubEventCode.攻城战_分配官职_人员列表, Key1(new[]
            {
                new Dictionary<byte, object> { { 1, Other }, { 2, "林月如" }, { 3, "逍遥派" }, { 4, 2 } },
                new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() }, { 2, "无名" }, { 4, 77 } }
            }));
            // Only 林月如 is kept. The second row, which has no key 3 and has 77 under key 4, is left
            // out. Key 4 = 2 gives sprite avatar_2.
            Assert.Equal(("林月如", "avatar_2"), (Castle.PlayerList.Single().PlayerName, Castle.PlayerList[0].Sprite));
            Do("视图_攻城战_SLG", "PlayerList[0].ClickCommand");
            Castle.确认分配官职();
            var assign = run.LastSent("OperationEvent:攻城战_分配官职").Parameters;
            // The assignment sends the picked player and 5, the position code pushed for 大将军, the
            // one row in the positive list.
            Assert.Equal((Other, 5, true), (assign[1], assign[2], Castle.HasTargetPlayer));

            Castle.ClickPageTab("历届国王");
            run.LastSent("OperationEvent:攻城战_请求历届国王");
            run.PushSub(SubEventCode.攻城战_历届国王, Key1(new[] { new Dictionary<byte, object> { { 1, 1 }, { 2, Other }, { 3, "林月如" }, { 5, 2 } } }));
            // A past-king row at position 1 reads 国王.
            Assert.Equal(("林月如", "国王"), (Castle.KingList.Single().PlayerName, Castle.KingList[0].PositionName));
            Castle.领取工资();
            run.LastSent("OperationEvent:攻城战_请求领取职位奖励");
        }

        [Fact]
        public void OnlyTheKingMayAssignAndNothingIsSentBeforeAPlayerIsPicked()
        {
            using var run = InWorld();
            PushCourt(run, Other);
            Do("视图_攻城战_SLG", "NegativeOfficialPositionList[0].AssignCommand");
            // When Other holds the king seat, the assign command only shows a bubble and the tab
            // stays on 城内.
            Assert.Equal(("只有国王才能分配官职", 视图_攻城战_SLG.SLGPageTab.城内), (视图_冒泡消息.Instance.ItemViewModel.Last().Content, Castle.PageTab));
            Castle.确认分配官职();
            // Neither the candidate request nor the assignment goes out, even when confirm is
            // pressed with no pick.
            Assert.Equal(0, Count(run, "攻城战_请求分配官职人员列表") + Count(run, "攻城战_分配官职"));
        }

        [Fact]
        public void TheSpeedUpPanelCountsDownItsMarchFollowsOnlyItsUpdatesAndSpendsIngots()
        {
            using var run = InWorld();
            var march = ObjectId.GenerateNewId();
            run.PushSub(SubEventCode.SLG_出征队列_增加, March(march, 600, 0));
            run.PushSub(SubEventCode.SLG_出征队列_增加, March(Other, 600, 0));
            // Pushing a speed-up for a listed march opens the panel.
            run.PushSub(SubEventCode.SLG_队列加速, new Dictionary<byte, object> { { 1, march }, { 2, 100 } });
            var panel = 视图_SLG_队列加速.Instance;
            Assert.True(Visible("Level3", "SLG_队列加速"));
            // 100 seconds shows as 00:01:39, one second less. Map dragging is switched off while
            // the panel is open.
            Assert.Equal(("00:01:39", false), (panel.RemainTimeSpan, 视图_攻城战_SLG.EnableDrag));
            panel.元宝加速();
            Assert.Equal(march, run.LastSent("OperationEvent:SLG_队列结束").Parameters[1]);

            run.PushSub(SubEventCode.SLG_出征队列_更新, March(march, 60, 10));
            // The update restarts the panel's clock at 50 of 60 seconds, and the panel ticks down
            // to 48.
            Assert.True(run.RunUntil(() => panel.RemainTimeSpan == "00:00:48", 60));
            run.PushSub(SubEventCode.SLG_出征队列_更新, March(Other, 60, 50));
            // An update for another march leaves the panel's countdown in the 40s.
            Assert.StartsWith("00:00:4", panel.RemainTimeSpan);
            Doozy.Engine.UI.UIView.HideView("Level3", "SLG_队列加速");
            // Hiding the panel turns map dragging back on.
            Assert.True(视图_攻城战_SLG.EnableDrag);
        }

        [Fact]
        public void TheMarchDetailShowsBothEndsAndTheHeroesAsksAgainOnUpdatesWhileShownAndRecallsTheMarch()
        {
            using var run = InWorld();
            var march = ObjectId.GenerateNewId();
            run.PushSub(SubEventCode.SLG_出征队列_增加, March(march, 600, 0));
            // The detail payload's key 1 is the march row, extended with both ends: keys 7 and 8
            // for the owner tile and name, 10 to 12 for the target tile, name and faction. Key 2
            // lists heroes.
            run.PushSub(SubEventCode.SLG_队列详情, new Dictionary<byte, object>
            {
                { 1, new Dictionary<byte, object> { { 1, march }, { 2, (byte)FormationAction.进攻 }, { 3, (byte)FormationStatus.返回 }, { 5, 60 }, { 6, 10 },
                    { 7, new LandVector(7, 6) }, { 8, "李逍遥" }, { 10, new LandVector(5, 7) }, { 11, "林月如" }, { 12, "林家" }, { 13, 101 } } },
                { 2, new[] { new Dictionary<byte, object> { { 1, (short)2 }, { 2, "曹操" }, { 3, 500 } }, new Dictionary<byte, object> { { 1, (short)99 } } } }
            });
            var detail = 视图_SLG_队列详情.Instance;
            Assert.True(Visible("Level3", "SLG_队列详情"));
            Assert.Equal(("进攻返回", "李逍遥", "林月如", "林家"), (detail.FactionTitle, detail.OwnerName, detail.TargetName, detail.TargetFactionShortName));
            var hero = detail.AnimalList.Single();
            // Model 2 gives sprite avatar_202, name 曹操 and power 500. The hero with model 99 is
            // dropped.
            Assert.Equal(("曹操", "avatar_202", 500, 50), (hero.Name, hero.Sprite, hero.Power, hero.SoldierAmount));
            // The march row shows 50 of 60 seconds left, so the countdown starts in the 40s.
            Assert.StartsWith("00:00:4", detail.RemainTimeSpan);

            run.PushSub(SubEventCode.SLG_出征队列_更新, March(march, 600, 10));
            // An update to the shown march asks the server for its detail again.
            Assert.Equal(march, run.LastSent("OperationEvent:SLG_队列详情").Parameters[1]);
            detail.点击目标点();
            Assert.Equal(new LandVector(5, 7), run.LastSent("OperationEvent:SLG_攻城战_点击目标城池").Parameters[1]);
            detail.召回();
            var recall = run.LastSent("OperationEvent:SLG_队列召回").Parameters;
            // Recall sends the march id with the 召回 status and closes the panel.
            Assert.Equal((march, (byte)FormationStatus.召回, false), (recall[1], recall[2], Visible("Level3", "SLG_队列详情")));
            run.PushSub(SubEventCode.SLG_出征队列_更新, March(march, 600, 20));
            // With the panel closed, the later update sends no second detail request.
            Assert.Equal(1, Count(run, "SLG_队列详情"));
        }
    }
}
