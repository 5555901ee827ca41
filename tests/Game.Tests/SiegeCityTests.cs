/*
 * Covers the city siege home, the city detail, the under-attack alert and the stronghold
 * announcement through GameRun. Sub-events are pushed as byte-keyed dictionaries, and the tests
 * check view singletons or the arguments of the last operation sent. Args reduces a sent operation
 * to its values ordered by key, skipping key 255, so expected arrays list them in that order.
 * InDetailOf opens a city detail directly and runs frames so its first requests have gone out. The
 * asserts tie city ids to names: 1 洛阳, 2 长安, 3 许昌.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The city siege home (cities, court, rewards), the city detail, the under-attack alert and the stronghold announcement.</summary>
    public class SiegeCityTests
    {
        /// <summary>
        /// Hero is read as the current player: cities whose lord is Hero show IsMaster, and with
        /// Hero as king the assignment flow goes ahead.
        /// </summary>
        private static readonly ObjectId Hero = ObjectId.Parse("65a1b2c3d4e5f60718293a4b");
        private static readonly ObjectId Other = ObjectId.Parse("65a1b2c3d4e5f60718293c01");
        /// <summary>
        /// Cage1 and Cage2 are the ids the attack list and my generals are keyed by. Updates and
        /// deletes find their rows by these ids.
        /// </summary>
        private static readonly ObjectId Cage1 = ObjectId.Parse("65a1b2c3d4e5f60718293c11");
        private static readonly ObjectId Cage2 = ObjectId.Parse("65a1b2c3d4e5f60718293c12");

        /// <summary>A city row of the list and of its update: id 1, status 2, guild 9, lord 10 and 11, held seconds 12.</summary>
        private static Dictionary<byte, object> City(short id, CityStatus status, string guild, ObjectId lord, string lordName, int seconds)
        {
            var row = new Dictionary<byte, object> { { 1, id }, { 2, (byte)status }, { 10, lord }, { 12, seconds } };
            // With a null guild, keys 9 and 11 are left out, which gives the shape of a city
            // nobody holds.
            if (guild != null)
            {
                row[9] = guild;
                row[11] = lordName;
            }
            return row;
        }

        /// <summary>A court seat (PlayerOfficialPositionItemEntity): position 1, player 2, name 3, guild 4, model 5.</summary>
        private static Dictionary<byte, object> Seat(int position, ObjectId player, string name)
        {
            // A null name becomes an empty string. Key 6 reads back as Level 30, and key 5 = 2
            // gives sprite avatar_2.
            return new Dictionary<byte, object> { { 1, position }, { 2, player }, { 3, name ?? "" }, { 4, "逍遥派" }, { 5, 2 }, { 6, 30 }, { 7, 900L } };
        }

        /// <summary>An attacker of the city's list: cage 1, model 2, status 3, seconds 4, general 5, guild 6, owner 7.</summary>
        private static Dictionary<byte, object> Attacker(ObjectId cage, short model, CityAnimalStatus status, short seconds, string general)
        {
            // Guild and owner are fixed. The owner 林月如 is the name an update must keep when it
            // changes the model.
            return new Dictionary<byte, object> { { 1, cage }, { 2, model }, { 3, (byte)status }, { 4, seconds }, { 5, general }, { 6, "蜀山派" }, { 7, "林月如" } };
        }

        private static GameRun InDetailOf(short cityId)
        {
            var run = GameRun.InWorld();
            // Opens the detail directly, not from the home, then runs three frames so the view has
            // loaded and its requests have gone out. The caller owns and disposes the returned
            // run.
            视图_攻城战_城池详情.Show(cityId);
            run.RunFrames(3);
            return run;
        }

        private static void PushDetail(GameRun run, short cityId, CityStatus status, short seconds)
        {
            // Keys 5 and 6 are the defending guild and its count, and keys 7 and 8 the attacking
            // ones. The battle assert reads them as 逍遥派(防守方3人) and 蜀山派(攻击方5人).
            run.PushSub(SubEventCode.攻城战_城池详情, new Dictionary<byte, object>
            {
                { 1, cityId }, { 2, (byte)status }, { 3, seconds }, { 5, "逍遥派" }, { 6, (short)3 }, { 7, "蜀山派" }, { 8, (short)5 }
            });
        }

        /// <summary>The attack rows the detail screen's collection binder shows (its active children).</summary>
        private static int ShownRows()
        {
            var root = 视图_攻城战_城池详情.Instance.transform;
            // Only active children are counted, so inactive ones do not add to the row count.
            return Enumerable.Range(0, root.childCount).Count(i => root.GetChild(i).gameObject.activeSelf);
        }

        private static object[] Args(GameRun run, string operation)
        {
            var sent = run.LastSent("OperationEvent:" + operation).Parameters;
            // The remaining values keep key order, e.g. the assignment reads back as { player,
            // position }.
            return sent.Keys.Where(p => p != 255).OrderBy(p => p).Select(p => sent[p]).ToArray();
        }

        [Fact]
        public void TheHomeAsksForTheCourtListsARegionsCitiesAndACityOpensItsDetail()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            // Showing the home sends the court request with no arguments.
            Assert.Empty(Args(run, "攻城战_王城信息"));
            var home = 视图_攻城战_首页.Instance;
            home.ClickPageTab("凉州");
            // The 凉州 tab sends region code 4.
            Assert.Equal(new object[] { (byte)4 }, Args(run, "攻城战_城池列表"));
            run.PushSub(SubEventCode.攻城战_城池列表, new Dictionary<byte, object>
            {
                { 1, new[] { City(2, CityStatus.Battle, "逍遥派", Hero, "李逍遥", 3725), City(9, CityStatus.Compete, null, ObjectId.Empty, null, 0) } }
            });
            // Only city 2 is listed. A later test keeps a guild-less city 2, so dropping city 9
            // turns on its id. A lord equal to Hero sets IsMaster.
            Assert.Equal(("长安", "逍遥派", true), (home.CityList.Single().Name, home.CityList[0].FactionName, home.CityList[0].IsMaster));
            // 3725 seconds is 01:02:05. A lorded city counts up, so the display reaches 01:02:06.
            Assert.True(run.RunUntil(() => home.CityList[0].StaySecond == "01:02:06", 40));

            GameRun.Do("视图_攻城战_首页", "CityList[0].ClickCommand");
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "攻城战_城池详情"));
            Assert.Equal(new object[] { (short)2 }, Args(run, "攻城战_城池详情"));
        }

        [Fact]
        public void RegionTabsSendTheServersRegionCodesTheOtherTabsTheirRequestsAndAnUnknownTabFallsBackToTheCourt()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            var home = 视图_攻城战_首页.Instance;
            var codes = new List<object>();
            // Each tab waits until one more list request has been sent before its code is read, so
            // the codes line up one per tab.
            foreach (var tab in new[] { "扬州", "益州", "冀州" })
            {
                home.ClickPageTab(tab);
                Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:攻城战_城池列表") == codes.Count + 1, 50));
                codes.Add(Args(run, "攻城战_城池列表")[0]);
            }
            Assert.Equal(new object[] { (byte)1, (byte)2, (byte)3 }, codes);

            home.ClickPageTab("我的地盘");
            // The 我的地盘 tab sends the list update request with no arguments.
            Assert.Empty(Args(run, "攻城战_城池列表_更新"));
            home.ClickPageTab("历届国王");
            run.LastSent("OperationEvent:攻城战_历届国王");
            home.ClickPageTab("分配官职_全服前50");
            // The top-50 tab asks for the candidate list with the byte 1. The guild-member tab
            // sends the byte 0.
            Assert.Equal(new object[] { (byte)1 }, Args(run, "攻城战_分配官职_人员列表"));
            home.ClickPageTab("襄阳");
            Assert.Equal(视图_攻城战_首页.CityPageTab.王城, home.PageTab);
            // 襄阳 is not a known tab, so the view falls back to 王城. A second court request follows
            // the one sent at show.
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:攻城战_王城信息") == 2, 50));
        }

        [Fact]
        public void AnUpdatePatchesOnlyListedCitiesAndTheHeldTimeCountsUpForALordStopsAt24HoursAndResetsWithoutOne()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            var home = 视图_攻城战_首页.Instance;
            run.PushSub(SubEventCode.攻城战_城池列表, new Dictionary<byte, object>
            {
                { 1, new[] { City(1, CityStatus.Compete, "逍遥派", Other, "林月如", 86399), City(2, CityStatus.Compete, null, ObjectId.Empty, null, 50) } }
            });
            // 86399 seconds counts up to 24:00:00 (86400) and stops there.
            Assert.True(run.RunUntil(() => home.CityList[0].StaySecond == "24:00:00", 40));
            // The lordless city shows 00:00:00 although 50 seconds were pushed. A city whose lord
            // is Other is not IsMaster.
            Assert.Equal(("00:00:00", false), (home.CityList[1].StaySecond, home.CityList[0].IsMaster));

            run.PushSub(SubEventCode.攻城战_城池列表_更新, City(2, CityStatus.Battle, "逍遥派", Hero, "李逍遥", 90000));
            // City 3 is not in the list, so its update is ignored and the list keeps its two rows.
            run.PushSub(SubEventCode.攻城战_城池列表_更新, City(3, CityStatus.Battle, "蜀山派", Other, "林月如", 10));
            run.RunFrames(35);
            Assert.Equal(new[] { "洛阳", "长安" }, home.CityList.Select(p => p.Name));
            // 90000 seconds stays as the raw value but is shown capped at 24:00:00. The status,
            // lord flag and guild all follow the update.
            Assert.Equal(("24:00:00", 90000, CityStatus.Battle, true, "逍遥派"),
                (home.CityList[1].StaySecond, home.CityList[1].StaySecondValue, home.CityList[1].CityStatus, home.CityList[1].IsMaster, home.CityList[1].FactionName));
        }

        [Fact]
        public void TheCourtSplitsIntoKingPrincipalAndDeputySeatsAndPastKingsListInOrder()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            var home = 视图_攻城战_首页.Instance;
            run.PushSub(SubEventCode.攻城战_王城信息, new Dictionary<byte, object>
            {
                { 1, new[] { Seat(2, ObjectId.Empty, null), Seat(1, Other, "林月如"), Seat(3, Other, "赵灵儿"), Seat(5, Other, "酒剑仙"), Seat(99, Other, "无名") } }
            });
            // Seat 1 becomes the king. The pushed name, model 2 and level 30 give 林月如, avatar_2
            // and 30.
            Assert.Equal(("林月如", "国王", "avatar_2", 30), (home.KingVm.PlayerName, home.KingVm.PositionName, home.KingVm.Sprite, home.KingVm.Level));
            Assert.Equal(("丞相", false), (home.PositiveOfficialPositionList.Single().PositionName, home.PositiveOfficialPositionList[0].IsAssigned));
            // Seat 2 is the vacant 丞相 in the positive list, and seat 3 the held 侍郎 in the negative
            // list. Seats 5 and 99 appear in neither.
            Assert.Equal(("侍郎", "赵灵儿", true), (home.NegativeOfficialPositionList.Single().PositionName, home.NegativeOfficialPositionList[0].PlayerName, home.NegativeOfficialPositionList[0].IsAssigned));

            run.PushSub(SubEventCode.攻城战_历届国王, new Dictionary<byte, object> { { 1, new[] { Seat(1, Other, "酒剑仙"), Seat(99, Other, "无名"), Seat(1, Hero, "李逍遥") } } });
            // Only position 1 rows are kept, in push order. The seat at 99 is dropped.
            Assert.Equal(new[] { "酒剑仙", "李逍遥" }, home.KingList.Select(p => p.PlayerName));
        }

        [Fact]
        public void OnlyTheKingAssignsASeatToTheMemberHePicks()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            var home = 视图_攻城战_首页.Instance;
            run.PushSub(SubEventCode.攻城战_王城信息, new Dictionary<byte, object> { { 1, new[] { Seat(1, Other, "林月如"), Seat(2, ObjectId.Empty, null) } } });
            GameRun.Do("视图_攻城战_首页", "PositiveOfficialPositionList[0].AssignCommand");
            Assert.Equal("只有国王才能分配官职", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            // A non-king gets a bubble, and no candidate request is sent.
            Assert.DoesNotContain("OperationEvent:攻城战_分配官职_人员列表", run.SentNames);

            run.PushSub(SubEventCode.攻城战_王城信息, new Dictionary<byte, object> { { 1, new[] { Seat(1, Hero, "李逍遥"), Seat(2, ObjectId.Empty, null) } } });
            GameRun.Do("视图_攻城战_首页", "PositiveOfficialPositionList[0].AssignCommand");
            // As king, the assign command records the chosen seat and switches the tab to the
            // guild member list.
            Assert.Equal(("丞相", 视图_攻城战_首页.CityPageTab.分配官职_帮派成员列表), (home.SelectedPosition.PositionName, home.PageTab));
            Assert.Equal(new object[] { (byte)0 }, Args(run, "攻城战_分配官职_人员列表"));
            run.PushSub(SubEventCode.攻城战_分配官职_人员列表, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, Other }, { 2, "林月如" }, { 4, 99 } }, new Dictionary<byte, object> { { 1, Other }, { 2, "赵灵儿" }, { 3, "逍遥派" }, { 4, 4 } } } }
            });
            // The first candidate, with no key 3 and 99 under key 4, is left out. Nothing is
            // picked until a row is clicked.
            Assert.Equal(("赵灵儿", "avatar_4", false), (home.PlayerList.Single().PlayerName, home.PlayerList[0].Sprite, home.HasTargetPlayer));
            GameRun.Do("视图_攻城战_首页", "PlayerList[0].ClickCommand");
            Assert.True(home.PlayerList[0].Selected && home.HasTargetPlayer);
            home.确认分配官职();
            // The assignment sends the picked player and 2, the 丞相 seat's position.
            Assert.Equal(new object[] { Other, 2 }, Args(run, "攻城战_分配官职"));
        }

        [Fact]
        public void TheHomesRewardsGoToTheirOperationsAClaimRefreshesTheTabAndTheRankingOpensTheGuildBattleBoard()
        {
            using var run = GameRun.InWorldShowing("攻城战_首页");
            var home = 视图_攻城战_首页.Instance;
            home.ClickPageTab("益州");
            run.PushSub(SubEventCode.攻城战_城池列表, new Dictionary<byte, object> { { 1, new[] { City(3, CityStatus.Compete, null, ObjectId.Empty, null, 0) } } });
            GameRun.Do("视图_攻城战_首页", "CityList[0].GetAwardCommand");
            // The award command sends the row's city id.
            Assert.Equal(new object[] { (short)3 }, Args(run, "攻城战_领取奖励"));
            run.PushSub(SubEventCode.攻城战_领取奖励, new Dictionary<byte, object>());
            // An empty claim reply is enough to trigger a fresh city list request for the current
            // tab, the second one in this test.
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:攻城战_城池列表") == 2, 50));

            home.领取帮战奖励();
            // The guild battle reward sends InvokeActivityMenu with the bytes 3 and 188.
            Assert.Equal(new object[] { (byte)3, (byte)188 }, Args(run, "InvokeActivityMenu"));
            home.领取工资();
            run.LastSent("OperationEvent:攻城战_分配官职_领取工资");
            home.查看排名();
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "排行榜"));
            // The ranking command opens the leaderboard already set to the guild battle board.
            Assert.Equal(视图_排行榜.RankTypeCode.帮战积分榜, 视图_排行榜.Instance.RankType);
        }

        [Fact]
        public void ACityDetailLoadsThroughTheSiegeGraphAsksForItsOverviewAndShowsItsStatusAndAttackers()
        {
            using var run = InDetailOf(1);
            Assert.True(GameRun.Visible("Level3", "攻城战_城池详情"));
            Assert.Equal(new object[] { (short)1 }, Args(run, "攻城战_进攻列表"));
            // Opening city 1 sends both the attack list request and the detail request with that
            // id.
            Assert.Equal(new object[] { (short)1 }, Args(run, "攻城战_城池详情"));
            var detail = 视图_攻城战_城池详情.Instance;
            PushDetail(run, 1, CityStatus.Compete, 90);
            // Competing city 1 shows 洛阳, its table reward, and 无 for the attacking side.
            Assert.Equal(("洛阳", "银币x1000", "无"), (detail.CityName, detail.AwardContent, detail.RedFactionString));
            // Each timer shows one second less than it was sent with, and the screen's clock may tick once during a push.
            Assert.True(run.RunUntil(() => detail.CityStatusString == "开战倒计时:01:28", 40));

            run.PushSub(SubEventCode.攻城战_进攻列表, new Dictionary<byte, object>
            {
                { 1, new[] { Attacker(Cage1, 202, CityAnimalStatus.Attack, 60, "曹操"), Attacker(Cage2, 999, CityAnimalStatus.Battle, 0, "无名"), Attacker(Cage2, 1, CityAnimalStatus.Battle, 0, "剑客") } }
            });
            // The row with model 999 is dropped, while the second row sharing Cage2 with model 1
            // is kept. An Attack row shows 60 seconds as 00:58抵达. A Battle row shows the status
            // name.
            Assert.True(run.RunUntil(() => detail.AttackList.Select(p => p.AnimalName + ":" + p.TravelInfo).SequenceEqual(new[] { "曹操:00:58抵达", "剑客:Battle" }), 40));
            Assert.Equal(2, ShownRows());
        }

        [Fact]
        public void AttackersAreAddedAtTheEndUpdatedInPlaceAtTheServersIndexWithTheirNamesKeptAndDeleted()
        {
            using var run = InDetailOf(1);
            var detail = 视图_攻城战_城池详情.Instance;
            run.PushSub(SubEventCode.攻城战_进攻列表, new Dictionary<byte, object> { { 1, new[] { Attacker(Cage1, 202, CityAnimalStatus.Battle, 0, "曹操") } } });
            // The add payload has its own layout: key 3 model, 6 general, 7 guild, 8 owner. The
            // row is appended after 曹操 although key 2 is 0.
            run.PushSub(SubEventCode.攻城战_进攻列表_添加, new Dictionary<byte, object>
            {
                { 1, Cage2 }, { 2, (short)0 }, { 3, (short)1 }, { 4, (byte)CityAnimalStatus.Resting }, { 6, "剑客" }, { 7, "逍遥派" }, { 8, "李逍遥" }
            });
            Assert.Equal(new[] { "曹操:林月如", "剑客:李逍遥" }, detail.AttackList.Select(p => p.AnimalName + ":" + p.OwnerName));

            run.PushSub(SubEventCode.攻城战_进攻列表_更新, new Dictionary<byte, object>
            {
                { 1, Cage1 }, { 2, (short)1 }, { 3, (short)203 }, { 4, (byte)CityAnimalStatus.Resting }, { 5, (short)0 }
            });
            // Key 2 = 1 moves Cage1's row to index 1, so 剑客 now comes first.
            Assert.Equal(new[] { "剑客", "曹操" }, detail.AttackList.Select(p => p.AnimalName));
            // Model 203 changes the model name to 刘备. The owner 林月如 is kept from the original row,
            // and a Resting row shows its status name.
            Assert.Equal(("刘备", "林月如", "Resting", 2), (detail.AttackList[1].ModelName, detail.AttackList[1].OwnerName, detail.AttackList[1].TravelInfo, ShownRows()));

            run.PushSub(SubEventCode.攻城战_进攻列表_删除, new Dictionary<byte, object> { { 1, Cage2 } });
            run.PushSub(SubEventCode.攻城战_进攻列表_删除, new Dictionary<byte, object> { { 1, Other } });
            // Deleting Cage2 removes its row. Deleting the unknown Other changes nothing.
            Assert.Equal(("曹操", 1), (detail.AttackList.Single().AnimalName, ShownRows()));
        }

        [Fact]
        public void TheStatusCountsDownToZeroWhileCompetingShowsBothSidesInBattleAndIgnoresOtherCities()
        {
            using var run = InDetailOf(2);
            var detail = 视图_攻城战_城池详情.Instance;
            PushDetail(run, 2, CityStatus.Compete, 2);
            run.RunFrames(100);
            // Two seconds count down to 00:00 and hold there over 100 frames.
            Assert.Equal("开战倒计时:00:00", detail.CityStatusString);

            PushDetail(run, 2, CityStatus.Battle, 0);
            // In battle the status is 战斗中, and both sides show their guild with counts.
            Assert.Equal(("战斗中", "蜀山派(攻击方5人)", "逍遥派(防守方3人)"), (detail.CityStatusString, detail.RedFactionString, detail.BlueFactionString));
            PushDetail(run, 1, CityStatus.Compete, 300);
            // A detail for city 1 is ignored while city 2 is shown.
            Assert.Equal((CityStatus.Battle, "战斗中"), (detail.CityStatus, detail.CityStatusString));
        }

        [Fact]
        public void TheOtherTabsAskForMyGeneralsAndTheLogWhoseRowsSendTheirOrdersAndUpdates()
        {
            using var run = InDetailOf(2);
            var detail = 视图_攻城战_城池详情.Instance;
            Args(run, "攻城战_城池详情");
            // Sends are counted from here, so the expected sequence covers only what the tab
            // clicks cause.
            var before = run.Server.Sent.Count;
            detail.ClickPageTab("进攻条件");
            detail.ClickPageTab("我的武将");
            Assert.Empty(Args(run, "攻城战_我的武将"));
            detail.ClickPageTab("战报");
            Assert.Equal(new object[] { (short)2 }, Args(run, "攻城战_城池战报"));
            detail.ClickPageTab("攻城");
            // 攻城 is not a known tab, so the view falls back to 城池概况.
            Assert.Equal(视图_攻城战_城池详情.CityDetailPageTab.城池概况, detail.PageTab);
            var expected = new[] { "我的武将", "城池战报", "进攻列表", "城池详情" };
            // Substring(19) strips "OperationEvent:" (15 characters) plus "攻城战_" (4). The sequence
            // shows that 进攻条件 sends nothing, and the fallback tab resends 进攻列表 then 城池详情.
            Assert.True(run.RunUntil(() => run.SentNames.Skip(before).Where(p => p.StartsWith("OperationEvent:攻城战_")).Select(p => p.Substring(19)).SequenceEqual(expected), 50));
            run.PushSub(SubEventCode.攻城战_城池战报, new Dictionary<byte, object> { { 1, new[] { "曹操攻入长安", "长安失守" } } });
            Assert.Equal(new[] { "曹操攻入长安", "长安失守" }, detail.LogList.Select(p => p.Content));

            run.PushSub(SubEventCode.攻城战_我的武将, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, Cage1 }, { 2, (short)202 }, { 3, "曹操" }, { 4, (byte)CityAnimalStatus.Battle }, { 5, (short)3 } } } }
            });
            // A general in Battle with key 5 = 3 shows its status followed by 许昌.
            Assert.Equal(("曹操", "Battle许昌"), (detail.MyList.Single().AnimalName, detail.MyList[0].TravelInfo));
            GameRun.Do("视图_攻城战_城池详情", "MyList[0].AttackCommand");
            Assert.Equal(new object[] { (short)2, Cage1 }, Args(run, "攻城战_出征武将城池"));
            GameRun.Do("视图_攻城战_城池详情", "MyList[0].CancelCommand");
            Assert.Equal(new object[] { Cage1 }, Args(run, "攻城战_撤回武将"));
            GameRun.Do("视图_攻城战_城池详情", "MyList[0].SpeedUpCommand");
            Assert.Equal(new object[] { Cage1 }, Args(run, "攻城战_架构SpeedUp"));
            GameRun.Do("视图_攻城战_城池详情", "MyList[0].ViewCommand");
            // The view command starts the battle for city 2, the shown city.
            Assert.Equal(new object[] { (short)2 }, Args(run, "攻城战_开始战斗"));

            run.PushSub(SubEventCode.攻城战_我的武将_更新, new Dictionary<byte, object>
            {
                { 1, Cage1 }, { 2, (byte)CityAnimalStatus.Back }, { 3, (short)1 }, { 4, (short)31 }
            });
            // Back to city 1 with 31 seconds shows as 00:29从洛阳返回, counting down from 30.
            Assert.True(run.RunUntil(() => detail.MyList[0].TravelInfo == "00:29从洛阳返回", 40));
        }

        [Fact]
        public void AnAttackAlertNamesTheCityAndItsTapOpensThatCitysDetail()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.攻城战_被攻击提醒, new Dictionary<byte, object> { { 1, (short)2 } });
            Assert.True(GameRun.Visible("Level3", "攻城战_被攻击提醒"));
            // City 2 is read as a short and named 长安.
            Assert.Equal("长安", run.Get("视图_攻城战_被攻击提醒", "CityName"));

            GameRun.Do("视图_攻城战_被攻击提醒", "ClickCommand");
            run.RunFrames(2);
            Assert.False(GameRun.Visible("Level3", "攻城战_被攻击提醒"));
            Assert.True(GameRun.Visible("Level3", "攻城战_城池详情"));
            Assert.Equal("长安", 视图_攻城战_城池详情.Instance.CityName);
            // Tapping the alert closes it and opens city 2's detail, which asks for city 2's
            // attack list.
            Assert.Equal(new object[] { (short)2 }, Args(run, "攻城战_进攻列表"));
        }

        [Fact]
        public void AnAlertForAnUnknownCityOrWithoutAShortIdIsIgnored()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.攻城战_被攻击提醒, new Dictionary<byte, object> { { 1, (short)99 } });
            // City 99 has no name, and the int 2 is not a short, so both alerts are dropped.
            run.PushSub(SubEventCode.攻城战_被攻击提醒, new Dictionary<byte, object> { { 1, 2 } });
            Assert.False(GameRun.Visible("Level3", "攻城战_被攻击提醒"));
            Assert.Null(run.Get("视图_攻城战_被攻击提醒", "CityName"));
        }

        [Fact]
        public void TheStrongholdAnnouncementShowsTheTitleAndContentSetBeforeItOpens()
        {
            using var run = GameRun.InWorld();
            视图_攻城战_进攻据点.Announcement = new AnnouncementObject { title = "攻城战", content = "逍遥派进攻了洛阳" };
            Doozy.Engine.UI.UIView.ShowView("Level3", "攻城战_进攻据点");
            run.RunFrames(2);
            // Announcement is cleared after the view has shown. The asserts then show the title
            // and content were read when it opened.
            视图_攻城战_进攻据点.Announcement = null;
            Assert.Equal(("攻城战", "逍遥派进攻了洛阳"), (run.Get("视图_攻城战_进攻据点", "Title"), run.Get("视图_攻城战_进攻据点", "Content")));
        }
    }
}
