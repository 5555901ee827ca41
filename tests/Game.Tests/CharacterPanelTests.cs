/*
 * Drives the character panel and the character sheet through GameRun. ShowPanel opens the 角色 view
 * and pushes a 角色_详情 event, after which tests read bound properties with run.Get, run commands
 * with GameRun.Do, and check the operations sent. Sub events pushed afterwards fill the equipment,
 * talent and use-item views, and a second ShowPanel with changed stats drives the stat-change
 * popups. The sheet tests push a Player table update instead. That update fills PlayerViewModel,
 * whose AllocateFreePointCommand opens the FreePointAllocationEditor that the last three tests
 * spend points on.
 */
using System.Collections.Generic;
using System.Linq;
using Components.Player.Scripts;
using Doozy.Engine.UI;
using GameServer;
using Hope.Client;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The character panel, its rename, use-item and stat-change views, the character sheet and its point editors.</summary>
    public class CharacterPanelTests
    {
        /// <summary>
        /// Fixed ids, so pushed rows and sent parameters compare by value.
        /// </summary>
        private static readonly ObjectId Item1 = ObjectId.Parse("65a1b2c3d4e5f60718293f01");
        private static readonly ObjectId Item2 = ObjectId.Parse("65a1b2c3d4e5f60718293f02");

        /// <summary>Shows the panel and pushes its details: 剑客 level 12, total power 5000, PK honour 77, own power 3200.</summary>
        private static void ShowPanel(GameRun run, int ap = 30, int hpMax = 120)
        {
            UIView.ShowView("Level3", "角色");
            run.PushSub(SubEventCode.角色_详情, new Dictionary<byte, object>
            {
                { 3, "李逍遥" }, { 4, (byte)1 }, { 5, 12 }, { 6, 250L }, { 7, 1000L }, { 20, 5000 }, { 22, 77 }, { 25, 3200 },
                { 13, new CreatureAttribute { Hp = 60, HpMax = hpMax, Mp = 40, MpMax = 80, Ap = ap, Sp = 20 } },
                { 11, new[] { new IntItem { Id = 1, V = 15 }, new IntItem { Id = 3, V = 250 } } }
            });
        }

        /// <summary>
        /// A use-item row: id at key 0, kind at key 2, amount at key 3.
        /// </summary>
        private static Dictionary<byte, object> Row(ObjectId id, short kind, int amount)
        {
            return new Dictionary<byte, object> { { 0, id }, { 2, kind }, { 3, amount } };
        }

        [Fact]
        public void ThePanelAsksForTheDetailsAndShowsThemWithBothPowers()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            run.LastSent("OperationEvent:角色_详情");
            run.LastSent("OperationEvent:角色_装备_列表");
            Assert.Equal("李逍遥", run.Get("视图_角色", "PlayerName"));
            // Key 22 is the total power and key 20 the player's, as the inventory reads the same detail.
            Assert.Equal((77, 5000), ((int)run.Get("视图_角色", "TotalPower"), (int)run.Get("视图_角色", "PlayerPower")));
            // 250 over 1000 gives 0.25.
            Assert.Equal(0.25f, run.Get("视图_角色", "ExpProgress"));
            Assert.Equal("横扫千军", run.Get("视图_角色", "Spell1Name"));
            Assert.Equal(2, run.Get("视图_角色", "GainList.Count"));
        }

        [Fact]
        public void ThePanelOpensTheSlotTheTalentSkillAndTheTitles()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // One equipment row whose part is 武器 and whose key 2 byte, 2, shows as the slot's
            // Level.
            run.PushSub(SubEventCode.角色_装备_列表, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, (byte)2 }, { 3, (short)0 }, { 4, (short)0 } } } }
            });
            Assert.Equal(2, run.Get("视图_角色", "EquipmentList[0].Level"));
            GameRun.Do("视图_角色", "EquipmentList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "装备库"));

            视图_角色.Instance.ClickPageTab("天赋");
            run.LastSent("OperationEvent:角色_天赋_详情");
            // The talent reply marks the panel as unsaved. Its skill list then opens the skill
            // intro view.
            run.PushSub(SubEventCode.角色_天赋_获取, new Dictionary<byte, object>
            {
                { 1, new[] { new ByteItem { Id = 3, V = 2 } } }, { 2, new[] { new ByteItem { Id = 4, V = 1 } } }, { 3, (byte)2 }, { 4, (short)10 }
            });
            Assert.True((bool)run.Get("视图_角色", "HasUnsaved"));
            GameRun.Do("视图_角色", "RandomSpells[0].ClickCommand");
            Assert.Equal("天雷怒火", run.Get("视图_武将技能介绍", "SpellName"));

            视图_角色.Instance.称谓();
            Assert.True(GameRun.Visible("Level3", "称谓"));
        }

        [Fact]
        public void RenamingStartsFromThePanelsNameAndSendsTheNewOne()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            视图_角色.Instance.角色改名();
            Assert.True(GameRun.Visible("Level3", "角色_改名"));
            Assert.Equal("李逍遥", run.Get("视图_角色_改名", "PlayerName"));

            // Set through the binding layer so the view model sees the edit, as typing would.
            // Submit sends the new name as parameter 1 and hides the view.
            BindingUtility.SetValue(视图_角色_改名.Instance, "PlayerName", "逍遥子");
            GameRun.Do("视图_角色_改名", "SubmitCommand");
            Assert.Equal("逍遥子", run.LastSent("OperationEvent:角色改名").Parameters[1]);
            Assert.False(GameRun.Visible("Level3", "角色_改名"));
        }

        [Fact]
        public void AddingExperienceListsTheOwnedItemsAndUsesTheTappedOne()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            视图_角色.Instance.增加经验值();
            // The request carries kind 16 as a short, the same kind the answer rows use below.
            Assert.Equal((short)16, run.LastSent("OperationEvent:角色_使用道具列表").Parameters[1]);
            Assert.True(GameRun.Visible("Level3", "角色使用道具"));
            Assert.Equal("经验丹", run.Get("视图_角色使用道具", "PropName"));

            run.PushSub(SubEventCode.角色_使用道具返回, new Dictionary<byte, object> { { 1, new[] { Row(Item1, 16, 5), Row(Item2, 16, 2) } } });
            // Tapping row 1 sends its id, Item2, with a byte count of 1.
            GameRun.Do("视图_角色使用道具", "ViewModelList[1].ClickCommand");
            var use = run.LastSent("OperationEvent:角色_使用道具").Parameters;
            Assert.Equal((Item2, (byte)1), ((ObjectId)use[1], (byte)use[2]));

            // The update sets Item2's amount to 1. The next event removes Item1, leaving Item2 as
            // the only row.
            run.PushSub(SubEventCode.道具_道具更新返回, new Dictionary<byte, object> { { 1, Item2 }, { 2, 1 } });
            Assert.Equal(1, run.Get("视图_角色使用道具", "ViewModelList[1].Amount"));
            run.PushSub(SubEventCode.道具_道具脱垂返回, new Dictionary<byte, object> { { 1, Item1 } });
            Assert.Equal(Item2, Assert.Single(视图_角色使用道具.Instance.ViewModelList).Id);
        }

        [Fact]
        public void AKindWithNoMetaRowIsNeitherAskedForNorListed()
        {
            using var run = GameRun.InWorld();
            // Kind 999 has no meta row, so no list is requested and the view stays hidden.
            视图_角色使用道具.Show(999);
            run.RunFrames(2);
            Assert.DoesNotContain("OperationEvent:角色_使用道具列表", run.SentNames);
            Assert.False(GameRun.Visible("Level3", "角色使用道具"));

            // In an answer, a row of an unknown kind is logged and skipped, while known rows are
            // still listed.
            run.PushSub(SubEventCode.角色_使用道具返回, new Dictionary<byte, object> { { 1, new[] { Row(Item1, 999, 1), Row(Item2, 16, 2) } } });
            Assert.Contains("道具_角色使用道具列表 找不到道具 999", run.Log);
            Assert.Equal(Item2, Assert.Single(视图_角色使用道具.Instance.ViewModelList).Id);
        }

        [Fact]
        public void StatChangesPopUpOneAtATimeButNotFromZeroOrWhenUnchanged()
        {
            using var run = GameRun.InWorld();
            // Captured before the first panel. The first details set no popups, because they start
            // from nothing.
            var toasts = 视图_属性提升提示.Instance.ItemViewModel;
            ShowPanel(run);
            run.RunFrames(30);
            Assert.Empty(toasts);

            // Attack 30 -> 40 and health cap 120 -> 100; speed stays 20.
            ShowPanel(run, 40, 100);
            // The attack change (30 to 40) shows +10 first. The HP cap change (120 to 100) shows
            // -20 about 0.3 seconds later. Speed is unchanged and adds no popup.
            Assert.True(run.RunUntil(() => toasts.Count == 1));
            var start = Time.time;
            Assert.True(run.RunUntil(() => toasts.Count == 2));
            Assert.InRange(Time.time - start, 0.25f, 0.35f);
            Assert.Equal(new[] { "+10", "-20" }, toasts.Select(p => p.ValueString));
            Assert.Equal("<color=orange>角色</color>血量", toasts[1].TitleString);
            Assert.True(GameRun.Visible("Level3", "属性提升提示"));
            // After 30 more frames the count stays at 2, so popups are not repeated.
            run.RunFrames(30);
            Assert.Equal(2, toasts.Count);
        }

        private static GameRun SheetFromPlayerRow()
        {
            var run = GameRun.InWorld();
            // A Player update row: key 1 is level 3, key 2 the attributes, key 3 the name, and key
            // 5 two gain items.
            run.PushDb(TableTypeCode.Player, TableOperationCode.Update, new Dictionary<byte, object>
            {
                { 1, 3 }, { 2, new CreatureAttribute { Hp = 60, HpMax = 120, Mp = 40, MpMax = 80, Ap = 30, Sp = 20 } }, { 3, "李逍遥" },
                { 4, (byte)1 }, { 5, new[] { new IntItem { Id = 1, V = 15 }, new IntItem { Id = 3, V = 25 } } }
            });
            return run;
        }

        private static FreePointAllocationEditor OpenEditor(GameRun run)
        {
            // The editor is opened through the bound command and, after two frames, fetched by its
            // binding source name. The cast throws if that source is some other type.
            GameRun.Do("PlayerViewModel", "AttributeDataContext.AllocateFreePointCommand");
            run.RunFrames(2);
            return (FreePointAllocationEditor)BindingManager.Instance.GetSource("FreePointAllocationEditor");
        }

        [Fact]
        public void TheSheetFollowsThePlayerRowAndOpensThePointPage()
        {
            using var run = SheetFromPlayerRow();
            Assert.Equal(("李逍遥", 3, "Dwarfren"), ((string)run.Get("PlayerViewModel", "PlayerBaseInfoDataContext.Name"),
                (int)run.Get("PlayerViewModel", "PlayerBaseInfoDataContext.Level"), (string)run.Get("PlayerViewModel", "PlayerBaseInfoDataContext.Race")));
            Assert.Equal((60, 120), ((int)run.Get("PlayerViewModel", "AttributeDataContext.AttributeItemHp.CurrentValue"), (int)run.Get("PlayerViewModel", "AttributeDataContext.AttributeItemHp.MaxValue")));
            Assert.Equal(30, run.Get("PlayerViewModel", "AttributeDataContext.AttributeItemAp.MaxValue"));
            // Level 3 is the last row of the experience table, so the bar and its image read empty.
            Assert.Equal(0f, PlayerViewModel.Instance.ExpBarImage.fillAmount);
            // Gain id 1 shows as plain 15, and gain id 3 shows with a percent sign.
            Assert.Equal(new[] { "15", "25%" }, PlayerViewModel.Instance.GainItemViewModelList.Select(p => p.Value));

            Assert.NotNull(OpenEditor(run));
            Assert.Equal("加点", PlayerViewModel.Instance.Panel.CurrentPage.PageName);
        }

        [Fact]
        public void PointsSpentOnTheEditorGoToTheServerAndBackToTheAttributePage()
        {
            using var run = SheetFromPlayerRow();
            var editor = OpenEditor(run);
            // Two HP adds, one AP add and one HP reduce spend 2 net points from a pool of 100,
            // leaving 98.
            editor.HpViewModel.AddPoint.Execute();
            editor.HpViewModel.AddPoint.Execute();
            editor.ApViewModel.AddPoint.Execute();
            editor.HpViewModel.ReducePoint.Execute();
            Assert.Equal(98, editor.FreePoint);
            Assert.Equal((10, 2), (editor.HpViewModel.CurrentValue, editor.ApViewModel.CurrentValue));

            editor.SavePointCommand.Execute();
            var sent = run.LastSent("CharacterAssignableAttributeSave").Parameters;
            // Save sends the net points per row under keys 1 to 4: the two net points appear as 1
            // at keys 1 and 3, and 0 elsewhere. The panel then returns to the 属性 page.
            Assert.Equal(new object[] { 1, 0, 1, 0 }, new byte[] { 1, 2, 3, 4 }.Select(p => sent[p]));
            Assert.Equal("属性", PlayerViewModel.Instance.Panel.CurrentPage.PageName);
        }

        [Fact]
        public void ALongPressAddsUntilThePoolIsEmptyAndAReduceStopsAtRelease()
        {
            using var run = SheetFromPlayerRow();
            var editor = OpenEditor(run);
            editor.OnLongTouchMpAdd();
            // The long press keeps adding MP points until the whole pool of 100 is spent. It then
            // resets LongTouchTime and hides the add button.
            Assert.True(run.RunUntil(() => editor.FreePoint == 0));
            run.RunFrames(5);
            Assert.Equal((100, 0f, false), (editor.MpViewModel.CurrentPoint, editor.LongTouchTime, editor.MpViewModel.ShowAddButton));

            // The reduce repeat runs while held; the click of the release only stops it.
            editor.OnLongTouchMpReduce();
            // Below 99 means at least two repeated reductions have happened.
            Assert.True(run.RunUntil(() => editor.MpViewModel.CurrentPoint < 99));
            var held = editor.MpViewModel.CurrentPoint;
            editor.MpViewModel.ReducePoint.Execute();
            run.RunFrames(5);
            Assert.Equal(held, editor.MpViewModel.CurrentPoint);
            // Every repeated step refunds its point, so MP points and free points still add up to
            // 100.
            Assert.Equal(100, editor.MpViewModel.CurrentPoint + editor.FreePoint);

            // A stat never drops below the points it was set up with.
            editor.HpViewModel.ReducePoint.Execute();
            // HP was set up with no points, so a reduce leaves it at 0 and hides its reduce
            // button.
            Assert.Equal((0, false), (editor.HpViewModel.CurrentPoint, editor.HpViewModel.ShowReduceButton));
        }

        [Fact]
        public void TheValueEditorsButtonsSpendAndRefundFreePointsAboveItsFloor()
        {
            using var run = SheetFromPlayerRow();
            var editor = OpenEditor(run);
            // The first value row starts at 5 points, with its reduce button hidden because
            // nothing has been added yet.
            var row = editor.GetComponentInChildren<ValueEditor>();
            Assert.False(row.subButton.gameObject.activeSelf);
            row.addButton.onClick.Invoke();
            // One add takes a point from the pool (100 to 99) and shows 5 + 1 = 6.
            Assert.Equal((99, 1, "6"), (editor.FreePoint, row.PointAdded, row.pointText.text));
            Assert.True(row.subButton.gameObject.activeSelf);

            row.subButton.onClick.Invoke();
            row.subButton.onClick.Invoke();
            // The second reduce is a no-op at the floor, so the pool returns to 100, not 101.
            Assert.Equal((100, 0), (editor.FreePoint, row.PointAdded));

            editor.FreePoint = 0;
            row.addButton.onClick.Invoke();
            // With no free points, the add does nothing and the row stays at 5.
            Assert.Equal(5, row.CurrentPoint);
        }
    }
}
