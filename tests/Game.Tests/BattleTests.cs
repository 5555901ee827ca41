/*
 * Starts a battle through the GameRun harness and checks how units are seated, played and removed.
 * It also supplies helpers that the other battle test classes share. InBattle seats a hero and a
 * bandit on the third seat of opposite camps and waits until every unit has a Binder. Record
 * builds one behaviour record, and PlayVideo pushes records as a BattleVideoEvent, then waits for
 * a new BattlePlayEnd. Tests use these helpers to check seats and angles, ground taps and shouts,
 * HP, MP and buff updates, melee movement, units entering and leaving, weapon effects and
 * screen-wide spells.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Hero and Bandit differ only by camp. Both match the fighters that InBattle starts on
        /// BattleUnitOrder.Third.
        /// </summary>
        internal static readonly BattleUnitId Hero = new BattleUnitId(BattleCamp.Attacker, BattleRow.第一排, BattleUnitOrder.Third);
        internal static readonly BattleUnitId Bandit = new BattleUnitId(BattleCamp.Defender, BattleRow.第一排, BattleUnitOrder.Third);

        /// <summary>
        /// The run is returned undisposed. Each caller disposes it with `using`.
        /// </summary>
        internal static GameRun InBattle()
        {
            var run = GameRun.InWorld();
            run.StartBattle(GameRun.Fighter(BattleCamp.Attacker, BattleUnitOrder.Third, "李逍遥"),
                GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼"));
            // A Binder on every view model means each unit's scene object exists. On a timeout,
            // the run's log becomes the failure message.
            Assert.True(run.RunUntil(() => Units.All(p => p.Binder != null)), string.Join("\n", run.Log));
            return run;
        }

        /// <summary>
        /// Read from BattleManager on every access, so checks made after an Enter, a Leave or
        /// BattleEnd see the current units.
        /// </summary>
        private static IList<BattleItemViewModel> Units => BattleManager.Instance.BattleItemViewModelList;

        /// <summary>
        /// First throws if no unit has the id, for example after that unit's Leave record has
        /// played.
        /// </summary>
        internal static BattleItemViewModel Unit(BattleUnitId id) => Units.First(p => p.BattleUnitId == id);

        /// <summary>
        /// Key 0 holds the behaviour type as a byte, and ActorId holds the actor. Extra pairs are
        /// written by indexer, so a later pair with the same key replaces an earlier one, even key
        /// 0 or the actor.
        /// </summary>
        internal static Dictionary<byte, object> Record(BattleClientBehaviorTypeCode type, BattleUnitId actor, params (BattleParameterCode, object)[] values)
        {
            var record = new Dictionary<byte, object> { { 0, (byte)type }, { (byte)BattleParameterCode.ActorId, actor } };
            foreach (var (key, value) in values)
            {
                record[(byte)key] = value;
            }
            return record;
        }

        internal static void PlayVideo(GameRun run, params Dictionary<byte, object>[] records)
        {
            // The current count is taken before the push, so the wait needs a new BattlePlayEnd
            // and an earlier one cannot satisfy it. All records go in one event under key 1, and
            // the first new end after the push ends the wait.
            var ends = run.SentNames.Count(p => p == "BattlePlayEnd");
            run.PushFight(FightEventCode.BattleVideoEvent, new Dictionary<byte, object> { { 1, records } });
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "BattlePlayEnd") > ends, 1500), string.Join("\n", run.Log));
        }

        [Fact]
        public void ABattleSeatsItsUnitsByCampAndTheEndMessageClearsIt()
        {
            using var run = InBattle();
            // Each camp maps to a screen side: the attacker to 友方 and the defender to 敌方. The seat
            // table holds 20 seats.
            Assert.Equal(BattleScreenCamp.友方, Unit(Hero).Seat.ScreenCamp);
            Assert.Equal(BattleScreenCamp.敌方, Unit(Bandit).Seat.ScreenCamp);
            Assert.Equal(20, BattlePosition.Instance.Seats.Count);
            // Once bound, a unit stands on its seat's original position.
            Assert.Equal(Unit(Bandit).Seat.OriginalPosition, Unit(Bandit).Binder.transform.position);
            Assert.Equal(315f, Unit(Hero).Angle);
            Assert.Equal(135f, Unit(Bandit).Angle);

            // An empty BattleEnd clears every unit and hides the background once the battle is no
            // longer active.
            run.PushFight(FightEventCode.BattleEnd, new Dictionary<byte, object>());
            Assert.True(run.RunUntil(() => !BattleManager.IsBattleActive));
            Assert.Empty(Units);
            Assert.False(BattleManager.Instance.BattleBackground.activeSelf);
        }

        [Fact]
        public void AGroundTapOnAnEnemySendsAPhysicalAttackOnItAndAShoutShowsOverItsUnit()
        {
            using var run = InBattle();
            // Puts the pointer on the bandit's seat. The click is sent at once, because the
            // command is read without waiting.
            Input.mousePosition = Unit(Bandit).Seat.ScreenPoint;
            Object.FindObjectOfType<PlayerInputController>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
            var command = run.LastSent("OperationEvent:BattleCombatCommand").Parameters;
            Assert.Equal((byte)BattleInstructionType.Common, command[1]);
            Assert.Equal(Bandit, command[2]);

            // The shout names its unit by UnitId. The text arrives as element 1 of the message
            // entry on that unit.
            run.Server.Push(GameServer.ServerEvent.Sub(SubEventCode.JpMmoMessage战斗喊话, new Dictionary<byte, object>
            {
                { ParameterCode.UnitId, Bandit }, { ParameterCode.Message, "看刀" }
            }));
            Assert.True(run.RunUntil(() => Unit(Bandit).UserMessageList.Count == 1));
            Assert.Equal("看刀", Unit(Bandit).UserMessageList[0].Message[1]);
        }

        [Fact]
        public void AUnitShowsItsSnapshotThenEachRecordsHpMpAndBuffs()
        {
            using var run = GameRun.InWorld();
            // With hp 30 the unit's HpBar reads 0.3 before any record plays.
            var bandit = GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼", hp: 30);
            // Key 15 of the fighter row is the starting buff map, buff type to byte.
            bandit[15] = new Dictionary<byte, byte> { { (byte)BattleBuffType.灼烧, 2 }, { (byte)BattleBuffType.眩晕, 1 } };
            run.StartBattle(GameRun.Fighter(BattleCamp.Attacker, BattleUnitOrder.Third, "李逍遥"), bandit);
            Assert.True(run.RunUntil(() => Units.All(p => p.Binder != null)));
            Assert.Equal(0.3f, Unit(Bandit).HpBar);
            Assert.True(Unit(Bandit).灼烧 && Unit(Bandit).眩晕);

            // A Static record sets Hp 50, so the body message shows +20 (50 minus 30). Its
            // BuffInfo replaces the buffs rather than adding to them: 加攻 is set, and the earlier
            // 灼烧 and 眩晕 are cleared.
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.Static, Bandit, (BattleParameterCode.Hp, 50), (BattleParameterCode.Mp, 10),
                (BattleParameterCode.BuffInfo, new Dictionary<byte, byte> { { (byte)BattleBuffType.加攻, 1 } })));
            Assert.Equal(0.2f, Unit(Bandit).MpBar);
            Assert.Equal("+20", Unit(Bandit).BodyMessageList.Single().Message[1]);
            Assert.True(Unit(Bandit).加攻);
            Assert.False(Unit(Bandit).灼烧 || Unit(Bandit).眩晕);
        }

        [Fact]
        public void AMeleeAttackRunsInHitsAndTheResetWalksBack()
        {
            using var run = InBattle();
            // Four records play in one event: hero melee on the bandit, bandit hurt to 70, bandit
            // ranged attack on the hero, and hero hurt to 0. The bandit's drop to 70 shows as -30
            // in its header list.
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.MeleeAttack, Hero, (BattleParameterCode.TargetId, Bandit)),
                Record(BattleClientBehaviorTypeCode.Hurt, Bandit, (BattleParameterCode.Hp, 70)),
                Record(BattleClientBehaviorTypeCode.RangeAttack, Bandit, (BattleParameterCode.TargetId, Hero)),
                Record(BattleClientBehaviorTypeCode.Hurt, Hero, (BattleParameterCode.Hp, 0)));
            Assert.Equal(0.7f, Unit(Bandit).HpBar);
            Assert.Equal("-30", Unit(Bandit).HeaderMessageList.Single().Message[1]);
            // After the melee, the hero stands 0.2 past the bandit's original local x, compared to
            // 3 decimals.
            Assert.Equal(Unit(Bandit).LocalOriginalPosition.x + 0.2f, Unit(Hero).Binder.transform.localPosition.x, 3);
            Assert.Equal(0, Unit(Hero).Hp);

            // Reset returns the hero exactly to its original local position.
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.Reset, Hero));
            Assert.Equal(Unit(Hero).LocalOriginalPosition, Unit(Hero).Binder.transform.localPosition);
        }

        [Fact]
        public void UnitsEnterAndLeaveTheBattleByRecord()
        {
            using var run = InBattle();
            var guard = GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.First, "护卫");
            // A full fighter row becomes an Enter record once key 0 is set to Enter.
            guard[0] = (byte)BattleClientBehaviorTypeCode.Enter;
            PlayVideo(run, guard, Record(BattleClientBehaviorTypeCode.Leave, Bandit));
            Assert.Contains(Units, p => p.MmoName == "护卫" && p.Seat.Order == BattleUnitOrder.First);
            // The entering unit is present as soon as the video ends. The leaving bandit is only
            // gone after further frames, so its removal is awaited.
            Assert.True(run.RunUntil(() => Units.Count == 2 && Units.All(p => p.MmoName != "山贼")));
        }

        [Fact]
        public void WeaponSkillsLightTheWeaponUntilTheReset()
        {
            using var run = InBattle();
            // Captured before the skill so the effect's parent and mesh object can be compared
            // with this exact weapon.
            var weapon = Unit(Hero).Binder.ModelBox.Model.Weapon.transform;
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.开山斩, Hero));
            Assert.Equal("开山斩(Clone)", Unit(Hero).TmpEffect.name);
            Assert.Same(weapon, Unit(Hero).TmpEffect.transform.parent);
            Assert.Same(weapon.gameObject, Unit(Hero).TmpEffect.GetComponent<PSMeshRendererUpdater>().MeshObject);

            // After the Reset, the next skill replaces TmpEffect with its own clone.
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.Reset, Hero), Record(BattleClientBehaviorTypeCode.横扫千军, Hero));
            Assert.Equal("火焰(Clone)", Unit(Hero).TmpEffect.name);
        }

        [Fact]
        public void ScreenSpellsStandAtTheCampsCentreAndEndTheRecordOnTheirTrigger()
        {
            using var run = InBattle();
            var spells = new List<(string, Vector3)>();
            foreach (var record in new[]
            {
                Record(BattleClientBehaviorTypeCode.天雷怒火, Hero), Record(BattleClientBehaviorTypeCode.龙啸九天, Bandit),
                Record(BattleClientBehaviorTypeCode.KillAll, Hero, (BattleParameterCode.EffectId, (byte)3), (BattleParameterCode.AoeCamp, (byte)BattleCamp.Defender))
            })
            {
                // Records are pushed one at a time, and each wait covers the spell appearing and
                // then leaving. This way FindObjectOfType only ever sees one BattleSpell.
                run.PushFight(FightEventCode.BattleVideoEvent, new Dictionary<byte, object> { { 1, new[] { record } } });
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<BattleSpell>() != null));
                var spell = Object.FindObjectOfType<BattleSpell>();
                spells.Add((spell.name, spell.transform.position));
                Assert.True(run.RunUntil(() => Object.FindObjectOfType<BattleSpell>() == null, 1500));
            }
            // Two fixed screen points at depth 30 are turned into world points. The list below
            // expects the hero's spell at left, the bandit's at right, and the KillAll spell at
            // left.
            var left = Camera.main.ScreenToWorldPoint(new Vector3(560, 480, 30));
            var right = Camera.main.ScreenToWorldPoint(new Vector3(1360, 600, 30));
            Assert.Equal(new[] { ("天雷怒火(Clone)", left), ("龙啸九天(Clone)", right), ("龙啸九天(Clone)", left) }, spells);
            // One BattlePlayEnd per pushed record, three in all.
            Assert.Equal(3, run.SentNames.Count(p => p == "BattlePlayEnd"));
        }
    }
}
