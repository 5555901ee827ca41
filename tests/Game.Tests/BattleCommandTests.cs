/*
 * Drives the battle command panels through a GameRun harness. Each test enters a battle, pushes a
 * BattleInputStageEvent to open a hero or companion input stage, and presses panel buttons or
 * bound commands. It then checks the BattleCombatCommand operations the client sends. Battle and
 * Stage share one order: push the stage, then run two frames before anything is tapped. Sent
 * counts every command sent so far in the run, so callers pass a running total that includes
 * commands sent by auto mode. The last test starts a watched battle and checks that the screen's
 * graph rests on the 无指令 node.
 */
using System.Collections.Generic;
using System.Linq;
using Components.Battle.Scripts;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine.UI;
using Xunit;
using T = Hope.Common.Model.BattleInstructionType;

namespace Game.Tests
{
    /// <summary>The battle command panels, their commands, the battle screen and auto mode.</summary>
    public class BattleCommandTests
    {
        /// <summary>
        /// The same seat that BattleTests starts the bandit on, so a tap here reaches the unit
        /// those helpers seat.
        /// </summary>
        private static readonly BattleUnitId Bandit = BattleTests.Bandit;
        /// <summary>
        /// The target id the assertions expect on commands that name no unit: defense, call, and
        /// the companion's auto-mode attack.
        /// </summary>
        private static readonly BattleUnitId NoTarget = BattleUnitId.B_B_3;
        /// <summary>
        /// In these tests the Hero stage shows the 人物手动指令 panel and the Companion stage shows the
        /// 武将手动指令 panel.
        /// </summary>
        private const InputStageTypeCode Hero = InputStageTypeCode.武将手动指令, Companion = InputStageTypeCode.侍从手动指令;

        /// <summary>
        /// Returns an undisposed run with the hero and bandit seated and the given stage open.
        /// Callers own it through `using`.
        /// </summary>
        private static GameRun Battle(InputStageTypeCode stage)
        {
            var run = BattleTests.InBattle();
            Stage(run, stage);
            return run;
        }

        private static void Stage(GameRun run, InputStageTypeCode stage)
        {
            // Key 1 carries the stage code as a byte. Callers tap the panel right after this
            // returns, so the two frames come first.
            run.PushFight(FightEventCode.BattleInputStageEvent, new Dictionary<byte, object> { { 1, (byte)stage } });
            run.RunFrames(2);
        }

