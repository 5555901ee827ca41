/*
 * Drives the guild screens of a running game through GameRun. Server sub-events are pushed in with
 * PushSub. UI commands are invoked by view name and property path through GameRun.Do, or by
 * calling the view singletons directly. Outgoing operation events are checked through SentNames,
 * LastSent and Server.Sent. ShowingGuilds is shared by the first two tests and fills the guild
 * list with three rows, in the order A, B, then a freshly generated id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The guild browser, the create-guild dialog, the join applications and the guild settings.</summary>
    public class GuildTests
    {
        /// <summary>
        /// Fixed ids let assertions compare the ids a sent operation carries. A is the first listed
        /// guild and the guild loaded into the settings dialog. B is the second listed guild and
        /// also the applicant in the application list.
        /// </summary>
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718295001");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718295002");

        /// <summary>
        /// Builds one byte-keyed guild row as the list event carries it. The tests read key 2 back
        /// as FactionName, key 12 as LeaderName and key 1 as Number. Key 5 is the only value varied
        /// per guild, which is what places each guild in a different AmountStatus band.
        /// </summary>
        private static Dictionary<byte, object> Guild(ObjectId id, string name, byte joined, string announcement)
        {
            return new Dictionary<byte, object>
            {
                { 0, id }, { 1, 101 }, { 2, name }, { 3, (byte)3 }, { 4, announcement }, { 5, joined }, { 6, (byte)10 }, { 12, "李逍遥" }
            };
        }

        /// <summary>
        /// Opens the guild list view in the world and answers its list request with three guilds.
        /// Their key-5 values fall from 8 to 3 to 2, and the first test expects three different
        /// bands in that order.
        /// </summary>
        private static GameRun ShowingGuilds()
        {
            var run = GameRun.InWorldShowing("帮派列表");
            // The rows go under key 1 as an array, so list index 0 is the first guild built below
            // and index 1 is guild B.
            run.PushSub(SubEventCode.SC_Request_FactionList, new Dictionary<byte, object> { { 1, new[]
            {
                Guild(A, "逍遥派", 8, "欢迎加入"), Guild(B, "蜀山派", 3, "斩妖除魔"), Guild(ObjectId.GenerateNewId(), "拜月教", 2, ""),
            } } });
            return run;
        }

        [Fact]
        public void TheGuildListBandsEachGuildByFullnessAndAsksToJoinThePickedOne()
        {
            using var run = ShowingGuilds();
            // Showing the view alone sends the list request; the pushed reply is only what fills
            // ViewModelList.
            Assert.Contains("OperationEvent:CS_Request_FactionList", run.SentNames);
            // One band per guild in list order, so the values 8, 3 and 2 under key 5 give three
            // distinct AmountStatus values.
            Assert.Equal(new[] { "爆满", "中等", "空闲" }, 视图_帮派列表.Instance.ViewModelList.Select(p => p.AmountStatus.ToString()));
            Assert.Equal(("逍遥派", "李逍遥", 101), ((string)run.Get("视图_帮派列表", "ViewModelList[0].FactionName"),
                (string)run.Get("视图_帮派列表", "ViewModelList[0].LeaderName"), (int)run.Get("视图_帮派列表", "ViewModelList[0].Number")));

            // Clicking an entry selects it and shows its announcement. 申请入帮 then sends that
            // entry's id as parameter 1, which is B here because index 1 was clicked.
            GameRun.Do("视图_帮派列表", "ViewModelList[1].ClickCommand");
            Assert.Equal("斩妖除魔", run.Get("视图_帮派列表", "Announcement"));
            视图_帮派列表.Instance.申请入帮();
            Assert.Equal(B, run.LastSent("OperationEvent:CS_Faction_Request_Join").Parameters[1]);
            // Only the call is made here; nothing about the one-click operation's parameters is
            // asserted.
            视图_帮派列表.Instance.一键申请();
            run.LastSent("OperationEvent:CS_Faction_OneClickOperation");
        }

        [Fact]
        public void PickingAnotherGuildMovesTheChoiceAndPickingItAgainClearsItSoNoJoinIsAsked()
        {
            using var run = ShowingGuilds();
            GameRun.Do("视图_帮派列表", "ViewModelList[0].ClickCommand");
            GameRun.Do("视图_帮派列表", "ViewModelList[1].ClickCommand");
            Assert.Equal(new[] { false, true, false }, 视图_帮派列表.Instance.ViewModelList.Select(p => p.Selected));
            // A second click on the already selected entry clears the selection, and the
            // announcement falls back to "无".
            GameRun.Do("视图_帮派列表", "ViewModelList[1].ClickCommand");
            Assert.Equal(("无", false), ((string)run.Get("视图_帮派列表", "Announcement"), (bool)run.Get("视图_帮派列表", "ViewModelList[1].Selected")));
            视图_帮派列表.Instance.申请入帮();
            // Frames are run before the negative check, so a join request queued by 申请入帮 would
            // have had time to appear in SentNames.
            run.RunFrames(3);
            Assert.DoesNotContain("OperationEvent:CS_Faction_Request_Join", run.SentNames);
        }

        [Fact]
        public void TheCreateButtonOpensTheDialogWhichSendsTheNameAndCrystalPayment()
        {
            using var run = GameRun.InWorldShowing("帮派列表");
            // FactionCreate opens the create dialog on the Level3 layer. The name and the crystal
            // choice set next are what the confirm step sends as parameters 1 and 2.
            视图_帮派列表.Instance.FactionCreate();
            Assert.True(GameRun.Visible("Level3", "帮派_创建帮派"));
            视图_帮派_创建帮派.Instance.FactionName = "仙剑门";
            GameRun.Do("视图_帮派_创建帮派", "ClickCrystalCommand");
            GameRun.Do("视图_帮派_创建帮派", "ClickConfirmCommand");
            var create = run.LastSent("OperationEvent:FactionCreate").Parameters;
            // Picking crystal leaves false in parameter 2. Confirming both sends the operation and
            // closes the dialog.
            Assert.Equal(("仙剑门", false), ((string)create[1], (bool)create[2]));
            Assert.False(GameRun.Visible("Level3", "帮派_创建帮派"));
        }

        [Fact]
        public void CancelledDialogsCloseWithoutSendingAndTheCreateDialogReopensWithGoldAndNoName()
        {
            using var run = GameRun.InWorld();
            // Both dialogs are opened straight through Show, with no list view behind them.
            视图_帮派_创建帮派.Show();
            视图_帮派_创建帮派.Instance.FactionName = "仙剑门";
            GameRun.Do("视图_帮派_创建帮派", "ClickCrystalCommand");
            GameRun.Do("视图_帮派_创建帮派", "ClickCancelCommand");
            视图_帮派_帮派设置.Show();
            GameRun.Do("视图_帮派_帮派设置", "ClickCancelCommand");
            Assert.False(GameRun.Visible("Level3", "帮派_创建帮派") || GameRun.Visible("Level3", "帮派_帮派设置"));

            // Reopening after a cancel starts from an empty name and UseGold true, so neither the
            // typed name nor the crystal choice survives the cancel.
            视图_帮派_创建帮派.Show();
            Assert.Equal(("", true), ((string)run.Get("视图_帮派_创建帮派", "FactionName"), (bool)run.Get("视图_帮派_创建帮派", "UseGold")));
            // Frames run before the check, so a create or setting operation queued by either
            // cancel would show up in SentNames.
            run.RunFrames(3);
            Assert.DoesNotContain(run.SentNames, p => p == "OperationEvent:FactionCreate" || p == "OperationEvent:FactionSetting");
        }

        [Fact]
        public void TheApplicationListShowsTheApplicantsAndAcceptsOrRejectsEach()
        {
            // Showing the application list sends the request by itself; the pushed
            // FactionApplyList reply is what fills the rows.
            using var run = GameRun.InWorldShowing("帮派申请列表");
            Assert.Contains("OperationEvent:FactionAskForJoin", run.SentNames);
            run.PushSub(SubEventCode.FactionApplyList, new Dictionary<byte, object> { { 1, new[]
            {
                new Dictionary<byte, object> { { 0, B }, { 2, "酒剑仙" }, { 3, (byte)40 }, { 4, (byte)1 }, { 6, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) } },
            } } });
            // Key 4 value 1 is read back as RaceTypeCode.Elf. The time under key 6 comes back as
            // text with the month first and a 24-hour clock.
            Assert.Equal(("酒剑仙", (byte)40, RaceTypeCode.Elf, "12/01/2026 10:00:00"), ((string)run.Get("视图_帮派申请列表", "ViewModelList[0].MemberName"),
                (byte)run.Get("视图_帮派申请列表", "ViewModelList[0].Level"), (RaceTypeCode)run.Get("视图_帮派申请列表", "ViewModelList[0].Race"),
                (string)run.Get("视图_帮派申请列表", "ViewModelList[0].LastActiveTime")));

            // Accept and reject both go out as FactionReject and differ only in parameter 2: true
            // for accept, false for reject. The last assertion checks them in click order.
            GameRun.Do("视图_帮派申请列表", "ViewModelList[0].AcceptCommand");
            GameRun.Do("视图_帮派申请列表", "ViewModelList[0].RejectCommand");
            // The two sends are polled for up to two seconds. SpinUntil returns false on timeout,
            // which fails the assertion.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => run.SentNames.Count(p => p == "OperationEvent:FactionReject") == 2, 2000));
            Assert.Equal(new object[] { B, true, B, false }, run.Server.Sent.Where(p => p.Name == "OperationEvent:FactionReject").SelectMany(p => new[] { p.Parameters[1], p.Parameters[2] }));
        }

        [Fact]
        public void TheSettingsDialogLoadsTheGuildsNameAndNoticeAndSendsTheEditedOnes()
        {
            using var run = GameRun.InWorldShowing("帮派申请列表");
            // FactionSetting opens the settings dialog and makes it ask for FactionInfo. The
            // reply's nested dictionary under key 2 supplies the name at key 2 and the notice at
            // key 4 that the dialog shows.
            视图_帮派申请列表.Instance.FactionSetting();
            Assert.True(GameRun.Visible("Level3", "帮派_帮派设置"));
            run.LastSent("OperationEvent:FactionInfo");
            run.PushSub(SubEventCode.FactionInfo, new Dictionary<byte, object>
            {
                { 1, new Dictionary<byte, object> { { 1, A }, { 2, (byte)1 } } }, { 2, new Dictionary<byte, object> { { 2, "逍遥派" }, { 4, "欢迎加入" } } }
            });
            Assert.Equal(("逍遥派", "欢迎加入"), ((string)run.Get("视图_帮派_帮派设置", "FactionName"), (string)run.Get("视图_帮派_帮派设置", "Announcement")));

            // Only the notice is edited, so the name sent in parameter 1 is the one loaded from
            // FactionInfo.
            视图_帮派_帮派设置.Instance.Announcement = "招新";
            GameRun.Do("视图_帮派_帮派设置", "ClickConfirmCommand");
            var setting = run.LastSent("OperationEvent:FactionSetting").Parameters;
            Assert.Equal(("逍遥派", "招新"), ((string)setting[1], (string)setting[2]));
            Assert.False(GameRun.Visible("Level3", "帮派_帮派设置"));
        }
    }
}
