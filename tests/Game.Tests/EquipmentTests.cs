/*
 * Checks the hero's equipment screens in a game run started in the world. WeaponSlot, Needs, Props
 * and Silver push the server replies each screen waits for. Tests then read bound values through
 * run.Get, act through GameRun.Do or the view singletons, and read the sent operation with
 * LastSent. RefinesWithTheNeeds is internal and takes the view name and the refine call, so any
 * refine screen with these bindings can reuse it. The upgrade tests rely on order: the target list
 * must arrive before the needs, and a slot must be opened with its ClickCommand before a
 * candidate's SelectCommand fills it.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hero's equipment screens: slot detail, upgrade, detail, refine, divine weapon and artifact upgrades.</summary>
    public class EquipmentTests
    {
        /// <summary>
        /// The target prop's id in the upgrade tests, sent back as parameter 1 of each upgrade
        /// request.
        /// </summary>
        private static readonly ObjectId Item = ObjectId.Parse("65a1b2c3d4e5f60718296001");

        /// <summary>
        /// Ids that differ only in their last two digits: Id(3) ends in 03 and Id(4) in 04, so
        /// candidates stay distinct and comparable.
        /// </summary>
        private static ObjectId Id(int n)
        {
            return ObjectId.Parse("65a1b2c3d4e5f607182961" + n.ToString("00"));
        }

        /// <summary>Shows the character panel, gives the weapon that level and taps the weapon slot, which opens 装备库.</summary>
        private static GameRun WeaponSlot(byte level = 1)
        {
            var run = GameRun.InWorld();
            UIView.ShowView("Level3", "角色");
            // One equipped part, the weapon at the given level; the level drives names such as
            // 2级武器 and whether refining opens.
            run.PushSub(SubEventCode.角色_装备_列表, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, level } } } }
            });
            GameRun.Do("视图_角色", "EquipmentList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "装备库"));
            return run;
        }

        /// <summary>Candidates for the divine weapon or artifact upgrade: key 1 the instance, key 2 the prop type.</summary>
        private static Dictionary<byte, object>[] Props(short type, params ObjectId[] ids)
        {
            return ids.Select(p => new Dictionary<byte, object> { { 1, p }, { 2, type } }).ToArray();
        }

        /// <summary>
        /// Upgrade needs: key 1 is the silver cost (100 held is refused, 1000 accepted), key 2 the
        /// count of material needed, key 3 how many are held (btHas 3 against 2 shows 3/2) and key
        /// 101 the candidates.
        /// </summary>
        private static void Needs(GameRun run, SubEventCode code, int btHas, short type, params ObjectId[] candidates)
        {
            run.PushSub(code, new Dictionary<byte, object> { { 1, 800 }, { 2, 2 }, { 3, btHas }, { 101, Props(type, candidates) } });
        }

        /// <summary>
        /// Answers a refine screen's needs (10 and 9 stones, 攻击 +30 saved, 暴击 +1.5% unsaved), checks what it shows,
        /// then refines with the enhance flag and checks that the weapon part goes out with it. The character's and a
        /// hero's refine screens share these rules.
        /// </summary>
        internal static void RefinesWithTheNeeds(GameRun run, SubEventCode needs, string view, System.Action refine, string refineOperation)
        {
            // Needs reply: key 1 true, 10 and 9 stones, then the saved gains under key 4 and the
            // unsaved ones under key 5.
            run.PushSub(needs, new Dictionary<byte, object>
            {
                { 1, true }, { 2, 10 }, { 3, 9 }, { 4, GameRun.Gains(1, 30) }, { 5, GameRun.Gains(3, 150) }
            });
            Assert.Equal(Color.green, run.Get(view, "TextColor1"));
            Assert.Equal(Color.red, run.Get(view, "TextColor2"));
            Assert.Equal("+30", run.Get(view, "RefineGain[0].GainValue"));
            // Stat 3 values are shown divided by 100 as percent: 150 reads +1.5%, as 250 reads
            // +2.5% elsewhere.
            Assert.Equal("+1.5%", run.Get(view, "UnsavedGain[0].GainValue"));
            Assert.Equal(true, run.Get(view, "HasUnsaved"));

            // The enhance flag is set on the bound source, as the toggle would, before refining,
            // so it goes out with the request.
            BindingUtility.SetValue(BindingManager.Instance.GetSource(view), "EnhanceRefine", true);
            refine();
            var sent = run.LastSent("OperationEvent:" + refineOperation).Parameters;
            // Byte 1 is the weapon part, the same part id the slot detail asks with.
            Assert.Equal(new object[] { (byte)1, true }, new[] { sent[1], sent[2] });
        }

        /// <summary>
        /// A currency update whose key 3 sets the silver that the upgrade checks compare with.
        /// </summary>
        private static void Silver(GameRun run, long silver)
        {
            run.PushSub(SubEventCode.货币更新, new Dictionary<byte, object> { { 3, silver } });
        }

        [Fact]
        public void TheSlotDetailAsksForTheHerosAttachmentsAndFillsTheirBars()
        {
            using var run = WeaponSlot();
            // Opening the weapon slot asks for part 1's attachments, and the base gain +10 is
            // shown before any reply.
            Assert.Equal((byte)1, run.LastSent("OperationEvent:GetEquipmentForUser").Parameters[1]);
            Assert.Equal("+10", run.Get("视图_装备库", "ZBGain[0].GainValue"));

            // Keys 31 and 39 name the attached props, and keys 1, 2 and 3 carry their gains for
            // the SB, XQ and LH bars.
            run.PushSub(SubEventCode.GetEquipmentForAnimal, new Dictionary<byte, object>
            {
                { 31, (short)6001 }, { 39, (short)7001 }, { 1, GameRun.Gains(1, 40) }, { 2, GameRun.Gains(3, 250) }, { 3, GameRun.Gains(1, 30) }
            });
            // A stat 1 gain of 40 fills 0.8 of its bar and counts as perfect, while 30 in the LH
            // bar fills 0.5.
            Assert.Equal(0.8f, run.Get("视图_装备库", "SBGain[0].ProgressBar"));
            Assert.Equal(true, run.Get("视图_装备库", "SBGain[0].Perfect"));
            Assert.Equal("+2.5%", run.Get("视图_装备库", "XQGain[0].GainValue"));
            Assert.Equal(0.5f, run.Get("视图_装备库", "LHGain[0].ProgressBar"));
        }

        [Fact]
        public void AnAttachmentWithoutGainsStaysHiddenAndAnotherSlotStartsBlank()
        {
            using var run = WeaponSlot();
            run.PushSub(SubEventCode.GetEquipmentForAnimal, new Dictionary<byte, object> { { 31, (short)6001 }, { 1, GameRun.Gains(1, 40) }, { 3, GameRun.Gains(2, 5) } });
            Assert.Equal(true, run.Get("视图_装备库", "HasSB"));
            // A refine gain without a range for the part gets no row.
            Assert.Equal(0, run.Get("视图_装备库", "LHGain.Count"));

            // Another slot clears the detail until its own reply comes, and a reply with no gains
            // keeps the SB row hidden.
            GameRun.Do("视图_角色", "EquipmentList[1].ClickCommand");
            Assert.Equal(false, run.Get("视图_装备库", "HasSB"));
            run.PushSub(SubEventCode.GetEquipmentForAnimal, new Dictionary<byte, object> { { 31, (short)6001 }, { 1, new IntItem[0] } });
            Assert.Equal(false, run.Get("视图_装备库", "HasSB"));
        }

        [Fact]
        public void UpgradeShowsTheNextLevelAndTheCostOfTheSelectedPart()
        {
            using var run = WeaponSlot();
            // The upgrade screen asks for the part list and the needs of part 1. It already shows
            // the next level's name and base gain from the level 1 it was opened with.
            GameRun.Do("视图_装备库", "ZBUpCommand");
            Assert.True(GameRun.Visible("Level3", "角色装备升级"));
            run.LastSent("OperationEvent:玩家_装备列表");
            Assert.Equal((byte)1, run.LastSent("OperationEvent:玩家_当前装备升级需求").Parameters[1]);
            Assert.Equal("2级武器", run.Get("视图_角色装备升级", "NextName"));
            Assert.Equal(20, run.Get("视图_角色装备升级", "NextBaseGain[0].GainValue"));

            run.PushSub(SubEventCode.玩家_装备列表返回, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, (byte)2 } } } }
            });
            // The pushed list moves the weapon to level 2, past which no next level is shown.
            Assert.Equal(2, run.Get("视图_角色装备升级", "Level"));
            Assert.Equal(false, run.Get("视图_角色装备升级", "HasNextLevel"));

            run.PushSub(SubEventCode.玩家_当前装备升级需求返回, new Dictionary<byte, object>
            {
                { 1, 500 }, { 2, 800 }, { 3, new[] { new PropRequirementItem { PropTypeId = 8001, RealAmount = 5, RequirementAmount = 5 } } }
            });
            // Key 2 sets the target gold at 800. The 500 under key 1 falls short, so the gold
            // shows red, while the prop with 5 of 5 shows green.
            Assert.Equal(800, run.Get("视图_角色装备升级", "TargetGold"));
            Assert.Equal(Color.red, run.Get("视图_角色装备升级", "GoldColor"));
            Assert.Equal(Color.green, run.Get("视图_角色装备升级", "PropList[0].TextColor"));

            视图_角色装备升级.Instance.升级装备();
            Assert.Equal((byte)1, run.LastSent("OperationEvent:玩家_升级当前装备").Parameters[1]);
        }

        [Fact]
        public void TheDetailShowsBaseAndRefineGainsAndOpensRefiningAtLevelThirty()
        {
            // Level 30 gives a base gain of +300 and lets the detail open refining.
            using var run = WeaponSlot(30);
            UIView.ShowView("Level3", "角色装备详情");
            Assert.Equal((byte)1, run.LastSent("OperationEvent:角色_装备_详情").Parameters[1]);
            Assert.Equal("+300", run.Get("视图_角色装备详情", "BaseGain[0].GainValue"));
            run.PushSub(SubEventCode.角色_装备_详情, new Dictionary<byte, object> { { 1, GameRun.Gains(3, 250) } });
            Assert.Equal("+2.5%", run.Get("视图_角色装备详情", "RefineGain[0].GainValue"));

            视图_角色装备详情.Instance.点击装备炼化按钮();
            Assert.True(GameRun.Visible("Level3", "角色装备炼化"));
        }

        [Fact]
        public void BelowLevelThirtyTheDetailOnlySaysWhenRefiningOpens()
        {
            using var run = WeaponSlot(2);
            // The single detail view binds to the same source, so its name reads the level 2
            // weapon.
            视图_角色装备详情.ShowSingleView();
            Assert.True(GameRun.Visible("Level3", "角色装备详情单独"));
            Assert.Equal("2级武器", run.Get("视图_角色装备详情", "EquipmentName"));

            // Below level 30 the refine button only logs when refining opens, and the refine
            // screen stays hidden.
            视图_角色装备详情.Instance.点击装备炼化按钮();
            Assert.Contains("装备30级后开启炼化", run.Log);
            Assert.False(GameRun.Visible("Level3", "角色装备炼化"));
        }

        [Fact]
        public void RefiningShowsTheStonesAndGainsAndSendsThePartWithTheEnhanceFlag()
        {
            using var run = WeaponSlot(30);
            GameRun.Do("视图_装备库", "ZBRefineCommand");
            Assert.True(GameRun.Visible("Level3", "角色装备炼化"));
            Assert.Equal((byte)1, run.LastSent("OperationEvent:角色_装备_炼化需求").Parameters[1]);

            // The character refine screen sends 角色_装备_炼化_v100 and shares these checks with the
            // hero's screen.
            RefinesWithTheNeeds(run, SubEventCode.角色_装备_炼化需求, "视图_角色装备炼化", 视图_角色装备炼化.Instance.炼化装备, "角色_装备_炼化_v100");
        }

        [Fact]
        public void TheDivineWeaponUpgradeSendsTheWeaponWithTheFirstSacrifice()
        {
            using var run = GameRun.InWorld();
            Silver(run, 1000);
            UIView.ShowView("Level3", "神兵升级");
            run.LastSent("OperationEvent:道具_获取未装备神兵");
            // Unequipped divine weapons of types 6001 and 6002, with key 2 naming the one to
            // upgrade; picking it requests its upgrade needs.
            run.PushSub(SubEventCode.道具_获取未装备神兵, new Dictionary<byte, object>
            {
                { 1, Props(6001, Item).Concat(Props(6002, Id(2))).ToArray() }, { 2, Item }
            });
            Assert.Equal("2级青锋剑", run.Get("视图_神兵升级", "EquipmentList[0].Label"));
            Assert.Equal(true, run.Get("视图_神兵升级", "EquipmentList[1].Selected"));
            Assert.Equal("2级青锋剑", run.Get("视图_神兵升级", "LabelTarget"));
            Assert.Equal(Item, run.LastSent("OperationEvent:神兵_获取升级需求").Parameters[1]);

            Needs(run, SubEventCode.神兵_获取升级需求, 3, 6001, Id(3), Id(4));
            Assert.Equal("3/2", run.Get("视图_神兵升级", "BTStr"));
            // Slot 1 is opened, then candidate 1, Id(4), fills it, so the upgrade sends the weapon
            // and Id(4).
            GameRun.Do("视图_神兵升级", "ClickCommand1");
            GameRun.Do("视图_神兵升级", "CandidateList[1].SelectCommand");
            GameRun.Do("视图_神兵升级", "SubmitCommand");
            var upgrade = run.LastSent("OperationEvent:神兵_升级").Parameters;
            Assert.Equal(new object[] { Item, Id(4) }, new[] { upgrade[1], upgrade[2] });
        }

        [Fact]
        public void TheArtifactRankUpSendsTheArtifactWithBothSacrifices()
        {
            using var run = GameRun.InWorld();
            Silver(run, 1000);
            UIView.ShowView("Level3", "仙器升阶");
            run.LastSent("OperationEvent:道具_获取未装备的道具请求");
            run.PushSub(SubEventCode.取未装备仙器, new Dictionary<byte, object> { { 1, Props(7001, Item) }, { 2, Item } });
            Assert.Equal("2级玲珑塔", run.Get("视图_仙器升阶", "LabelTarget"));
            Assert.Equal(Item, run.LastSent("OperationEvent:仙器升级信息").Parameters[1]);

            Needs(run, SubEventCode.获取仙器升级信息, 3, 7001, Id(3), Id(4));
            // Slot 1 takes candidate 0, Id(3), and slot 2 takes candidate 1, Id(4), so both go out
            // after the artifact in slot order.
            GameRun.Do("视图_仙器升阶", "ClickCommand1");
            GameRun.Do("视图_仙器升阶", "CandidateList[0].SelectCommand");
            GameRun.Do("视图_仙器升阶", "ClickCommand2");
            GameRun.Do("视图_仙器升阶", "CandidateList[1].SelectCommand");
            GameRun.Do("视图_仙器升阶", "SubmitCommand");
            var upgrade = run.LastSent("OperationEvent:仙器升级").Parameters;
            Assert.Equal(new object[] { Item, Id(3), Id(4) }, new[] { upgrade[1], upgrade[2], upgrade[3] });
        }

        [Fact]
        public void TheArtifactRankUpRefusesWithoutBothSlotsTheMaterialOrTheSilver()
        {
            using var run = GameRun.InWorld();
            // The run starts with 100 silver against the 800 cost and one material against the two
            // needed. Each refusal below is reached by fixing the one before.
            Silver(run, 100);
            UIView.ShowView("Level3", "仙器升阶");
            run.PushSub(SubEventCode.取未装备仙器, new Dictionary<byte, object> { { 1, Props(7001, Item) }, { 2, Item } });
            Needs(run, SubEventCode.获取仙器升级信息, 1, 7001, Id(3), Id(4));
            GameRun.Do("视图_仙器升阶", "ClickCommand1");
            GameRun.Do("视图_仙器升阶", "CandidateList[0].SelectCommand");
            // Only slot 1 is filled, so this refusal comes before the material and silver checks.
            GameRun.Do("视图_仙器升阶", "SubmitCommand");
            Assert.Contains("还不具备升级条件", run.Log);

            GameRun.Do("视图_仙器升阶", "ClickCommand2");
            GameRun.Do("视图_仙器升阶", "CandidateList[1].SelectCommand");
            GameRun.Do("视图_仙器升阶", "SubmitCommand");
            Assert.Contains("补天数量不足", run.Log);

            // A new needs reply with three held keeps both slot choices, so submitting now fails
            // only on silver.
            Needs(run, SubEventCode.获取仙器升级信息, 3, 7001, Id(3), Id(4));
            GameRun.Do("视图_仙器升阶", "SubmitCommand");
            Assert.Contains("银币不足", run.Log);
            Silver(run, 1000);
            GameRun.Do("视图_仙器升阶", "SubmitCommand");
            run.LastSent("OperationEvent:仙器升级");
            // Of the four submits, only the one with enough silver sends 仙器升级.
            Assert.Single(run.Server.Sent, p => p.Name == "OperationEvent:仙器升级");
        }

        [Fact]
        public void ACandidateFillsOneSlotAndRefillingASlotFreesOnlyItsOwn()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "仙器升阶");
            run.PushSub(SubEventCode.取未装备仙器, new Dictionary<byte, object> { { 1, Props(7001, Item) }, { 2, Item } });
            // Three candidates, so one can be moved between slots while another stays free.
            Needs(run, SubEventCode.获取仙器升级信息, 3, 7001, Id(3), Id(4), Id(5));
            var view = 视图_仙器升阶.Instance;
            GameRun.Do("视图_仙器升阶", "ClickCommand1");
            GameRun.Do("视图_仙器升阶", "CandidateList[0].SelectCommand");
            // The candidate already in slot 1 cannot fill slot 2 as well.
            GameRun.Do("视图_仙器升阶", "ClickCommand2");
            GameRun.Do("视图_仙器升阶", "CandidateList[0].SelectCommand");
            Assert.False(view.SlotReady2);
            // Candidate 1 fills slot 2. Then slot 1 is refilled with candidate 2, which frees
            // candidate 0 and leaves candidate 1 in slot 2.
            GameRun.Do("视图_仙器升阶", "CandidateList[1].SelectCommand");
            GameRun.Do("视图_仙器升阶", "ClickCommand1");
            GameRun.Do("视图_仙器升阶", "CandidateList[2].SelectCommand");
            // TargetSlotId reads 0 for a free candidate and the slot number otherwise: candidate 0
            // is free, 1 is in slot 2 and 2 is in slot 1.
            Assert.Equal(new byte[] { 0, 2, 1 }, view.CandidateList.Select(p => p.TargetSlotId));
            Assert.Equal(new[] { false, true, true }, view.CandidateList.Select(p => p.Selected));
        }
    }
}
