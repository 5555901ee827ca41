/*
 * Pushes team snapshots and team sub-events through GameRun. It then checks how the HUD dock, the
 * member menu, the applications list and the members panel read them, and which team operation
 * each click sends. Member and Team build the snapshot layout: the leader id at key 1, the
 * matching flag at key 2 and the member rows at key 3. The dock and the panel read key 6 of a row
 * differently, so the same helper gives race in one and the leader mark in the other.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The party dock on the HUD, the team member menu, the join applications and the team members panel.</summary>
    public class TeamTests
    {
        private static readonly ObjectId Hero = ObjectId.Parse("65a1b2c3d4e5f60718293a4b");
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718290001");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718290002");

        /// <summary>A member row of a team snapshot: model 2 (侠女); key 6 is the race for the dock and the leader flag for the panel, key 7 the MmoTypeCode.</summary>
        private static Dictionary<byte, object> Member(ObjectId id, string name, byte level, byte six, byte mmoType = 0)
        {
            // Model 2 always shows as 侠女. In the dock, a key 6 of 0 shows as Dwarfren and 1 as
            // Elf. In the panel, a 1 at key 6 marks the leader.
            return new Dictionary<byte, object> { { 1, id }, { 2, (short)2 }, { 3, level }, { 4, name }, { 5, "少侠" }, { 6, six }, { 7, mmoType } };
        }

        private static Dictionary<byte, object> Team(ObjectId leader, params Dictionary<byte, object>[] members)
        {
            // Key 2 is true in every snapshot, which is why TeamMatching reads true until a
            // stop-matching event arrives.
            return new Dictionary<byte, object> { { 1, leader }, { 2, true }, { 3, members } };
        }

        [Fact]
        public void TheDockShowsTheServersPartyWithTheLeaderLastAndAsksForAClickedMembersMenu()
        {
            using var run = GameRun.InWorld();
            Assert.True(GameRun.Visible("Level3", "队员Dock"));
            视图_队员Dock.Instance.创建队伍();
            Assert.NotNull(run.LastSent("OperationEvent:队伍_创建"));
            // With Hero as leader the dock reports IsTeamLeader. The Mirror member becomes 幻象 and
            // is listed first, while the leader comes last as 队长.
            run.PushSub(SubEventCode.全队信息, Team(Hero, Member(Hero, "李逍遥", 12, 0), Member(A, "林月如", 20, 1, (byte)MmoTypeCode.Mirror)));
            Assert.Equal((true, true, true), ((bool)run.Get("视图_队员Dock", "HasTeam"), (bool)run.Get("视图_队员Dock", "IsTeamLeader"), (bool)run.Get("视图_队员Dock", "TeamMatching")));
            Assert.Equal(new[] { ("林月如", "Elf", "侠女", 视图_队员Dock.TeamMemberType.幻象), ("李逍遥", "Dwarfren", "侠女", 视图_队员Dock.TeamMemberType.队长) },
                视图_队员Dock.Instance.ItemList.Select(p => (p.Name, p.Race, p.ModelName, p.MemberType)));

            GameRun.Do("视图_队员Dock", "ItemList[0].ClickCommand");
            // The dock's first row is member A, so its click asks for A's menu.
            Assert.Equal(A, run.LastSent("OperationEvent:队伍_请求菜单").Parameters[1]);
        }

        [Fact]
        public void TheDockLevelsUpListedMembersOnlyAndClearsItsStateWhenMatchingStopsOrTheTeamIsLeft()
        {
            using var run = GameRun.InWorld();
            // Here A leads, so IsTeamLeader is false and Hero's row comes first.
            run.PushSub(SubEventCode.全队信息, Team(A, Member(Hero, "李逍遥", 12, 0), Member(A, "林月如", 20, 1)));
            Assert.False((bool)run.Get("视图_队员Dock", "IsTeamLeader"));
            run.PushSub(SubEventCode.队伍_队员升级, new Dictionary<byte, object> { { 1, Hero }, { 2, 13 } });
            // B is not in the team, so its level 99 changes nothing. Only Hero's level moves, from
            // 12 to 13.
            run.PushSub(SubEventCode.队伍_队员升级, new Dictionary<byte, object> { { 1, B }, { 2, 99 } });
            Assert.Equal(new[] { 13, 20 }, 视图_队员Dock.Instance.ItemList.Select(p => p.Level));

            run.PushSub(SubEventCode.队伍_停止匹配, new Dictionary<byte, object>());
            // Stopping the match clears only TeamMatching; the team itself remains.
            Assert.Equal((false, true), ((bool)run.Get("视图_队员Dock", "TeamMatching"), (bool)run.Get("视图_队员Dock", "HasTeam")));
            run.PushSub(SubEventCode.队伍_离开, new Dictionary<byte, object>());
            Assert.False((bool)run.Get("视图_队员Dock", "HasTeam"));
            // Leaving keeps the rows but blanks them to an empty id and name.
            Assert.All(视图_队员Dock.Instance.ItemList, p => Assert.Equal((ObjectId.Empty, ""), (p.Id, p.Name)));

            // true sends a start-matching request and false a stop-matching request.
            视图_队员Dock.Instance.开始匹配(true);
            视图_队员Dock.Instance.开始匹配(false);
            Assert.NotNull(run.LastSent("OperationEvent:队伍_开始匹配"));
            Assert.NotNull(run.LastSent("OperationEvent:队伍_停止匹配"));
        }

        [Fact]
        public void TheMemberMenuShowsTheServersKnownActionsAndSendsThePickedOneForThatMember()
        {
            using var run = GameRun.InWorld();
            Assert.False(GameRun.Visible("Level3", "队员详情"));
            run.PicksFromPlayerMenu("队员详情", SubEventCode.队伍_打开菜单, new Dictionary<byte, object>
            {
                { 1, A }, { 2, 10086 }, { 3, (short)2 }, { 4, "林月如" }, { 5, "逍遥派" }, { 6, new short[] { 254, 999, 255 } }
            }, A);
        }

        [Fact]
        public void TheApplicationsListSkipsUnknownCharactersAndAcceptsOrClearsOnTheServer()
        {
            using var run = GameRun.InWorldShowing("组队_申请列表");
            Assert.NotNull(run.LastSent("OperationEvent:队伍_获取申请列表"));
            // Key 4 selects race and gender: 4 reads as Elf and WoMan, and 99 is not a known
            // character, so B's row is dropped.
            run.PushSub(SubEventCode.队伍_获取申请列表, new Dictionary<byte, object> { { 1, new[]
            {
                new Dictionary<byte, object> { { 1, A }, { 2, "赵灵儿" }, { 3, 18 }, { 4, (byte)4 } },
                new Dictionary<byte, object> { { 1, B }, { 2, "无名" }, { 3, 1 }, { 4, (byte)99 } },
            } } });
            var row = 视图_组队_申请列表.Instance.ItemList.Single();
            Assert.Equal(("赵灵儿", 18, "Elf", "WoMan"), (row.Name, row.Level, row.Race, row.Gender));

            // Accepting sends the applicant's id, A.
            GameRun.Do("视图_组队_申请列表", "ItemList[0].ClickAcceptCommand");
            Assert.Equal(A, run.LastSent("OperationEvent:队伍_接受入队申请").Parameters[1]);
            视图_组队_申请列表.Instance.清空列表();
            Assert.NotNull(run.LastSent("OperationEvent:队伍_清空申请列表"));
        }

        [Fact]
        public void TheMembersPanelFillsItsSlotsWithTheLeaderFlaggedAndKicksAClickedMember()
        {
            using var run = GameRun.InWorldShowing("组队_队员列表");
            // Hero leads and has the key 6 flag of 1, so slot 1 shows as leader and slot 2 does
            // not.
            run.PushSub(SubEventCode.队伍_全队信息, Team(Hero, Member(Hero, "李逍遥", 12, 1), Member(A, "林月如", 20, 0)));
            Assert.Equal((true, true, true), ((bool)run.Get("视图_组队_队员列表", "HasTeam"), (bool)run.Get("视图_组队_队员列表", "IsTeamLeader"), (bool)run.Get("视图_组队_队员列表", "TeamMatching")));
            Assert.Equal(("李逍遥", true, "林月如", false, "侠女"), ((string)run.Get("视图_组队_队员列表", "队员1.Name"), (bool)run.Get("视图_组队_队员列表", "队员1.IsLeader"),
                (string)run.Get("视图_组队_队员列表", "队员2.Name"), (bool)run.Get("视图_组队_队员列表", "队员2.IsLeader"), (string)run.Get("视图_组队_队员列表", "队员2.ModelName")));

            // Clicking the second slot kicks that member, A.
            GameRun.Do("视图_组队_队员列表", "队员2.ClickCommand");
            Assert.Equal(A, run.LastSent("OperationEvent:队伍_踢对方出队").Parameters[1]);
        }

        [Fact]
        public void TheMembersPanelKeepsThreeSlotsRefillsThemOnEachSnapshotAndFreesThemWhenTheTeamIsLeft()
        {
            using var run = GameRun.InWorld();
            var c = ObjectId.Parse("65a1b2c3d4e5f60718290003");
            // Four members are sent but the panel keeps three slots, so the fourth, Hero, gets
            // none. A leads, so IsTeamLeader is false.
            run.PushSub(SubEventCode.队伍_全队信息, Team(A, Member(A, "林月如", 20, 1), Member(B, "赵灵儿", 18, 0), Member(c, "阿奴", 15, 0), Member(Hero, "李逍遥", 12, 0)));
            Assert.False((bool)run.Get("视图_组队_队员列表", "IsTeamLeader"));
            Assert.Equal(new[] { "林月如", "赵灵儿", "阿奴" }, 视图_组队_队员列表.Instance.ItemList.Select(p => p.Name));
            // A smaller snapshot refills the slots from the start and blanks the rest to an empty
            // name.
            run.PushSub(SubEventCode.队伍_全队信息, Team(A, Member(A, "林月如", 20, 1)));
            Assert.Equal(new[] { "林月如", "", "" }, 视图_组队_队员列表.Instance.ItemList.Select(p => p.Name));

            // The new-applicant alert raises a flag that stays set until
            // NewTeamMemberAlert_Onclick clears it.
            run.PushSub(SubEventCode.Alert_新队员申请, new Dictionary<byte, object>());
            Assert.True((bool)run.Get("视图_组队_队员列表", "NewTeamMemberAlert"));
            视图_组队_队员列表.Instance.NewTeamMemberAlert_Onclick();
            Assert.False((bool)run.Get("视图_组队_队员列表", "NewTeamMemberAlert"));

            run.PushSub(SubEventCode.队伍_离开, new Dictionary<byte, object>());
            // Leaving clears HasTeam and marks the first slot not Ready.
            Assert.Equal((false, false), ((bool)run.Get("视图_组队_队员列表", "HasTeam"), 视图_组队_队员列表.Instance.队员1.Ready));
        }
    }
}
