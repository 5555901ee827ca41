using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.视图;
using Components.Battle.Scripts;
using Components.Battle.Scripts.Behaviors;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BattleUnitTests
    {
        static readonly BattleUnitId Hero = new BattleUnitId(BattleCamp.Attacker, BattleRow.第一排, BattleUnitOrder.Third);
        static readonly BattleUnitId Bandit = new BattleUnitId(BattleCamp.Defender, BattleRow.第一排, BattleUnitOrder.Third);

        static ObservableList<BattleItemViewModel> Battle(GameRun run)
        {
            run.StartBattle(GameRun.Fighter(BattleCamp.Attacker, BattleUnitOrder.Third, "李逍遥"),
                GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼"));
            var units = BattleManager.Instance.BattleItemViewModelList;
            Assert.True(run.RunUntil(() => units.Count == 2 && units.All(p => p.Binder != null)), string.Join("\n", run.Log));
            return units;
        }

        static BattleItemViewModel Unit(BattleUnitId id) => BattleManager.Instance.BattleItemViewModelList.Single(p => p.BattleUnitId == id);

        /// <summary>A video record of the behaviour code with the actor, the target and more keys.</summary>
        static Dictionary<byte, object> Record(BattleClientBehaviorTypeCode code, BattleUnitId actor, BattleUnitId target, params (BattleParameterCode, object)[] more)
        {
            var record = more.ToDictionary(p => (byte)p.Item1, p => p.Item2);
            record[0] = (byte)code;
            record[(byte)BattleParameterCode.ActorId] = actor;
            record[(byte)BattleParameterCode.TargetId] = target;
            return record;
        }

        static void PushVideo(GameRun run, Dictionary<byte, object> record)
        {
            run.PushFight(FightEventCode.BattleVideoEvent, new Dictionary<byte, object> { { 1, new[] { record } } });
        }

        /// <summary>The legacy magic attack with the skill that its old caller would have set.</summary>
        class Spell : MagicAttackBehaviour
        {
            public int Skill { set { FunctionId = value; } }
        }

        [Fact]
        public void EachUnitsNameStandsOverItsHeadUntilTheBattleEnds()
        {
            using var run = GameRun.InWorld();
            Battle(run);
            run.RunFrames(1);
            var names = BattleNameViewModel.Instance.ViewModelList;
            Assert.Equal(2, names.Count);
            var label = names.Single(p => p.MmoName == "山贼").WorldTargetBinder;
            Assert.Same(Unit(Bandit).Binder.ModelBox.Header, label.TargetTransform);
            Assert.Equal("山贼", label.gameObject.name);

            run.PushFight(FightEventCode.BattleEnd, new Dictionary<byte, object>());
            Assert.True(run.RunUntil(() => names.Count == 0));
            run.RunFrames(1);
            Assert.True(label == null);
        }

        [Fact]
        public void AHitLowersTheUnitsHpBarAndSwellsItsLossOverTheHead()
        {
            using var run = GameRun.InWorld();
            Battle(run);
            var header = Unit(Bandit).Binder.ModelBox.Header;
            var bar = BattleUnitBarViewModel.Instance.ViewModelList.Single(p => p.WorldTargetBinder.TargetTransform == header);
            PushVideo(run, Record(BattleClientBehaviorTypeCode.Static, Bandit, Hero, (BattleParameterCode.Hp, 25)));

            Assert.True(run.RunUntil(() => bar.HpBar == 0.25f));
            Assert.Equal(0.25f, bar.Transform.Find("血").GetComponent<Image>().fillAmount);
            Assert.Equal(1f, bar.Transform.Find("蓝").GetComponent<Image>().fillAmount);
            var text = Unit(Bandit).HeaderMessageList.Single().MyBinder.Text;
            Assert.Equal("-75", text.text);
            Assert.True(run.RunUntil(() => text.transform.localScale.x > 3f));
        }

        [Fact]
        public void ABattleShoutFloatsOverItsUnitThenGoes()
        {
            using var run = GameRun.InWorld();
            Battle(run);
            run.Server.Push(ServerEvent.Sub(SubEventCode.JpMmoMessage战斗喊话,
                new Dictionary<byte, object> { { ParameterCode.UnitId, Hero }, { ParameterCode.Message, "看剑" } }));
            var shouts = Unit(Hero).UserMessageList;
            Text text = null;
            Assert.True(run.RunUntil(() => (text = shouts.FirstOrDefault()?.MyBinder?.Text)?.text == "看剑"));
            Assert.True(run.RunUntil(() => shouts.Count == 0, 120));
            run.RunFrames(1);
            Assert.True(text == null);
        }

        [Fact]
        public void TheLegacyUnitFlamesItsWeaponOnlyWhileBurning()
        {
            using var run = GameRun.InWorld();
            var go = new GameObject("unit");
            var weapon = new GameObject("weapon");
            weapon.AddComponent<SkinnedMeshRenderer>();
            weapon.transform.SetParent(go.transform);
            var box = go.AddComponent<CharacterModelBox>();
            var unit = go.AddComponent<BattleClientUnit1>();
            unit.Setup(Hero, "李逍遥", box, 100, 100, 50, 50, null,
                new Dictionary<byte, byte> { { (byte)BattleBuffType.灼烧, 2 }, { (byte)BattleBuffType.加攻, 1 } });
            Assert.Same(weapon.transform, unit.灼烧.BuffInstance.Single().transform.parent);

            unit.Buffs = new Dictionary<byte, byte> { { (byte)BattleBuffType.加攻, 1 } };
            run.RunFrames(1);
            Assert.Empty(unit.灼烧.BuffInstance);
            Assert.Equal(0, weapon.transform.childCount);
        }

        [Fact]
        public void ASingleUnitAttackEndsAtTheOwnersHit()
        {
            using var run = GameRun.InWorld();
            var units = Battle(run);
            var attack = new GameObject("play").AddComponent<DefaultAttackBehaviour>();
            attack.Setup(units, Record(BattleClientBehaviorTypeCode.MeleeAttack, Hero, Bandit), false);
            Assert.True(attack.MoveNext());
            Assert.True(run.RunUntil(() => attack == null, 30));
        }

        [Fact]
        public void ACampSpellStandsAtTheCampsCentreAndHitsAfterItsEffectsDelay()
        {
            using var run = GameRun.InWorld();
            var units = Battle(run);
            BattlePosition.Instance.LC.position = new Vector3(-4, 0, 50);
            var spell = new GameObject("play").AddComponent<Spell>();
            spell.Skill = 12;
            spell.Setup(units, Record(BattleClientBehaviorTypeCode.KillAll, Hero, Bandit), true);
            MagicEffect effect = null;
            Assert.True(run.RunUntil(() => (effect = BattleManager.Instance.CombatUnitContainer.GetComponentInChildren<MagicEffect>()) != null));
            Assert.Equal(BattlePosition.Instance.LeftCenterPosition, effect.transform.position);

            run.RunFrames(25);
            Assert.True(spell != null);
            Assert.True(run.RunUntil(() => spell == null, 10));
            Assert.True(effect != null);
            Assert.True(run.RunUntil(() => effect == null, 35));
        }

        [Fact]
        public void TheLegacyPlaybackRunsInStrikesAndWalksBack()
        {
            using var run = GameRun.InWorld();
            var units = Battle(run);
            var none = new GameObject("none").AddComponent<NoAttackBehaviour>();
            none.Setup(units, Record(BattleClientBehaviorTypeCode.None, Hero, Bandit), true);
            run.RunFrames(1);
            Assert.True(none == null);

            var hero = Unit(Hero).Binder.transform;
            var bandit = Unit(Bandit).Binder;
            var home = hero.localPosition;
            // The level's seat anchors all stand at one point, so the target is moved off it.
            bandit.transform.localPosition = home + new Vector3(3, 0, 0);
            var attack = new GameObject("play").AddComponent<PhysicalAttackBehaviour>();
            attack.Setup(units, Record(BattleClientBehaviorTypeCode.物理攻击, Hero, Bandit), true);
            Assert.True(run.RunUntil(() => attack == null, 30));
            Assert.Equal(0.5f, Math.Abs(hero.localPosition.x - bandit.transform.localPosition.x), 3);
            BattleEffect crit = null;
            Assert.True(run.RunUntil(() => (crit = bandit.ModelBox.Header.GetComponentInChildren<BattleEffect>()) != null));

            var back = new GameObject("back").AddComponent<MoveBackBehaviour>();
            back.MoveTo(Unit(Hero));
            Assert.True(run.RunUntil(() => !back.MoveNext(), 20));
            Assert.Equal(home, hero.localPosition);
            Assert.True(run.RunUntil(() => crit == null, 30));
        }

        [Fact]
        public void AThunderSpellEndsItsRecordOnTriggerAndThenGoes()
        {
            using var run = GameRun.InWorld();
            Battle(run);
            PushVideo(run, Record(BattleClientBehaviorTypeCode.天雷怒火, Hero, Bandit));
            BattleSpell spell = null;
            Assert.True(run.RunUntil(() => (spell = BattleManager.Instance.CombatUnitContainer.GetComponentInChildren<BattleSpell>()) != null));
            Assert.True(run.RunUntil(() => run.SentNames.Contains("BattlePlayEnd"), 45));
            Assert.True(spell != null);
            Assert.True(run.RunUntil(() => spell == null, 10));
        }

        [Fact]
        public void BuffSpellsStayWhileOtherEffectsGoAfterTheirTime()
        {
            FrameDriver.Reset();
            var buff = new GameObject("buff").AddComponent<BattleSpell>();
            buff.EffectType = BattleSpell.BattleSpellType.增益状态;
            var hit = new GameObject("hit").AddComponent<BattleSpell>();
            var magic = new GameObject("magic").AddComponent<BattleMagic>();
            FrameDriver.RunFrames(60);
            Assert.True(hit == null && magic == null);
            Assert.True(buff != null);
        }

        [Fact]
        public void BarWidgetsFillTheirImages()
        {
            FrameDriver.Reset();
            var image = new GameObject("bar").AddComponent<Image>();
            var health = image.gameObject.AddComponent<BattleHealthBar>();
            var bars = image.gameObject.AddComponent<BattleUnitBar>();
            health.BarImage = bars.HpImage = image;
            bars.MpImage = image;
            health.SetValue(0.3f);
            health.SetColor(Color.red);
            Assert.Equal((0.3f, Color.red), (image.fillAmount, image.color));
            bars.SetHp(0.4f);
            Assert.Equal(0.4f, image.fillAmount);
            bars.SetMp(0.6f);
            Assert.Equal(0.6f, image.fillAmount);
        }
    }
}
