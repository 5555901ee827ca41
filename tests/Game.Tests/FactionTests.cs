/*
 * Drives the game client through the guild screens and checks what it shows and sends. Each test
 * enters the world through GameRun, usually with a Level3 view already shown. It then pushes
 * server sub events built as byte-keyed dictionaries by the helpers here, reads bound values by
 * path or from the views' singleton instances, and runs commands or view methods. Outgoing
 * requests are checked by name against what the server has recorded, so they must come from
 * showing or clicking. Ids A and B recur across tests, and B also serves as the guild id in the
 * info reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The guild member list and member menu, guild affairs, the fund donation and the faction battle panel.</summary>
    public class FactionTests
    {
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718291001");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718291002");

        /// <summary>A member list row: role at 2, score 5, name 11, level 12, race 13, minutes since active 14, battle score 15.</summary>
        private static Dictionary<byte, object> Member(ObjectId id, string name, short lastActive)
        {
            // Every row carries the same role 2, score 120, level 20, elf race and battle score
            // 10, so rows differ only by id, name and minutes since active.
            return new Dictionary<byte, object> { { 0, id }, { 2, (byte)2 }, { 5, 120 }, { 11, name }, { 12, (byte)20 }, { 13, (byte)RaceTypeCode.Elf }, { 14, lastActive }, { 15, 10 } };
        }

        private static void PushMembers(GameRun run, params Dictionary<byte, object>[] rows)
        {
            // The rows go as one array under key 1, and PushSub then runs three frames so the list
            // is bound before the test reads it.
            run.PushSub(SubEventCode.SC_Request_FactionMemberList, new Dictionary<byte, object> { { 1, rows } });
        }

        /// <summary>The guild info reply: my membership (role 1, joined 2026-12-01, 300 contributed) and 逍遥派.</summary>
        private static void PushInfo(GameRun run)
        {
            // Key 1 holds my membership and key 2 the guild itself. The membership role 1 differs
            // from the rows' role 2, so MyRole can be shown to come from here and not from a row.
            run.PushSub(SubEventCode.SC_Request_FactionInfo, new Dictionary<byte, object>
            {
                { 1, new Dictionary<byte, object> { { 1, B }, { 2, (byte)1 }, { 3, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) }, { 5, 300 } } },
                { 2, new Dictionary<byte, object> { { 2, "逍遥派" }, { 3, (byte)3 }, { 4, "每晚八点帮战" }, { 5, (byte)2 }, { 6, (byte)30 }, { 9, 880 }, { 10, 50000 }, { 11, 4200 } } }
            });
        }

        [Fact]
        public void TheMemberListAsksForMembersAndInfoListsThemAndAsksForTheClickedMember()
        {
            using var run = GameRun.InWorldShowing("帮派成员列表");
            // Showing the list sends both requests without any click, and LastSent waits up to two
            // seconds for each to reach the server.
            run.LastSent("OperationEvent:CS_Request_FactionMemberList");
            run.LastSent("OperationEvent:CS_Request_FactionInfo");
            PushMembers(run, Member(A, "林月如", 45), Member(B, "赵灵儿", 0));
            PushInfo(run);
            run.PushSub(SubEventCode.SC_Faction_NewMemberToJoinAlert, new Dictionary<byte, object>());
            var row = 视图_帮派成员列表.Instance.ViewModelList[0];
            // Row 0 reads back the first member pushed, so rows keep the order they arrived in.
            Assert.Equal(("林月如", (byte)20, RaceTypeCode.Elf, (FactionRoleType)2, 120, 10), (row.MemberName, row.Level, row.Race, row.Role, row.TotalScore, row.BattleFactionScore));
            // NewMemberAlert turns true from an alert carrying no data at all, and MyRole is 1
            // from the info reply although every row says 2.
            Assert.Equal(((short)2, (FactionRoleType)1, "每晚八点帮战", true), ((short)run.Get("视图_帮派成员列表", "TotalAmount"),
                (FactionRoleType)run.Get("视图_帮派成员列表", "MyRole"), (string)run.Get("视图_帮派成员列表", "Announcement"), (bool)run.Get("视图_帮派成员列表", "NewMemberAlert")));

            // The second row's click sends that member's id B as parameter 1.
            GameRun.Do("视图_帮派成员列表", "ViewModelList[1].ClickCommand");
            Assert.Equal(B, run.LastSent("OperationEvent:CS_FactionMemberInfo").Parameters[1]);
        }

        [Fact]
        public void ANewListReplacesTheRowsShowsLastActivityInBandsAndAClickSelectsOnlyThatRow()
        {
            using var run = GameRun.InWorldShowing("帮派成员列表");
            // This one-row list must be gone after the next push; the count of 3 below shows the
            // list is replaced, not appended to.
            PushMembers(run, Member(ObjectId.GenerateNewId(), "旧人", 1));
            PushMembers(run, Member(A, "林月如", 0), Member(B, "赵灵儿", 59), Member(ObjectId.GenerateNewId(), "酒剑仙", 60));
            var rows = 视图_帮派成员列表.Instance.ViewModelList;
            // Minutes since active 0 reads as online, 59 still shows in minutes, and 60 already
            // falls into the over-an-hour band.
            Assert.Equal(new[] { "<color=green>在线</color>", "59分钟", "超过1小时" }, rows.Select(p => p.LastActiveTime));
            Assert.Equal((short)3, 视图_帮派成员列表.Instance.TotalAmount);

            GameRun.Do("视图_帮派成员列表", "ViewModelList[0].ClickCommand");
            GameRun.Do("视图_帮派成员列表", "ViewModelList[2].ClickCommand");
            // Clicking row 0 and then row 2 leaves only row 2 selected, so a click clears the
            // earlier selection.
            Assert.Equal(new[] { false, false, true }, rows.Select(p => p.Selected));
        }

        [Fact]
        public void TheMemberMenuShowsTheMemberKeepsKnownCodesAndSendsThePickedOneForThatMember()
        {
            using var run = GameRun.InWorld();
            // The menu here uses plain numeric keys; the helper checks that 999 is dropped, that
            // 254 and 255 remain as two items, and that picking the second sends 255 for A.
            run.PicksFromPlayerMenu("帮派成员详情", SubEventCode.FactionPlayerInfo, new Dictionary<byte, object>
            {
                { 1, A }, { 2, 10086 }, { 3, (byte)2 }, { 4, "林月如" }, { 5, "逍遥派" }, { 6, new short[] { 254, 999, 255 } }
            }, A);
        }

        [Fact]
        public void GuildAffairsShowTheGuildAndMyMembershipTheLogAndQuit()
        {
            using var run = GameRun.InWorldShowing("帮派内政");
            // Showing the affairs panel asks for guild info without any click.
            run.LastSent("OperationEvent:CS_Request_FactionInfo");
            PushInfo(run);
            var view = 视图_帮派内政.Instance;
            Assert.Equal(("逍遥派", (byte)3, (byte)2, (byte)30, 880, 50000, 4200), (view.FactionName, view.FactionLevel, view.JoinedAmount, view.MaxAmount, view.FactionBattleScore, view.FactionCost, view.FactionContribution));
            // The join time is checked as text in month/day/year hour:minute:second form, and the
            // membership's id B becomes the hero's guild id.
            Assert.Equal(((FactionRoleType)1, "12/01/2026 10:00:00", 300, B), (view.MyRole, view.MyCreatedAt, view.MyContribution, HeroManager.FactionId));

            run.PushSub(SubEventCode.SC_Request_FactionEventLog, new Dictionary<byte, object> { { 1, new[] { "旧事" } } });
            // This second log push replaces the first, and every entry, the last one too, ends
            // with a newline.
            run.PushSub(SubEventCode.SC_Request_FactionEventLog, new Dictionary<byte, object> { { 1, new[] { "李逍遥加入本帮", "林月如捐献1000银两" } } });
            Assert.Equal("李逍遥加入本帮\n林月如捐献1000银两\n", view.EventLog);
            视图_帮派内政.Instance.脱离帮派();
            run.LastSent("OperationEvent:CS_Faction_QuitFaction");
        }

        [Fact]
        public void TheDonationFromAffairsCountsItsContributionAndSendsGoldAndCrystal()
        {
            using var run = GameRun.InWorldShowing("帮派内政");
            视图_帮派内政.Instance.捐献资金();
            Assert.True(GameRun.Visible("Level3", "帮派_捐献资金"));
            var view = 视图_帮派_捐献资金.Instance;
            view.Gold = 1200;
            view.Crystal = 3;
            // Setting 1200 gold and 3 crystal must yield 62, so the view recomputes the
            // contribution as the fields change.
            Assert.Equal(62, view.Contribution);
            GameRun.Do("视图_帮派_捐献资金", "ClickConfirmCommand");
            var donate = run.LastSent("OperationEvent:FactionFundDonate").Parameters;
            // Confirm sends gold as parameter 1 and crystal as parameter 2, then hides the panel.
            Assert.Equal((1200, 3), ((int)donate[1], (int)donate[2]));
            Assert.False(GameRun.Visible("Level3", "帮派_捐献资金"));
        }

        [Fact]
        public void ReopeningTheDonationClearsItAndCancelSendsNothing()
        {
            using var run = GameRun.InWorldShowing("帮派内政");
            视图_帮派内政.Instance.捐献资金();
            var view = 视图_帮派_捐献资金.Instance;
            view.Crystal = 1;
            view.Gold = 499;
            // Setting crystal before gold still gives 20, so the contribution follows whichever
            // field changes last.
            Assert.Equal(20, view.Contribution);
            GameRun.Do("视图_帮派_捐献资金", "ClickCancelCommand");
            视图_帮派内政.Instance.捐献资金();
            // The instance read before cancelling is checked, so reopening resets that same
            // object's gold, crystal and contribution to zero.
            Assert.Equal((0, 0, 0), (view.Gold, view.Crystal, view.Contribution));
            Assert.DoesNotContain("OperationEvent:FactionFundDonate", run.SentNames);
        }

        [Fact]
        public void TheBattlePanelShowsTheLordScoreAndCountdownChallengesAndOpensTheBattleBoard()
        {
            using var run = GameRun.InWorldShowing("帮派帮战");
            run.LastSent("OperationEvent:CS_Faction_RequestShowBattleRank");
            // Keys 1 and 2 are empty rank arrays, key 3 is my score as a long and key 4 the
            // seconds left.
            run.PushSub(SubEventCode.SC_Push_FactionBattleRank, new Dictionary<byte, object> { { 1, new object[0] }, { 2, new object[0] }, { 3, 880L }, { 4, 90 } });
            Assert.Equal(("帮战领主", 880L), ((string)run.Get("视图_帮派帮战", "ModelName"), (long)run.Get("视图_帮派帮战", "MyScore")));
            // From 90 seconds left, the display must reach 89, shown as 01:29, within 40 frames,
            // so the countdown advances as frames run.
            Assert.True(run.RunUntil(() => 视图_帮派帮战.Instance.TimeLeft == "帮派攻城战结束:00.00:01:29", 40));

            视图_帮派帮战.Instance.挑战();
            run.LastSent("OperationEvent:CS_Faction_ApplyFactionBattle");
            // Viewing the ranking opens the leaderboard two frames later on the guild battle score
            // type and requests that list.
            视图_帮派帮战.Instance.查看排名();
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "排行榜"));
            Assert.Equal(视图_排行榜.RankTypeCode.帮战积分榜, 视图_排行榜.Instance.RankType);
            run.LastSent("OperationEvent:RankList4");
            // Hiding the panel sends the request that pairs with the one sent on showing it.
            Doozy.Engine.UI.UIView.HideView("Level3", "帮派帮战");
            run.LastSent("OperationEvent:CS_Faction_RequestHideBattleRank");
        }

        [Fact]
        public void TheCountdownShowsZeroThenEndsAndOnlyKnownTabsSwitch()
        {
            using var run = GameRun.InWorldShowing("帮派帮战");
            run.PushSub(SubEventCode.SC_Push_FactionBattleRank, new Dictionary<byte, object> { { 1, new object[0] }, { 2, new object[0] }, { 3, 0L }, { 4, 1 } });
            // With one second left, the display first shows all zeros and only then the red ended
            // text, each within 40 frames.
            Assert.True(run.RunUntil(() => 视图_帮派帮战.Instance.TimeLeft == "帮派攻城战结束:00.00:00:00", 40));
            Assert.True(run.RunUntil(() => 视图_帮派帮战.Instance.TimeLeft == "<color=red>已结束</color>", 40));

            视图_帮派帮战.Instance.OnClickPageTab("个人排名");
            // A tab name the view does not know leaves the page on the last known tab picked.
            视图_帮派帮战.Instance.OnClickPageTab("帮派");
            Assert.Equal(视图_帮派帮战.FactionBattlePageTabEnum.个人排名, 视图_帮派帮战.Instance.FactionBattlePageTab);
        }
    }
}