        private static void Tap(string panel, string button)
        {
            // Presses the button by invoking its onClick directly, with no pointer input. The [0]
            // index needs the named view to exist under the Battle category; if it does not, the
            // lookup throws.
            UIView.GetViews("Battle", panel)[0].transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        private static void Click(GameRun run, string source, string path)
        {
            // The list behind the source fills only after the server stub answers, so the command
            // is run only once the list has rows. A RunUntil timeout returns false and fails the
            // assert.
            Assert.True(run.RunUntil(() => (int)run.Get(source, "ViewModelList.Count") > 0));
            BindingUtility.GetCommand(BindingManager.Instance.GetSource(source), path).Execute();
        }

        /// <summary>What a tap on the bandit does: BattleManager hands its seat on.</summary>
        private static void TapBandit() => 战斗界面.Instance.OnClickTarget(BattleManager.Instance.BattleItemViewModelList.First(p => p.BattleUnitId == Bandit).Seat);

        /// <summary>Waits for the count-th command: type, target, skill, prop, companion.</summary>
        private static void Sent(GameRun run, int count, T type, BattleUnitId target, byte skill = 0, short prop = 0, ObjectId animal = default)
        {
            // count is the total number of commands sent during the run, not the number sent by
            // this step. If the total has already gone past count, the wait runs until it times
            // out.
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:BattleCombatCommand") == count));
            var p = run.LastSent("OperationEvent:BattleCombatCommand").Parameters;
            // The expected values are boxed as byte, BattleUnitId, byte, short and ObjectId, and
            // are compared element by element with Equals. A default skill 0 must therefore arrive
            // as a byte zero, not an int.
            Assert.Equal(new object[] { (byte)type, target, skill, prop, animal }, new[] { p[1], p[2], p[3], p[4], p[5] });
        }

        [Fact]
        public void TheHeroAttacksTheUnitTappedAndDefendsWithoutTarget()
        {
            using var run = Battle(Hero);
            // Attack opens target selection, and the bandit tap sends the first command as Common
            // on the bandit. After that, the auto panel shows.
            Tap("人物手动指令", "攻击");
            Assert.True(GameRun.Visible("Battle", "选择目标"));
            TapBandit();
            Sent(run, 1, T.Common, Bandit);
            Assert.True(GameRun.Visible("Battle", "战斗_自动指令"));

            // A second stage reopens the hero panel. Defense sends the second command, with the
            // no-target id.
            Stage(run, Hero);
            Tap("人物手动指令", "防御");
            Sent(run, 2, T.Defense, NoTarget);

            // The replay plays under the auto panel.
            BattleTests.PlayVideo(run, BattleTests.Record(BattleClientBehaviorTypeCode.Reset, BattleTests.Hero));
            Assert.True(GameRun.Visible("Battle", "战斗_自动指令"));
        }

        [Fact]
        public void TheHeroSummonsAnIdleCompanionButNotOneAlreadyFighting()
        {
            // Kept so the Call command can be checked against the idle companion's id.
            var idle = ObjectId.GenerateNewId();
            // Builds one companion row for the LoadBattleAnimals answer. Key 5 carries the status
            // byte, which decides whether the row can be summoned.
            Dictionary<byte, object> Animal(ObjectId id, AnimalBattleStatus status) => new Dictionary<byte, object>
                { { 0, id }, { 1, (short)1 }, { 2, "小白" }, { 3, 3 }, { 4, true }, { 5, (byte)status } };
            using var run = Battle(Hero);
            // The answer is registered before the tap opens the summon panel. Row 0 is fighting
            // and row 1 is idle, which is why the clicks below use those indices.
            run.Server.OnOperation((byte)OperationCode.LoadBattleAnimals, new Answer(ErrorCodes.OK, new Dictionary<byte, object>
                { { 1, new[] { Animal(ObjectId.GenerateNewId(), AnimalBattleStatus.Fight), Animal(idle, AnimalBattleStatus.Idle) } } }));
            Tap("人物手动指令", "召唤");
            Assert.True(GameRun.Visible("Battle", "人物召唤"));
            // The fighting companion is refused with a log line and sends nothing, so the idle
            // one's Call is still the first command.
            Click(run, "召唤视图", "ViewModelList[0].ClickCommand");
            Assert.Contains("出战中的武将不能再次出战", run.Log);
            Click(run, "召唤视图", "ViewModelList[1].ClickCommand");
            Sent(run, 1, T.Call, NoTarget, animal: idle);
        }

        [Fact]
        public void TheCompanionUsesAnItemOnTheUnitTappedAfterPickingOne()
        {
            using var run = Battle(Companion);
            // One prop row whose key 1 is 3001, the value the command's prop field carries later.
            run.Server.OnOperation((byte)OperationCode.LoadBattleProps, new Answer(ErrorCodes.OK, new Dictionary<byte, object>
                { { 1, new[] { new Dictionary<byte, object> { { 0, ObjectId.GenerateNewId() }, { 1, (short)3001 }, { 2, 4 } } } } }));
            Tap("武将手动指令", "道具");
            // During the companion stage, the prop list request carries BiOwner.武将 as parameter 1.
            Assert.Equal((byte)BiOwner.武将, run.LastSent("LoadBattleProps").Parameters[1]);
            Assert.True(GameRun.Visible("Battle", "战斗道具"));
            Click(run, "道具视图", "ViewModelList[0].ClickCommand");
            // Picking the prop sets the screen's ActionName before any target is tapped.
            Assert.Equal("金创药", run.Get("战斗界面", "ActionName"));
            TapBandit();
            Sent(run, 1, T.Props, Bandit, prop: 3001);

            // The next turn forgets the item: a tap before picking one asks for it.
            Stage(run, Companion);
            Tap("武将手动指令", "道具");
            TapBandit();
            Assert.Contains("先选择道具", run.Log);
            // Still one command in total, so the tap without a picked prop sent nothing.
            Assert.Equal(1, run.SentNames.Count(p => p == "OperationEvent:BattleCombatCommand"));
        }

        [Fact]
        public void TheHeroCastsItsSecondSkillNamedOnThePanel()
        {
            using var run = Battle(Hero);
            Assert.Equal("横扫千军", run.Get("视图_战斗_手动指令", "SpellName1"));
            Assert.Equal("开山斩", run.Get("视图_战斗_手动指令", "SpellName2"));
            // The second skill button sends HurtHp with skill 2 on the tapped bandit.
            Tap("人物手动指令", "技能2");
            Assert.Equal("开山斩", run.Get("战斗界面", "ActionName"));
            TapBandit();
            Sent(run, 1, T.HurtHp, Bandit, skill: 2);
        }

        [Fact]
        public void TheScreenCountsTheRoundDownAndShowsThePanelOfEachStage()
        {
            using var run = Battle(Companion);
            Assert.True(GameRun.Visible("Battle", "武将手动指令"));
            Assert.False(GameRun.Visible("Battle", "人物手动指令"));
            // Key 1 is round 2 as a short, key 2 is the stage code, and key 3 is 30 as a byte. The
            // screen counts Second down from 30, so reaching 29 shows the countdown running.
            run.PushFight(FightEventCode.BattleRoundStageEvent, new Dictionary<byte, object> { { 1, (short)2 }, { 2, (byte)RoundStageTypeCode.指令选择 }, { 3, (byte)30 } });
            // The cast needs Second to be a byte property; any other type throws here.
            Assert.True(run.RunUntil(() => (byte)run.Get("战斗界面", "Second") == 29));
            Assert.Equal((short)2, run.Get("战斗界面", "Round"));
        }

        [Fact]
        public void AutoModeRepeatsTheHerosLastCommandAndAttacksWithTheCompanion()
        {
            using var run = Battle(Hero);
            Tap("人物手动指令", "防御");
            // The tap sends command 1 as Defense. Enabling auto right after sends command 2, which
            // repeats it.
            视图_战斗_自动指令.Instance.EnableAuto();
            Sent(run, 2, T.Defense, NoTarget);

            // Taps are ignored; the companion's stage sends a plain attack.
            TapBandit();
            Stage(run, Companion);
            Sent(run, 3, T.Common, NoTarget);
            视图_战斗_自动指令.Instance.DisableAuto();
            // The last stage opened was the companion's, so disabling auto brings back the 武将手动指令
            // panel.
            Assert.True(GameRun.Visible("Battle", "武将手动指令"));
        }

        [Fact]
        public void AWatchedBattleGetsNoCommandPanel()
        {
            using var run = GameRun.InWorld();
            // Key 8 is true and only a defender is seated, so no hero-side input stage is set up
            // for this client.
            run.PushFight(FightEventCode.BattleStart, new Dictionary<byte, object>
                { { 3, (byte)BattleCamp.Attacker }, { 6, new[] { GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼") } }, { 8, true } });
            run.RunFrames(2);
            Assert.Equal("无指令", 战斗界面.Instance._GraphController.Graph.ActiveNode.Name);
        }
    }
}
