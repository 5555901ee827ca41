/*
 * Checks the hero equipment and skill screens inside the world. HeroPicked opens 武将 and pushes a
 * one-hero list. HeroWeapon builds on it, pushing an equipment bar with a weapon of the given
 * level and tapping that slot to open 装备库. ReRoll builds on HeroPicked instead, opening the skill
 * re-roll and pushing its needs. Each test then taps or shows a view, checks that the operation it
 * sends carries the hero's id or part 1, pushes the server's reply and reads bound values from the
 * view's binding source. The refine checks are shared with EquipmentTests.RefinesWithTheNeeds.
 */
using System.Collections.Generic;
using Assets.Scripts.视图;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A hero's equipment detail, refine and upgrade screens, and its skill re-roll and skill card.</summary>
    public class HeroEquipmentTests
    {
        /// <summary>
        /// The hero's id; the equipment-list, re-roll and save operations are expected to carry it
        /// as parameter 1.
        /// </summary>
        private static readonly ObjectId Hero = ObjectId.Parse("65a1b2c3d4e5f60718297001");

        private static Dictionary<byte, object>[] Weapon(byte level)
        {
            // Key 1 is the part, 武器, which the screens send as byte 1; key 2 is the weapon's
            // level.
            return new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, level } } };
        }

        /// <summary>Shows the hero panel with 曹操 (nick 阿瞒, level 30) picked.</summary>
        private static GameRun HeroPicked()
        {
            var run = GameRun.InWorld();
            UIView.ShowView("Level3", "武将");
            // The single row holds Id the hero, key 1 the short 2, key 2 the nick 阿瞒, key 3 level
            // 30 and key 4 true.
            run.PushSub(SubEventCode.列表_动物, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { ParameterCode.Id, Hero }, { 1, (short)2 }, { 2, "阿瞒" }, { 3, 30 }, { 4, true } } } }
            });
            return run;
        }

        /// <summary>Gives the picked hero a weapon of that level and taps its slot, which opens 装备库.</summary>
        private static GameRun HeroWeapon(byte level)
        {
            var run = HeroPicked();
            run.PushSub(SubEventCode.获取装备栏, new Dictionary<byte, object> { { 1, Weapon(level) } });
            // Tapping slot 0 of the bound EquipmentList opens 装备库 for that weapon.
            GameRun.Do("视图_武将", "EquipmentList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "装备库"));
            return run;
        }

        /// <summary>Opens the skill re-roll and answers its needs: 天雷怒火 now, 八门金锁 level 2 unsaved.</summary>
        private static GameRun ReRoll(long gold = 500)
        {
            var run = HeroPicked();
            视图_武将.Instance.点击技能洗练按钮();
            Assert.True(GameRun.Visible("Level3", "武将洗练技能"));
            // Key 1 holds the current spells (id 3, level 1) and key 2 the unsaved ones (id 11,
            // level 2). Key 3 is the gold held, key 4 the 500 needed, and key 5 a prop with 2 held
            // of 3 needed.
            run.PushSub(SubEventCode.animal_洗练技能_需求, new Dictionary<byte, object>
            {
                { 1, new[] { new ByteItem { Id = 3, V = 1 } } }, { 2, new[] { new ByteItem { Id = 11, V = 2 } } }, { 3, gold }, { 4, 500 },
                { 5, new[] { new PropRequirementItem { PropTypeId = 16, RealAmount = 2, RequirementAmount = 3 } } }
            });
            return run;
        }

        [Fact]
        public void RefiningAHerosWeaponShowsTheStonesAndGainsAndSendsThePartWithTheEnhanceFlag()
        {
            using var run = HeroWeapon(30);
            // Opening refining asks for part 1's needs and for the hero's equipment list.
            GameRun.Do("视图_装备库", "ZBRefineCommand");
            Assert.True(GameRun.Visible("Level3", "武将装备炼化"));
            Assert.Equal("阿瞒", run.Get("视图_武将装备炼化", "AnimalName"));
            Assert.Equal((byte)1, run.LastSent("OperationEvent:G_Animal_Equipment_RefineNeed").Parameters[1]);
            Assert.Equal(Hero, run.LastSent("OperationEvent:G_Animal_Equipment_List").Parameters[1]);
            run.PushSub(SubEventCode.Animal_Equipment_List, new Dictionary<byte, object> { { 1, Weapon(30) } });
            // The shown Level comes from the pushed equipment list.
            Assert.Equal(30, run.Get("视图_武将装备炼化", "Level"));

            EquipmentTests.RefinesWithTheNeeds(run, SubEventCode.Animal_Equipment_RefineNeed, "视图_武将装备炼化", 视图_武将装备炼化.Instance.炼化装备,
                "G_Animal_Equipment_Refine");
        }

        [Fact]
        public void ARefineReplyWithoutUnsavedGainsClearsThePreviousOnesAndSkipsUnknownGains()
        {
            using var run = HeroWeapon(30);
            GameRun.Do("视图_装备库", "ZBRefineCommand");
            // The first reply fills gain 1 (30) and unsaved gain 3 (150). The second has only key
            // 4, with the unknown gain 9.
            run.PushSub(SubEventCode.Animal_Equipment_RefineNeed, new Dictionary<byte, object> { { 4, GameRun.Gains(1, 30) }, { 5, GameRun.Gains(3, 150) } });
            run.PushSub(SubEventCode.Animal_Equipment_RefineNeed, new Dictionary<byte, object> { { 4, GameRun.Gains(9, 30) } });
            // Without key 5 the unsaved gains are emptied, and the unknown gain 9 is skipped with
            // a log line, so both lists end at zero.
            Assert.Equal(0, run.Get("视图_武将装备炼化", "RefineGain.Count"));
            Assert.Equal(0, run.Get("视图_武将装备炼化", "UnsavedGain.Count"));
            Assert.Equal(false, run.Get("视图_武将装备炼化", "HasUnsaved"));
            Assert.Contains("炼化属性不存在 9", run.Log);
        }

        [Fact]
        public void TheHerosEquipmentDetailShowsBaseAndRefineGainsAndOpensRefiningAtLevelThirty()
        {
            using var run = HeroWeapon(30);
            UIView.ShowView("Level3", "武将装备详情");
            // Showing the detail asks for part 1's detail; the name and the base gain of +150 are
            // shown before any reply.
            Assert.Equal((byte)1, run.LastSent("OperationEvent:G_Animal_Equipment_Detail").Parameters[1]);
            Assert.Equal("30级武器", run.Get("视图_武将装备详情", "EquipmentName"));
            Assert.Equal("+150", run.Get("视图_武将装备详情", "BaseGain[0].GainValue"));
            run.PushSub(SubEventCode.Animal_Equipment_Detail, new Dictionary<byte, object> { { 1, GameRun.Gains(3, 250) } });
            // A refine gain of 250 for gain 3 shows as +2.5%, because this gain is read in
            // hundredths of a percent: 250 / 100 = 2.5.
            Assert.Equal("+2.5%", run.Get("视图_武将装备详情", "RefineGain[0].GainValue"));

            // At level 30 the refine button opens the refine view.
            视图_武将装备详情.Instance.点击装备炼化按钮();
            Assert.True(GameRun.Visible("Level3", "武将装备炼化"));
        }

        [Fact]
        public void BelowLevelThirtyTheHerosEquipmentDetailOnlySaysWhenRefiningOpens()
        {
            using var run = HeroWeapon(2);
            // ShowSingle opens the 武将装备详情单独 form of the detail view.
            视图_武将装备详情.ShowSingle();
            Assert.True(GameRun.Visible("Level3", "武将装备详情单独"));
            视图_武将装备详情.Instance.点击装备炼化按钮();
            // Below level 30 the button only logs when refining opens, and the refine view stays
            // hidden.
            Assert.Contains("装备30级后开启炼化", run.Log);
            Assert.False(GameRun.Visible("Level3", "武将装备炼化"));
        }

        [Fact]
        public void UpgradingAHerosWeaponShowsTheNextLevelAndTheCostAndSendsThePart()
        {
            using var run = HeroWeapon(1);
            GameRun.Do("视图_装备库", "ZBUpCommand");
            Assert.True(GameRun.Visible("Level3", "武将装备升级"));
            Assert.Equal((byte)1, run.LastSent("OperationEvent:武将_装备_升级需求").Parameters[1]);
            Assert.Equal(Hero, run.LastSent("OperationEvent:玩家_武将_装备_列表").Parameters[1]);
            // Before any reply, the level-1 weapon shows its next level, 2, and that level's base
            // gain of 10.
            Assert.Equal("2级武器", run.Get("视图_武将装备升级", "NextName"));
            Assert.Equal(10, run.Get("视图_武将装备升级", "NextBaseGain[0].GainValue"));

            // Once the list reports level 2, HasNextLevel turns false, so the view finds no level
            // beyond 2 for this weapon.
            run.PushSub(SubEventCode.玩家_武将_装备_列表, new Dictionary<byte, object> { { 1, Weapon(2) } });
            Assert.Equal(2, run.Get("视图_武将装备升级", "Level"));
            Assert.Equal(false, run.Get("视图_武将装备升级", "HasNextLevel"));

            // Key 1 is the gold held (500), key 2 the gold needed (800), and key 3 a prop with 5
            // held of 5 needed.
            run.PushSub(SubEventCode.武将_装备_升级需求, new Dictionary<byte, object>
            {
                { 1, 500 }, { 2, 800 }, { 3, new[] { new PropRequirementItem { PropTypeId = 8001, RealAmount = 5, RequirementAmount = 5 } } }
            });
            Assert.Equal(800, run.Get("视图_武将装备升级", "TargetGold"));
            // 500 held is less than 800 needed, so the gold shows red; 5 of 5 props is enough, so
            // the prop shows green.
            Assert.Equal(Color.red, run.Get("视图_武将装备升级", "GoldColor"));
            Assert.Equal(Color.green, run.Get("视图_武将装备升级", "PropList[0].TextColor"));

            // 升十级 sends its own operation, again with part 1.
            视图_武将装备升级.Instance.升十级();
            Assert.Equal((byte)1, run.LastSent("OperationEvent:武将_装备_升十级").Parameters[1]);
        }

        [Fact]
        public void TheSkillReRollShowsTheSpellsAndCostsAndSendsTheHero()
        {
            using var run = ReRoll();
            Assert.Equal(Hero, run.LastSent("OperationEvent:animal_洗练技能_需求").Parameters[1]);
            Assert.Equal(AnimalQualityTypeCode.传说, run.Get("视图_武将洗练技能", "Quality"));
            Assert.Equal("天雷怒火", run.Get("视图_武将洗练技能", "RandomSpells[0].SpellName"));
            Assert.Equal(2, run.Get("视图_武将洗练技能", "UnsavedRandomSpells[0].Level"));
            Assert.Equal(true, run.Get("视图_武将洗练技能", "HasUnsaved"));
            // 500 gold held meets the 500 needed, so the gold shows green; 2 of 3 props falls
            // short, so the prop shows red.
            Assert.Equal(Color.green, run.Get("视图_武将洗练技能", "GoldColor"));
            Assert.Equal(Color.red, run.Get("视图_武将洗练技能", "PropList[0].TextColor"));

            // Saving the unsaved spells sends the hero's id.
            视图_武将洗练技能.Instance.保存新技能();
            Assert.Equal(Hero, run.LastSent("OperationEvent:animal_洗练技能_保存").Parameters[1]);
        }

        [Fact]
        public void TheSkillCardShowsTheDescriptionOfTheSpellsLevel()
        {
            using var run = ReRoll();
            // Tapping the unsaved spell (id 11, level 2) opens its skill card.
            GameRun.Do("视图_武将洗练技能", "UnsavedRandomSpells[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "武将技能介绍"));
            Assert.Equal("八门金锁", run.Get("视图_武将技能介绍", "SpellName"));
            // The description shown is the one for the spell's level 2, not for level 1.
            Assert.Equal("困住敌方两个目标一回合", run.Get("视图_武将技能介绍", "SpellDesc"));
            Assert.Equal("技能/八门金锁", run.Get("视图_武将技能介绍", "Sprite"));
        }
    }
}
