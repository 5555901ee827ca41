/*
 * Drives the hero screens through GameRun: each test starts a run in the world, opens a view or
 * pushes server sub-events, then reads bound view-model paths and the operations the client sent.
 * ShowPanel answers the panel's list request and then pushes 曹操's details, so the panel tests
 * begin with 曹操 active and selected. The companion tests push table operations instead and read
 * AnimalHudViewModel and DBManager._AnimalTable. SetupEditor takes AnimalGainEditor from
 * BindingManager and seeds its points directly. The using declaration disposes each run when its
 * test ends.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hero panel, its star-up details, item bag and rename, and the companion table, HUD bar and point editor.</summary>
    public class HeroPanelTests
    {
        private static readonly ObjectId CaoCao = ObjectId.Parse("65a1b2c3d4e5f60718290a01");
        private static readonly ObjectId Bandit = ObjectId.Parse("65a1b2c3d4e5f60718290a02");

        /// <summary>
        /// Builds one list entry with the id under ParameterCode.Id and kind, name, level and
        /// active flag under keys 1 to 4. Kind 2 is named 曹操 and any other kind 山贼, so the name
        /// always follows the kind.
        /// </summary>
        private static Dictionary<byte, object> Hero(ObjectId id, short kind, int level, bool active)
        {
            return new Dictionary<byte, object> { { ParameterCode.Id, id }, { 1, kind }, { 2, kind == 2 ? "曹操" : "山贼" }, { 3, level }, { 4, active } };
        }

        /// <summary>Opens the panel and answers its list with the bandit (level 5) and the active 曹操, then 曹操's details.</summary>
        private static void ShowPanel(GameRun run, int level = 35)
        {
            UIView.ShowView("Level3", "武将");
            // Reads the list request the view sent on opening, before the answer is pushed.
            run.LastSent("OperationEvent:列表_动物");
            // The inactive Bandit comes first and the active 曹操 second, so the tests can see the
            // active hero moved to the front.
            run.PushSub(SubEventCode.列表_动物, new Dictionary<byte, object> { { 1, new[] { Hero(Bandit, 1, 5, false), Hero(CaoCao, 2, level, true) } } });
            // The details come in a separate push because the list answer carries no exp, star,
            // attribute or spell data.
            Details(run, level);
        }

        /// <summary>曹操's details at star 2: exp 50 of 200, HP 300 of 600, server spell 横扫千军 2, gain 攻击 +15.</summary>
        private static void Details(GameRun run, int level)
        {
            // Exp 50 of 200 and HP 300 of 600 give the 0.25 and 0.5 progress values checked later.
            // The spell and gain arrays hold one entry each, read as RandomSpells[0] and
            // GainList[0].
            run.PushSub(SubEventCode.详情_动物, new Dictionary<byte, object>
            {
                { ParameterCode.Id, CaoCao }, { ParameterCode.Level, level }, { ParameterCode.Type, (short)2 }, { ParameterCode.Name, "曹操" },
                { ParameterCode.Exp, 50L }, { ParameterCode.ExpMax, 200L }, { ParameterCode.Star, (byte)2 }, { ParameterCode.IsActive, true },
                { ParameterCode.Attribute, new CreatureAttribute { Hp = 300, HpMax = 600, Mp = 100, MpMax = 200, Ap = 70, Sp = 40 } },
                { ParameterCode.SpellLevel, new[] { new ByteItem { Id = 1, V = 2 } } }, { ParameterCode.GainIdList, new[] { new IntItem { Id = 1, V = 15 } } }
            });
        }

        [Fact]
        public void ThePanelSelectsTheActiveHeroAndShowsItsDetailsAndEquipment()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // Both requests name 曹操 although he came second in the list, so the selection follows
            // the active flag and not the list order.
            Assert.Equal(CaoCao, run.LastSent("OperationEvent:详情_动物").Parameters[1]);
            Assert.Equal(CaoCao, run.LastSent("OperationEvent:获取装备栏").Parameters[1]);
            // ViewModelList[0] is 曹操, the active hero moved first.
            Assert.Equal(("曹操", CaoCao), ((string)run.Get("视图_武将", "ViewModelList[0].AnimalName"), UiState.SelectedAnimal.Id));
            // 50 / 200 = 0.25 and 300 / 600 = 0.5.
            Assert.Equal((0.25f, 0.5f), ((float)run.Get("视图_武将", "ExpProgress"), (float)run.Get("视图_武将", "HpProgress")));
            // Star 2 of 曹操 brings 天雷怒火 level 2 as the fixed spell; the server's spells are the random ones.
            Assert.Equal(("天雷怒火", 2, "横扫千军"), ((string)run.Get("视图_武将", "FixSpells[0].SpellName"), (int)run.Get("视图_武将", "FixSpells[0].Level"), (string)run.Get("视图_武将", "RandomSpells[0].SpellName")));
            // The sprite path is the spell name under 技能/.
            Assert.Equal("技能/天雷怒火", run.Get("视图_武将", "FixSpells[0].Sprite"));
            // Quality 传说 is expected for 曹操, and the gain text +15 comes from IntItem V = 15.
            Assert.Equal((AnimalQualityTypeCode.传说, "+15"), ((AnimalQualityTypeCode)run.Get("视图_武将", "Quality"), (string)run.Get("视图_武将", "GainList[0].GainValue")));

            // One slot, part 武器, with key 2 set to 2; the row shows that value as its Level.
            run.PushSub(SubEventCode.获取装备栏, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, (byte)2 }, { 3, (short)0 }, { 4, (short)0 } } } }
            });
            Assert.Equal(2, run.Get("视图_武将", "EquipmentList[0].Level"));
            // Clicking the slot opens 装备库.
            GameRun.Do("视图_武将", "EquipmentList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "装备库"));
        }

        [Fact]
        public void ListEventsMoveTheActiveHeroFirstReselectAfterADeleteAndReloadOnAnAdd()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // Making Bandit active moves him to the front and clears 曹操's Active flag, so only one
            // hero stays active.
            run.PushSub(SubEventCode.设置_参战, new Dictionary<byte, object> { { 1, Bandit }, { 2, true } });
            Assert.Equal((Bandit, false), ((ObjectId)run.Get("视图_武将", "ViewModelList[0].Id"), (bool)run.Get("视图_武将", "ViewModelList[1].Active")));

            // After the delete only 曹操 is left.
            run.PushSub(SubEventCode.删除_动物, new Dictionary<byte, object> { { 1, Bandit } });
            Assert.Equal(CaoCao, 视图_武将.Instance.ViewModelList.Single().Id);
            // Counting list requests before the add lets the check below see a new request, not
            // the one sent when the view opened.
            var lists = run.SentNames.Count(p => p == "OperationEvent:列表_动物");
            run.PushSub(SubEventCode.添加_动物, new Dictionary<byte, object>());
            // An add event carries no hero, so the panel is expected to request the whole list
            // again.
            Assert.True(run.RunUntil(() => run.SentNames.Count(p => p == "OperationEvent:列表_动物") > lists));
        }

        [Fact]
        public void SkillRerollOpensOnlyFromLevel30()
        {
            using var run = GameRun.InWorld();
            // Level 29 is one below the threshold.
            ShowPanel(run, 29);
            视图_武将.Instance.点击技能洗练按钮();
            // The frames let the bubble message and any view change take effect.
            run.RunFrames(3);
            Assert.Equal("武将30级后开启洗练技能", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            Assert.False(GameRun.Visible("Level3", "武将洗练技能"));

            // Pushing details again at level 30 is enough; no new list is needed.
            Details(run, 30);
            视图_武将.Instance.点击技能洗练按钮();
            run.RunFrames(3);
            Assert.True(GameRun.Visible("Level3", "武将洗练技能"));
        }

        [Fact]
        public void StarUpDetailsListTheStarSpellsAndHighlightTheStarsReached()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // The star-up view opens over the panel and reads the selected 曹操.
            UIView.ShowView("Level3", "升星详情");
            run.RunFrames(2);
            var rows = Components.CommonUi.Scripts.视图_升星详情.Instance.ItemViewModelList;
            // The first two rows are the heading for star 1 and its spell line.
            Assert.Equal(new[] { "升至1星", "龙啸九天1级:对敌方全体造成60%法术伤害" }, rows.Take(2).Select(p => p.Content));
            Assert.Equal(10, rows.Count);
            // Star 2 is reached, star 3 not.
            Assert.NotEqual(rows[3].TextColor, rows[4].TextColor);
            // Row 0 has the reached colour and row 3 shares it, so the colour change falls between
            // rows 3 and 4.
            Assert.Equal(rows[0].TextColor, rows[3].TextColor);
        }

        [Fact]
        public void AddingExperienceListsTheHerosExpItemsAndKeepsThemInStep()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // 添加经验值 opens the bag for the selected hero.
            视图_武将.Instance.添加经验值();
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "武将背包"));
            var sent = run.LastSent("OperationEvent:animal_背包_列表").Parameters;
            // Key 1 carries item kind 17 and key 4 the hero. The filter-only call in the next test
            // sends neither.
            Assert.Equal(((short)17, CaoCao), (sent[1], sent[4]));

            var pill = ObjectId.Parse("65a1b2c3d4e5f60718290b01");
            var other = ObjectId.Parse("65a1b2c3d4e5f60718290b02");
            // Two kind-17 items and one of kind 9999; the count below shows the 9999 item never
            // becomes a row.
            run.PushSub(SubEventCode.animal_背包_列表, new Dictionary<byte, object>
            {
                { 1, new[] { Item(pill, 17, 4), Item(other, 17, 1), Item(ObjectId.GenerateNewId(), 9999, 1) } }
            });
            // prop_update sets the pill's amount to 3, and prop_delete removes the other item.
            run.PushSub(SubEventCode.prop_update, new Dictionary<byte, object> { { 1, pill }, { 2, 3 } });
            run.PushSub(SubEventCode.prop_delete, new Dictionary<byte, object> { { 1, other } });
            // A count of 1 means the deleted item is gone and the 9999 item was never added.
            // Amount 3 is the updated value, not the pushed 4.
            Assert.Equal((1, 3), ((int)run.Get("视图_武将背包", "ViewModelList.Count"), (int)run.Get("视图_武将背包", "ViewModelList[0].Amount")));
            // Clicking a row opens the item instance details.
            GameRun.Do("视图_武将背包", "ViewModelList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "道具实例详情"));
        }

        /// <summary>
        /// Builds a bag entry with the id under key 0, the kind under 2 and the amount under 3.
        /// </summary>
        private static Dictionary<byte, object> Item(ObjectId id, short kind, int amount)
        {
            return new Dictionary<byte, object> { { 0, id }, { 2, kind }, { 3, amount } };
        }

        [Fact]
        public void TheBagFiltersEquipmentByTypeAndPartWithoutAHero()
        {
            using var run = GameRun.InWorld();
            // ObjectId.Empty is passed as the hero, and the two names are passed as given.
            视图_武将背包.Show("a", "b", EquipmentTypeCode.神兵, EquipmentPartTypeCode.武器, ObjectId.Empty);
            var sent = run.LastSent("OperationEvent:animal_背包_列表").Parameters;
            // Convert.ToByte reads the value whether it was boxed as the enum or as a byte, so the
            // check holds either way.
            Assert.Equal(((byte)EquipmentTypeCode.神兵, (byte)EquipmentPartTypeCode.武器), (System.Convert.ToByte(sent[2]), System.Convert.ToByte(sent[3])));
            // Without a hero the request carries only type and part, and neither the item kind
            // (key 1) nor the hero id (key 4).
            Assert.False(sent.ContainsKey(1) || sent.ContainsKey(4));
        }

        [Fact]
        public void RenamingStartsFromTheHerosNameAndSendsTheNewOne()
        {
            using var run = GameRun.InWorld();
            ShowPanel(run);
            // The rename view starts from the selected hero's name.
            视图_武将.Instance.武将改名();
            run.RunFrames(2);
            Assert.Equal("曹操", run.Get("视图_武将_改名", "PlayerName"));
            // SetValue writes the bound property the way typing would.
            BindingUtility.SetValue(视图_武将_改名.Instance, "PlayerName", "孟德");
            GameRun.Do("视图_武将_改名", "SubmitCommand");
            var sent = run.LastSent("OperationEvent:RenameAnimal").Parameters;
            // The request carries the hero id and the new name.
            Assert.Equal((CaoCao, "孟德"), (sent[1], sent[2]));
            run.RunFrames(2);
            // Submitting closes the rename view within a couple of frames.
            Assert.False(GameRun.Visible("Level3", "武将_改名"));
        }

        /// <summary>
        /// Builds a table row with the id under key 0 instead of ParameterCode.Id and with no name,
        /// unlike Hero.
        /// </summary>
        private static Dictionary<byte, object> Companion(ObjectId id, short kind, int level, bool active)
        {
            return new Dictionary<byte, object> { { 0, id }, { 1, kind }, { 3, level }, { 4, active } };
        }

        [Fact]
        public void TheHudBarFollowsTheActiveCompanionOfTheTable()
        {
            using var run = GameRun.InWorld();
            // The List operation fills _AnimalTable with both rows.
            run.PushDb(TableTypeCode.Animal, TableOperationCode.List, new[] { Companion(Bandit, 1, 5, false), Companion(CaoCao, 2, 35, true) });
            Assert.Equal(2, DBManager._AnimalTable.ItemList.Count);
            // The HUD follows the active row: level 35 and the avatar sprite expected for 曹操.
            Assert.Equal((35, "avatar_202"), ((int)run.Get("AnimalHudViewModel", "Level"), (string)run.Get("AnimalHudViewModel", "Sprite")));
            // An Update of the active row moves the bar's level to 36.
            run.PushDb(TableTypeCode.Animal, TableOperationCode.Update, Companion(CaoCao, 2, 36, true));
            Assert.Equal(36, run.Get("AnimalHudViewModel", "Level"));
            // Deleting the active companion empties the bar, leaving level 0 and an empty sprite.
            run.PushDb(TableTypeCode.Animal, TableOperationCode.Delete, CaoCao);
            Assert.Equal((0, ""), ((int)run.Get("AnimalHudViewModel", "Level"), (string)run.Get("AnimalHudViewModel", "Sprite")));
        }

        [Fact]
        public void ADuplicateAddAnInactiveUpdateAndAnotherCompanionsDeleteLeaveTheBar()
        {
            using var run = GameRun.InWorld();
            run.PushDb(TableTypeCode.Animal, TableOperationCode.List, new[] { Companion(Bandit, 1, 5, false), Companion(CaoCao, 2, 35, true) });
            // An Add for an id already in the table is ignored, so 曹操 keeps level 35, not 50.
            run.PushDb(TableTypeCode.Animal, TableOperationCode.Add, Companion(CaoCao, 2, 50, true));
            Assert.Equal(35, DBManager._AnimalTable.ItemList.Single(p => p.Id == CaoCao).Level);
            // An Update and a Delete of the inactive Bandit change the table but not the bar.
            run.PushDb(TableTypeCode.Animal, TableOperationCode.Update, Companion(Bandit, 1, 6, false));
            run.PushDb(TableTypeCode.Animal, TableOperationCode.Delete, Bandit);
            // The table holds only 曹操, and the bar still shows 35.
            Assert.Equal((35, 1), ((int)run.Get("AnimalHudViewModel", "Level"), DBManager._AnimalTable.ItemList.Count));
        }

        private static AnimalGainEditor SetupEditor()
        {
            // Gets the editor from the binding manager by its source name.
            var editor = (AnimalGainEditor)BindingManager.Instance.GetSource("AnimalGainEditor");
            // 3 points in all, 2 already on 攻击; 攻击 is 10 and 法攻 20 before points.
            editor.Setup(CaoCao, 3, new Dictionary<byte, byte> { { 1, 2 } }, new List<IntItem> { new IntItem { Id = 1, V = 10 }, new IntItem { Id = 4, V = 20 } });
            return editor;
        }

        [Fact]
        public void TheEditorListsTheRowsByCategoryAndSavesTheAddedPoints()
        {
            using var run = GameRun.InWorld();
            var editor = SetupEditor();
            // 攻击 and 防御 make up the physical rows, and 法攻 is the only spell row.
            Assert.Equal(new[] { "攻击", "防御" }, editor.物理属性.Select(p => p.Name));
            var spell = editor.法术属性.Single();
            // The spell row shows its base 20 and 攻击 its 2 saved points. With 2 of 3 points spent,
            // the spell row can still rise.
            Assert.Equal(("20", 2, true), (spell.CurrentValue, editor.物理属性[0].BasePoint, spell.ShowUp));
            // Adding a point marks the editor as changed.
            spell.UpCommand.Execute();
            Assert.True(editor.ShowSaveButton);
            editor.SavePoint();
            var sent = run.LastSent("宠物保存点").Parameters;
            Assert.Equal(CaoCao, sent[1]);
            // Only the newly added point is sent, as {4: 1}; 攻击's 2 saved points are not repeated.
            Assert.Equal(new Dictionary<byte, byte> { { 4, 1 } }, sent[2]);
        }

        [Fact]
        public void PointsRiseOnlyToTheTotalAndFallOnlyToWhatIsSaved()
        {
            using var run = GameRun.InWorld();
            var editor = SetupEditor();
            var attack = editor.物理属性[0];
            // Saved points can't be taken back, so 攻击 starts with no down button at its saved 2.
            Assert.False(attack.ShowDown);
            attack.UpCommand.Execute();
            // The third point uses up the total of 3, so no row can rise, and 攻击 can now fall.
            Assert.Equal((false, false, true), (attack.ShowUp, editor.法术属性[0].ShowUp, attack.ShowDown));
            attack.DownCommand.Execute();
            // Back at its saved 2, 攻击 can rise again but can't fall, and nothing is left to save.
            Assert.Equal((true, false, false), (attack.ShowUp, attack.ShowDown, editor.ShowSaveButton));
            attack.UpCommand.Execute();
            editor.CancelSavePoint();
            // Cancel drops the unsaved point and returns both 攻击 and the editor's spent count to
            // 2.
            Assert.Equal((2, 2, true), (attack.CurrentPoint, editor.CurrentPoint, attack.ShowUp));
        }
    }
}
