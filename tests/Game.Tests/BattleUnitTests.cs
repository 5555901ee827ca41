/*
 * Exercises single battle widgets and behaviour components. Most tests start from a seated battle,
 * using the shared helpers imported from BattleTests. Name labels, HP bars, header numbers and
 * shouts are found through their view models and followed until they leave the scene. Several
 * tests add a behaviour component to a fresh GameObject, call Setup with the live unit list and a
 * record, and wait for the component to destroy itself. The last two tests use no GameRun: they
 * reset FrameDriver and run frames on bare components.
 */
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
using static Game.Tests.BattleTests;

namespace Game.Tests
{
    public class BattleUnitTests
    {
        /// <summary>The legacy magic attack with the skill that its old caller would have set.</summary>
        class Spell : MagicAttackBehaviour
        {
            /// <summary>
            /// Write-only. The test sets it before Setup, so the inherited FunctionId is in place
            /// when the spell plays.
            /// </summary>
            public int Skill { set { FunctionId = value; } }
        }

        [Fact]
        public void EachUnitsNameStandsOverItsHeadUntilTheBattleEnds()
        {
            using var run = InBattle();
            // One extra frame after seating, before the name labels are read.
            run.RunFrames(1);
            var names = BattleNameViewModel.Instance.ViewModelList;
            Assert.Equal(2, names.Count);
            var label = names.Single(p => p.MmoName == "山贼").WorldTargetBinder;
            // The label follows the bandit's header transform, and its GameObject takes the unit's
            // name.
            Assert.Same(Unit(Bandit).Binder.ModelBox.Header, label.TargetTransform);
            Assert.Equal("山贼", label.gameObject.name);

            run.PushFight(FightEventCode.BattleEnd, new Dictionary<byte, object>());
            Assert.True(run.RunUntil(() => names.Count == 0));
            run.RunFrames(1);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // shows the label was destroyed, not merely dropped from the list.
            Assert.True(label == null);
        }

        [Fact]
        public void AHitLowersTheUnitsHpBarAndSwellsItsLossOverTheHead()
        {
            using var run = InBattle();
            var header = Unit(Bandit).Binder.ModelBox.Header;
            // The bar is picked by the transform it follows, which is the bandit's header.
            var bar = BattleUnitBarViewModel.Instance.ViewModelList.Single(p => p.WorldTargetBinder.TargetTransform == header);
            // Hp 25 moves the bar to 0.25 and leaves the MP image at 1. The header text shows -75.
            PlayVideo(run, Record(BattleClientBehaviorTypeCode.Static, Bandit, (BattleParameterCode.TargetId, Hero), (BattleParameterCode.Hp, 25)));

            Assert.True(run.RunUntil(() => bar.HpBar == 0.25f));
            Assert.Equal(0.25f, bar.Transform.Find("血").GetComponent<Image>().fillAmount);
            Assert.Equal(1f, bar.Transform.Find("蓝").GetComponent<Image>().fillAmount);
            var text = Unit(Bandit).HeaderMessageList.Single().MyBinder.Text;
            Assert.Equal("-75", text.text);
            // The loss text grows over frames, and the wait ends once its x scale passes 3.
            Assert.True(run.RunUntil(() => text.transform.localScale.x > 3f));
        }

        [Fact]
        public void ABattleShoutFloatsOverItsUnitThenGoes()
        {
            using var run = InBattle();
            run.Server.Push(ServerEvent.Sub(SubEventCode.JpMmoMessage战斗喊话,
                new Dictionary<byte, object> { { ParameterCode.UnitId, Hero }, { ParameterCode.Message, "看剑" } }));
            var shouts = Unit(Hero).UserMessageList;
            Text text = null;
            // The assignment inside the condition keeps the text once the shout's binder exists.
            // The null-conditionals keep the wait going while it does not.
            Assert.True(run.RunUntil(() => (text = shouts.FirstOrDefault()?.MyBinder?.Text)?.text == "看剑"));
            // The shout leaves its list within 120 frames. After one more frame its text object is
            // destroyed too.
            Assert.True(run.RunUntil(() => shouts.Count == 0, 120));
            run.RunFrames(1);
            Assert.True(text == null);
        }

        [Fact]
        public void TheLegacyUnitFlamesItsWeaponOnlyWhileBurning()
        {
            using var run = GameRun.InWorld();
            // A bare unit: a root holding a child with a SkinnedMeshRenderer, a CharacterModelBox,
            // and the legacy unit component.
            var go = new GameObject("unit");
            var weapon = new GameObject("weapon");
            weapon.AddComponent<SkinnedMeshRenderer>();
            weapon.transform.SetParent(go.transform);
            var box = go.AddComponent<CharacterModelBox>();
            var unit = go.AddComponent<BattleClientUnit1>();
            unit.Setup(Hero, "李逍遥", box, 100, 100, 50, 50, null,
                new Dictionary<byte, byte> { { (byte)BattleBuffType.灼烧, 2 }, { (byte)BattleBuffType.加攻, 1 } });
            // With 灼烧 among the starting buffs, its single instance sits under the weapon
            // transform.
            Assert.Same(weapon.transform, unit.灼烧.BuffInstance.Single().transform.parent);

            // Assigning a buff map without 灼烧 removes that instance within one frame and leaves
            // the weapon with no children.
            unit.Buffs = new Dictionary<byte, byte> { { (byte)BattleBuffType.加攻, 1 } };
            run.RunFrames(1);
            Assert.Empty(unit.灼烧.BuffInstance);
            Assert.Equal(0, weapon.transform.childCount);
        }

