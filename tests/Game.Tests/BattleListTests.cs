/*
 * Drives the battle screens inside a running game that has entered the world. Each test builds a
 * GameRun and either pushes fight events or sets canned server replies. It then runs frames and
 * checks three things: the bound view models, the active node of the graph whose controller is
 * BattleViewModel, and the operations the server recorded. Node reads that node's name. RoundStage
 * pushes a round-stage event for round 2 in the 双方输入 stage with the given timer, then runs two
 * frames so the event is delivered before the caller asserts.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.Nody;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The battle skill and item lists, the older round input flow and its countdown.</summary>
    public class BattleListTests
    {
        private static string Node()
        {
            // Single fails the test if no graph controller, or more than one, is named
            // BattleViewModel, so it never reads another graph by mistake.
            return GraphController.Database.Single(p => p.ControllerName == "BattleViewModel").Graph.ActiveNode.Name;
        }

        private static void RoundStage(GameRun run, byte timer)
        {
            // The casts keep key 1 a short and key 3 a byte; a bare literal would box as int. Key
            // 1 is the round number, key 2 the stage, key 3 the countdown.
            run.PushFight(FightEventCode.BattleRoundStageEvent, new Dictionary<byte, object>
            {
                { 1, (short)2 }, { 2, (byte)RoundStageTypeCode.双方输入 }, { 3, timer }
            });
            run.RunFrames(2);
        }

        [Fact]
        public void ShowingThePlayerSkillsAsksForThemAndTheReplyFillsTheList()
        {
            using var run = GameRun.InWorld();
            // The canned reply gives current MP 30, max MP 50 and one skill with id 1 costing 10;
            // the asserts below read these back.
            run.Server.OnOperation((byte)OperationCode.GetSkillList, new Answer(ErrorCodes.OK, new Dictionary<byte, object>
            {
                { 1, 30 }, { 2, 50 }, { 3, new[] { new Dictionary<byte, object> { { 1, (byte)1 }, { 2, 10 } } } }
            }));
            UIView.ShowView("Level3", "玩家法术");
            // Showing the view is what sends GetSkillList, and its parameter 1 is expected to be
            // 100.
            Assert.Equal((byte)100, run.LastSent("GetSkillList").Parameters[1]);
            var list = BattleCharacterSkill.Instance;
            // The reply arrives on later frames, so frames run until MaxMp holds the reply's 50;
            // the collected log is the failure message.
            Assert.True(run.RunUntil(() => list.MaxMp == 50), string.Join("\n", run.Log));
            Assert.Equal(30, list.CurrentMp);
            var skill = Assert.Single(list.ViewModelList);
            // Skill id 1 resolves to 物理攻击 by name, and its cost of 10 comes from key 2 of the
            // reply row.
            Assert.Equal(("物理攻击", 10), (skill.Name, skill.Consume));

            // Clicking records the pending action and moves the battle graph to 选择目标.
            skill.ClickCommand.Execute();
            Assert.Equal("物理攻击", BattleViewModel.Instance.ActionName);
            Assert.Equal("选择目标", Node());
        }

        [Fact]
        public void TheCompanionSkillListStartsWithTenRows()
        {
            using var run = GameRun.InWorld();
            // Get returns object, so this cast fails the test if the source's ViewModelList is of
            // another type.
            var rows = (Peppermint.DataBinding.ObservableList<BattleAnimalSkill.ItemViewModel>)run.Get("BattleAnimalSkill", "ViewModelList");
            // The amounts must read 1 through 10 in order, and the next line needs ten distinct
            // ids, so no row repeats.
            Assert.Equal(Enumerable.Range(1, 10), rows.Select(p => p.Amount));
            Assert.Equal(10, rows.Select(p => p.Id).Distinct().Count());
        }

        [Fact]
        public void APickedBattleScreenSkillAsksForItsTarget()
        {
            using var run = GameRun.InWorld();
            // SetSkillInfo is called directly with current 20, max 50 and one skill keyed by
            // ParameterCode.Id and ParameterCode.Mp, with no server round trip.
            BattleSkillViewModel.Instance.SetSkillInfo(20, 50, new List<Dictionary<byte, object>>
            {
                new Dictionary<byte, object> { { ParameterCode.Id, (byte)1 }, { ParameterCode.Mp, 10 } }
            });
            var skill = Assert.Single((IEnumerable<BattleSkillViewModel.ItemViewModel>)run.Get("BattleSkillViewModel", "ViewModelList"));
            Assert.Equal(("物理攻击", 10), (skill.Name, skill.Consume));

            skill.ClickCommand.Execute();
            // This screen records the pick on 战斗界面.Instance, not on BattleViewModel.
            Assert.Equal("物理攻击", 战斗界面.Instance.ActionName);
        }

        [Fact]
        public void APickedItemGoesOutAsTheRoundsDecisionOnce()
        {
            using var run = GameRun.InWorld();
            // A 30-second timer keeps the countdown from ending while this test runs.
            RoundStage(run, 30);
            // The 武将手动指令 input stage puts the graph at 战斗指令, where a command can be chosen.
            run.PushFight(FightEventCode.BattleInputStageEvent, new Dictionary<byte, object> { { 1, (byte)InputStageTypeCode.武将手动指令 } });
            run.RunFrames(2);
            Assert.Equal((short)2, BattleViewModel.Instance.Round);
            Assert.Equal("战斗指令", Node());

            // The item's meta row is found by its id, not by its place in the table.
            var item = ObjectId.GenerateNewId();
            // The row's key 1 is the instance ObjectId, key 2 the meta type 3001 and key 3 the
            // amount 5.
            BattleProps.Instance.SetPropInfo(new List<Dictionary<byte, object>> { new Dictionary<byte, object> { { 1, item }, { 2, 3001 }, { 3, 5 } } });
            var prop = Assert.Single(BattleProps.Instance.ViewModelList);
            Assert.Equal(("金创药", 5), (prop.Name, prop.Amount));
            prop.ClickCommand.Execute();
            Assert.Equal(("金创药", "选择目标"), (BattleViewModel.Instance.ActionName, Node()));
            // Going back returns to 战斗指令, but the pending item survives: the decision sent later
            // still carries its id.
            BattleViewModel.Instance.GoBackCommand.Execute();
            Assert.Equal("战斗指令", Node());

            // Picking a target sends the decision with sub code 物理攻击, target B_B_3 and the item's
            // ObjectId as FunctionId. The graph then drops to idle.
            BattleViewModel.Instance.OnClickTargetUnit(BattleUnitId.B_B_3);
            var sent = run.LastSent("Battle_MakeDecision").Parameters;
            Assert.Equal((byte)BattleClientBehaviorTypeCode.物理攻击, sent[ParameterCode.SubCode]);
            Assert.Equal(BattleUnitId.B_B_3, sent[ParameterCode.Target]);
            Assert.Equal(item, sent[ParameterCode.FunctionId]);
            Assert.Equal("idle", Node());

            // Once sent, the round takes no second decision.
            BattleViewModel.Instance.OnClickTargetUnit(BattleUnitId.B_B_3);
            run.RunFrames(5);
            // The predicate form of Single fails if the second click produced a second
            // Battle_MakeDecision.
            Assert.Single(run.Server.Sent, p => p.Name == "Battle_MakeDecision");
        }

        [Fact]
        public void TheCountdownRunsOutOrStopsWithTheBattle()
        {
            using var run = GameRun.InWorld();
            // The Text component is captured once, and the asserts read its text as the countdown
            // advances.
            var text = BattleTimer.Instance._Text;
            RoundStage(run, 2);
            Assert.Equal("2", text.text);
            Assert.True(GameRun.Visible("Level3", "战斗倒计时"));
            // In this run each 32 frames lower the shown count by one: 2, then 1, then 0. At 0 the
            // countdown view hides.
            run.RunFrames(32);
            Assert.Equal("1", text.text);
            run.RunFrames(32);
            Assert.Equal("0", text.text);
            Assert.False(GameRun.Visible("Level3", "战斗倒计时"));

            RoundStage(run, 5);
            // A battle end while 5 seconds remain hides the countdown and leaves the text at 5,
            // even after 40 more frames.
            run.PushFight(FightEventCode.BattleEnd, new Dictionary<byte, object>());
            run.RunFrames(40);
            Assert.Equal("5", text.text);
            Assert.False(GameRun.Visible("Level3", "战斗倒计时"));
        }
    }
}
