/*
 * Exercises the bag, the item details, the gained-items popup and the prop view models through
 * GameRun. Each test feeds server sub-events by code and then checks the operation events and view
 * properties that follow. InBag is the shared start: it shows the bag view, lets two frames pass,
 * then pushes the bag contents as sub-event 150 with a sword row and a potion row. Later
 * single-item events change slots by id. The last test builds a view component directly and resets
 * FrameDriver around it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts;
using Components.Inventory.Scripts;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The inventory, the item details, the items-gained popup and the prop view factory.</summary>
    public class InventoryTests
    {
        /// <summary>
        /// Fixed ids let slot, detail and sent-parameter assertions name the same item. Sword lands
        /// in slot 0 and Potion in slot 1 in InBag.
        /// </summary>
        private static readonly ObjectId Sword = ObjectId.Parse("65a1b2c3d4e5f60718293c01");
        private static readonly ObjectId Potion = ObjectId.Parse("65a1b2c3d4e5f60718293c02");

        /// <summary>
        /// One bag row as the list events carry it: id under key 0, item type under key 2 and
        /// amount under key 3, with keys 4 and 5 starting false.
        /// </summary>
        private static Dictionary<byte, object> Row(ObjectId id, short type, int amount)
        {
            return new Dictionary<byte, object> { { 0, id }, { 2, type }, { 3, amount }, { 4, false }, { 5, false } };
        }

        /// <summary>In the world with the bag open, holding a sword (6001) and five potions (3001).</summary>
        private static GameRun InBag()
        {
            var run = GameRun.InWorld();
            UIView.ShowView("Level3", "背包");
            // Two frames pass after showing the bag so the requests that showing sends are out
            // before the contents arrive.
            run.RunFrames(2);
            // The array under key 1 fills the bag's slots in array order.
            run.PushSub((SubEventCode)150, new Dictionary<byte, object> { { 1, new[] { Row(Sword, 6001, 1), Row(Potion, 3001, 5) } } });
            return run;
        }

        [Fact]
        public void TheBagAsksForItsItemsAndKeepsItsSlotsFromTheServer()
        {
            using var run = InBag();
            // The first request sends 0 as parameter 1. The reopen at the end sends a nonzero
            // value derived from the items then held.
            Assert.Equal(0, run.LastSent("OperationEvent:150").Parameters[1]);
            Assert.Equal(123, run.LastSent("OperationEvent:OnEquipList").Parameters[1]);
            run.LastSent("OperationEvent:OnPlayerDetail");
            Assert.Equal("1级青锋剑", run.Get("视图_背包", "SlotViewModelList1[0].Label"));
            Assert.Equal(true, run.Get("视图_背包", "SlotViewModelList1[1].ShowAmount"));

            // Single events carry the id under key 1: an added item takes the first free slot.
            var ring = ObjectId.Parse("65a1b2c3d4e5f60718293c03");
            // Here 154 lands in slot 2, 155 sets the potion's Amount to 3 and Locked to true, and
            // 152 empties slot 0, whose Sprite becomes an empty string.
            run.PushSub((SubEventCode)154, new Dictionary<byte, object> { { 1, ring }, { 2, (short)7001 }, { 3, 1 }, { 4, true }, { 5, false } });
            run.PushSub((SubEventCode)155, new Dictionary<byte, object> { { 1, Potion }, { 2, 3 }, { 3, false }, { 4, true } });
            run.PushSub((SubEventCode)152, new Dictionary<byte, object> { { 1, Sword } });
            Assert.Equal("1级玲珑塔", run.Get("视图_背包", "SlotViewModelList1[2].Label"));
            Assert.Equal(3, run.Get("视图_背包", "SlotViewModelList1[1].Amount"));
            Assert.Equal(true, run.Get("视图_背包", "SlotViewModelList1[1].Locked"));
            Assert.Equal("", run.Get("视图_背包", "SlotViewModelList1[0].Sprite"));

            // Opening again sends the fingerprint of what the bag now holds.
            UIView.HideView("Level3", "背包");
            UIView.ShowView("Level3", "背包");
            // The request sent on reopening is polled for up to two seconds until the count of 150
            // operations reaches two.
            Assert.True(SpinWait.SpinUntil(() => run.SentNames.Count(p => p == "OperationEvent:150") == 2, 2000));
            Assert.NotEqual(0, run.LastSent("OperationEvent:150").Parameters[1]);
        }

        [Fact]
        public void LaterBagsOpenWithTheLevelAndTheTemporaryBagHandsItemsOver()
        {
            using var run = InBag();
            // The first press leaves CurrentInventory at 背包1 and shows the 冒泡消息 view. After
            // OnPlayerDetail pushes 30 under key 5, the same press switches to 背包2, and key 22
            // becomes TotalPower.
            GameRun.Do("视图_背包", "ClickInventory2");
            Assert.Equal(视图_背包.InventoryNumber.背包1, run.Get("视图_背包", "CurrentInventory"));
            Assert.True(GameRun.Visible("Level3", "冒泡消息"));
            run.PushSub(SubEventCode.OnPlayerDetail, new Dictionary<byte, object> { { 5, 30 }, { 20, 900 }, { 22, 1500 } });
            GameRun.Do("视图_背包", "ClickInventory2");
            Assert.Equal(视图_背包.InventoryNumber.背包2, run.Get("视图_背包", "CurrentInventory"));
            Assert.Equal(1500, run.Get("视图_背包", "TotalPower"));

            // The temporary bag is fetched on click. Clicking one of its slots sends that item's
            // id in PlayerBackpackUpdate, and the server's reply with the same id takes the slot's
            // Amount from 2 to 0.
            GameRun.Do("视图_背包", "ClickInventoryTemp");
            run.LastSent("OperationEvent:PlayerBackpackInventory");
            run.PushSub(SubEventCode.OnPlayerBackpackInventory, new Dictionary<byte, object> { { 1, new[] { Row(Potion, 3001, 2) } } });
            GameRun.Do("视图_背包", "SlotViewModelListTemp[0].ClickCommand");
            Assert.Equal(Potion, run.LastSent("OperationEvent:PlayerBackpackUpdate").Parameters[1]);
            run.PushSub(SubEventCode.OnPlayerBackpackUpdate, new Dictionary<byte, object> { { 1, Potion } });
            Assert.Equal(0, run.Get("视图_背包", "SlotViewModelListTemp[0].Amount"));
        }

        [Fact]
        public void TheBagShowsTheWornEquipmentAndOpensItsSlot()
        {
            using var run = InBag();
            // One worn item under key 1. The 30 under key 2 becomes the selected equipment's Level
            // once its slot is clicked, and 6001 under key 3 is the item type.
            run.PushSub(SubEventCode.OnPlayerEquipList, new Dictionary<byte, object>
            {
                { 1, new[] { new Dictionary<byte, object> { { 1, (byte)EquipmentPartTypeCode.武器 }, { 2, (byte)30 }, { 3, (short)6001 }, { 4, (short)0 } } } }
            });
            Assert.Equal(true, run.Get("视图_背包", "EquipmentList[0].HasSB"));
            GameRun.Do("视图_背包", "EquipmentList[0].ClickCommand");
            // Two frames let the click's view change happen before UiState and visibility are
            // read.
            run.RunFrames(2);
            Assert.Equal(30, UiState.SelectedPlayerEquipment.Level);
            Assert.True(GameRun.Visible("Level3", "装备库"));
        }

        [Fact]
        public void AClickedItemShowsItsDetailAndAsksAboutThatItem()
        {
            using var run = InBag();
            GameRun.Do("视图_背包", "SlotViewModelList1[0].ClickCommand");
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "道具实例详情"));
            Assert.Equal(Sword, UiState.SelectedPropId);
            Assert.Equal("一级神兵", run.Get("视图_道具实例详情", "Category"));
            // Opening the instance detail also requests the item's static data by its id.
            Assert.Equal(Sword, run.LastSent("OperationEvent:道具属性_请求静态信息").Parameters[1]);

            // 40 of the sword's 50 attack is perfect.
            run.PushSub(SubEventCode.道具属性_获得神兵增益, new Dictionary<byte, object> { { ParameterCode.多用途参数1, new[] { new IntItem { Id = 1, V = 40 } } } });
            // ProgressBar is 40 / 50 = 0.8; the 50 is not in the pushed event.
            Assert.Equal(0.8f, run.Get("视图_道具实例详情", "SBGain[0].ProgressBar"));
            Assert.Equal(true, run.Get("视图_道具实例详情", "SBGain[0].Perfect"));

            GameRun.Do("视图_道具实例详情", "MenuItems[0].ClickCommand");
            // The action send is polled until one appears carrying both the sword id and
            // PropMenuCode.装备.
            Assert.True(SpinWait.SpinUntil(() => run.Server.Sent.Any(p => p.Name == "OperationEvent:道具属性_执行动作"
                && Sword.Equals(p.Parameters[1]) && Equals((byte)PropMenuCode.装备, p.Parameters[2])), 2000));
        }

        [Fact]
        public void TheGainedItemsPopupOpensOnTheServersFlagWithTheKnownProps()
        {
            using var run = GameRun.InWorld();
            // Only 5001 ends up in ViewModelList, so the id 9999 is dropped from the list.
            var items = new[] { new IntIntItem { Id = 5001, V = 100 }, new IntIntItem { Id = 9999, V = 1 } };
            // With false under key 2 the list is still filled but the popup stays hidden; true
            // under key 2 opens it.
            run.PushSub(SubEventCode.提示_获得道具, new Dictionary<byte, object> { { 1, items }, { 2, false } });
            Assert.False(GameRun.Visible("Level3", "获得道具提示"));
            Assert.Equal(1, run.Get("视图_获得道具提示", "ViewModelList.Count"));
            run.PushSub(SubEventCode.提示_获得道具, new Dictionary<byte, object> { { 1, items }, { 2, true } });
            Assert.True(GameRun.Visible("Level3", "获得道具提示"));
            Assert.Equal(100, run.Get("视图_获得道具提示", "ViewModelList[0].Amount"));
        }

        [Fact]
        public void TheStaticDetailShowsWhereAPropComesFromAndEquipmentItsGains()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.提示_获得道具, new Dictionary<byte, object> { { 1, new[] { new IntIntItem { Id = 5001, V = 100 } } }, { 2, true } });
            // Clicking a popup row opens the static detail for that prop on Level3.
            GameRun.Do("视图_获得道具提示", "ViewModelList[0].ClickCommand");
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "道具静态详情"));
            Assert.Equal("货币", run.Get("视图_道具静态详情", "Category"));
            Assert.Equal(true, run.Get("视图_道具静态详情", "ShowFromList"));
            // The first source row sends its source kind and the prop id, the id as a short.
            GameRun.Do("视图_道具静态详情", "FromItemList[0].ClickCommand");
            var from = run.LastSent("OperationEvent:OnClickFromItem");
            Assert.Equal((byte)PropFromCode.任务, from.Parameters[1]);
            Assert.Equal((short)5001, from.Parameters[2]);

            // Equipment has no sources: the flag left by the prop goes off.
            视图_道具静态详情.Show(MetaTable<PropObject>.ItemList.First(p => p.Id == 5001));
            视图_道具静态详情.ShowPlayerEquipment(MetaTable<EquipmentObject>.ItemList.First(p => p.Id == 2));
            Assert.Equal(false, run.Get("视图_道具静态详情", "ShowFromList"));
            Assert.Equal(20, run.Get("视图_道具静态详情", "BaseGain[0].GainValue"));
        }

        [Fact]
        public void ATreasureMapViewRegistersAndShowsTheSpotItsModelIsFilledWith()
        {
            // Reset runs both before the test and in finally, so the test starts from reset state
            // and leaves it reset even when an assertion fails.
            FrameDriver.Reset();
            try
            {
                var view = new GameObject("藏宝图").AddComponent<TreasureMapViewModel>();
                // Adding the component registers it in PropFactory.ViewModelDictionary under its
                // type name.
                Assert.Same(view, PropFactory.ViewModelDictionary["TreasureMapViewModel"]);
                // GetPopulateFunc returns a function that fills the given entity from a byte-keyed
                // dictionary. Keys 1 to 3 end up in CustomContent as 长安城(5,4).
                var populate = PropFactory.GetPopulateFunc(typeof(TreasureMapEntity));
                view.Model = populate(new Dictionary<byte, object> { { 0, Sword }, { 1, "长安城" }, { 2, 5 }, { 3, 4 } }, new TreasureMapEntity());
                view.OnUpdateModel();
                Assert.Equal(Sword, view.Id);
                Assert.Equal("长安城(5,4)", view.CustomContent);
            }
            finally
            {
                FrameDriver.Reset();
            }
        }
    }
}