        [Fact]
        public void ASingleUnitAttackEndsAtTheOwnersHit()
        {
            using var run = InBattle();
            var units = BattleManager.Instance.BattleItemViewModelList;
            var attack = new GameObject("play").AddComponent<DefaultAttackBehaviour>();
            attack.Setup(units, Record(BattleClientBehaviorTypeCode.MeleeAttack, Hero, (BattleParameterCode.TargetId, Bandit)), false);
            // One manual step returns true. The component then destroys itself within 30 frames.
            Assert.True(attack.MoveNext());
            Assert.True(run.RunUntil(() => attack == null, 30));
        }

        [Fact]
        public void ACampSpellStandsAtTheCampsCentreAndHitsAfterItsEffectsDelay()
        {
            using var run = InBattle();
            var units = BattleManager.Instance.BattleItemViewModelList;
            var spell = new GameObject("play").AddComponent<Spell>();
            spell.Skill = 12;
            spell.Setup(units, Record(BattleClientBehaviorTypeCode.KillAll, Hero, (BattleParameterCode.TargetId, Bandit)), true);
            MagicEffect effect = null;
            // The effect is searched for under the combat container until the spell creates it. It
            // stands at the left camp centre.
            Assert.True(run.RunUntil(() => (effect = BattleManager.Instance.CombatUnitContainer.GetComponentInChildren<MagicEffect>()) != null));
            Assert.Equal(BattlePosition.Instance.LeftCenterPosition, effect.transform.position);

            // The spell is still alive 25 frames after its effect appeared and is gone within 10
            // more. The effect outlives it by up to 35 frames.
            run.RunFrames(25);
            Assert.True(spell != null);
            Assert.True(run.RunUntil(() => spell == null, 10));
            Assert.True(effect != null);
            Assert.True(run.RunUntil(() => effect == null, 35));
        }

        [Fact]
        public void TheLegacyPlaybackRunsInStrikesAndWalksBack()
        {
            using var run = InBattle();
            var units = BattleManager.Instance.BattleItemViewModelList;
            var none = new GameObject("none").AddComponent<NoAttackBehaviour>();
            none.Setup(units, Record(BattleClientBehaviorTypeCode.None, Hero, (BattleParameterCode.TargetId, Bandit)), true);
            run.RunFrames(1);
            // NoAttackBehaviour is destroyed by the frame after Setup.
            Assert.True(none == null);

            var hero = Unit(Hero).Binder.transform;
            var bandit = Unit(Bandit).Binder;
            // Saved before the attack, so the walk back can be checked against it.
            var home = hero.localPosition;
            var attack = new GameObject("play").AddComponent<PhysicalAttackBehaviour>();
            attack.Setup(units, Record(BattleClientBehaviorTypeCode.物理攻击, Hero, (BattleParameterCode.TargetId, Bandit)), true);
            Assert.True(run.RunUntil(() => attack == null, 30));
            // A physical attack leaves the hero 0.5 from the bandit in local x.
            Assert.Equal(0.5f, Math.Abs(hero.localPosition.x - bandit.transform.localPosition.x), 3);
            BattleEffect crit = null;
            Assert.True(run.RunUntil(() => (crit = bandit.ModelBox.Header.GetComponentInChildren<BattleEffect>()) != null));

            var back = new GameObject("back").AddComponent<MoveBackBehaviour>();
            back.MoveTo(Unit(Hero));
            // Every evaluation of the condition calls MoveNext, so the wait itself steps the walk
            // until it returns false.
            Assert.True(run.RunUntil(() => !back.MoveNext(), 20));
            Assert.Equal(home, hero.localPosition);
            Assert.True(run.RunUntil(() => crit == null, 30));
        }

        [Fact]
        public void BuffSpellsStayWhileOtherEffectsGoAfterTheirTime()
        {
            // Starts the frame clock fresh, without a GameRun.
            FrameDriver.Reset();
            var buff = new GameObject("buff").AddComponent<BattleSpell>();
            buff.EffectType = BattleSpell.BattleSpellType.增益状态;
            var hit = new GameObject("hit").AddComponent<BattleSpell>();
            var magic = new GameObject("magic").AddComponent<BattleMagic>();
            FrameDriver.RunFrames(60);
            // After 60 frames, the hit spell and the magic have removed themselves. The spell
            // typed 增益状态 stays.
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
            // One Image serves as the health bar image and as both the HP and MP images, so each
            // call overwrites the fill and the assert reads the last writer.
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
