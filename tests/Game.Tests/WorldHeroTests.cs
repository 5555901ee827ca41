/*
 * Puts the hero on the world map and drives it through taps, server events, the minimap and the
 * map screen. It checks where the hero ends up and what goes back to the server. Taps are faked by
 * setting Input.mousePosition and calling a click handler directly. Other units arrive as pushed
 * add events. Results are read from the hero's transform, from the last operation the fake server
 * recorded under a name, and from the minimap view models. Movement is animated over frames, so
 * positions are awaited with RunUntil and compared with a small margin rather than read at once.
 */
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Components.Mmo.Scripts;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hero on the map: clicks on the ground and the minimaps, server moves, teleports, the HUD.</summary>
    public class WorldHeroTests
    {
        /// <summary>
        /// Fixed ids let assertions compare the ids sent back to the server with the units pushed
        /// in.
        /// </summary>
        private static readonly ObjectId Wang = ObjectId.Parse("65a1b2c3d4e5f60718290101");
        private static readonly ObjectId Chest = ObjectId.Parse("65a1b2c3d4e5f60718290102");
        private static readonly ObjectId Zhao = ObjectId.Parse("65a1b2c3d4e5f60718290103");

        /// <summary>
        /// Converts a world point to screen space and clicks with an empty PointerEventData. The
        /// input controller has to take the tap point from Input.mousePosition, because the event
        /// carries none.
        /// </summary>
        private static void TapGround(float x, float y)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
            Object.FindObjectOfType<PlayerInputController>().OnPointerClick(new PointerEventData());
        }

        /// <summary>
        /// Pushes an add event for one unit standing at (x, 4): key 1 holds the item, key 2 an
        /// empty array and key 3 a byte 1. Taps at y 4.5 later rely on that height.
        /// </summary>
        private static void AddMmo(GameRun run, ObjectId id, string name, MmoTypeCode type, float x)
        {
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_添加, new Dictionary<byte, object>
            {
                { 1, new MmoClientItem { Id = id, Name = name, ModelTypeId = 1, MmoType = type } }, { 2, new MmoClientItem[0] }, { 3, (byte)1 }, { 4, new Vector(x, 4) }
            }));
        }

        /// <summary>
        /// Reads the live world position of the hero's bound object, so it changes frame by frame
        /// while the hero walks.
        /// </summary>
        private static Vector3 Hero => HeroManager.Instance.ViewModel.MyBinder.transform.position;

        [Fact]
        public void AGroundTapWalksTheHeroThereAndTheHudFollows()
        {
            using var run = GameRun.InWorld();
            TapGround(7, 5);
            // The hero walks rather than jumps, so the check waits until it is within 0.2 of x 7.
            Assert.True(run.RunUntil(() => Hero.x > 6.8f));

            var focus = GameObject.Find("PlayerInput/MouseFocus").transform.position;
            Assert.Equal(GameManager.MmoZOrder, focus.z);
            // The SetDestination operation carries the tapped point as a Vector under key 1; here
            // its X is 7 to three decimals.
            Assert.Equal(7, ((Vector)run.LastSent("SetDestination").Parameters[1]).X, 3);
            // The minimap HUD shows whole-number coordinates, 7 and 5 for a tap at (7, 5).
            Assert.Equal(7, 视图_小地图HUD.Instance.CurrentX);
            Assert.Equal(5, 视图_小地图HUD.Instance.CurrentY);
        }

        [Fact]
        public void AServerMoveWalksTheHeroAndItsPositionGoesOutEverySecond()
        {
            using var run = GameRun.InWorld();
            run.Server.Push((byte)EventCode.HeroSetDestination, new Dictionary<byte, object> { { 1, new Vector(9, 4) } });
            // Waits up to 400 frames for both the arrival near x 9 and at least one MmoMove report
            // past x 6, which shows position reports go out while walking.
            Assert.True(run.RunUntil(() => Hero.x > 8.8f && run.Server.Sent.Any(p => p.Name == "MmoMove" && ((Vector)p.Parameters[1]).X > 6f), 400));

            Assert.Equal(new Vector(9, 4), run.LastSent("SetDestination").Parameters[1]);
            var move = run.LastSent("MmoMove");
            Assert.False(move.Reliable);
            // Position reports are sent unreliable on channel 10.
            Assert.Equal(10, move.ChannelId);
            // Without a target nothing is taken on arrival.
            Assert.DoesNotContain("OperationEvent:ClientTakeTeleport", run.SentNames);
        }

        [Fact]
        public void ReachingATargetHidesThePathFindingSign()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "path finding");
            // Key 2 names a target unit; reaching the destination must then send
            // ClientTakeTeleport for it, clear TargetMmoId and hide the path-finding sign.
            run.Server.Push((byte)EventCode.HeroSetDestination, new Dictionary<byte, object> { { 1, new Vector(6, 4) }, { 2, Zhao } });

            Assert.True(run.RunUntil(() => !GameRun.Visible("Level3", "path finding")));
            Assert.Equal(Zhao, run.LastSent("OperationEvent:ClientTakeTeleport").Parameters[1]);
            Assert.Equal(ObjectId.Empty, HeroManager.TargetMmoId);
        }

        [Fact]
        public void TappingOneUnitTargetsItAndSeveralOfferAPick()
        {
            using var run = GameRun.InWorld();
            AddMmo(run, Wang, "王五", MmoTypeCode.Player, 8);
            AddMmo(run, Chest, "宝箱", MmoTypeCode.MmoItem, 8);
            AddMmo(run, Zhao, "赵六", MmoTypeCode.Player, 11);
            // Four bound units means the hero plus the three pushed ones; two extra frames let
            // them settle before tapping.
            Assert.True(run.RunUntil(() => MmoManager.Instance.MmoViewModelList.Count(p => p.MyBinder != null) == 4));
            run.RunFrames(2);

            // Only 赵六 stands near x 11, so a single hit targets him directly, with no picker.
            TapGround(11, 4.5f);
            Assert.True(run.RunUntil(() => run.SentNames.Contains("OperationEvent:ClientTakeTeleport")));
            Assert.Equal(Zhao, run.LastSent("OperationEvent:ClientTakeTeleport").Parameters[1]);

            // The item sorts first; picking it asks for its options instead of walking.
            TapGround(8, 4.5f);
            var picker = 视图_选择点击目标.Instance;
            Assert.True(GameRun.Visible("Level3", "选择点击目标"));
            Assert.Equal(new[] { "宝箱", "王五" }, picker.ItemList.Select(p => p.PlayerName));
            var moves = run.Server.Sent.Count(p => p.Name == "SetDestination");
            picker.ItemList[0].ClickCommand.Execute();
            // Waits until one more operation has been sent, which is the item option request,
            // before checking it.
            run.WaitForSent(run.Server.Sent.Count + 1);
            Assert.Equal(Chest, run.LastSent("OperationEvent:MmoItemOption").Parameters[1]);
            // The SetDestination count is taken before the pick and must not grow, so picking an
            // item never starts a walk.
            Assert.Equal(moves, run.Server.Sent.Count(p => p.Name == "SetDestination"));
            Assert.False(GameRun.Visible("Level3", "选择点击目标"));
        }

        [Fact]
        public void AHeroUnderAnotherControllerIgnoresTaps()
        {
            using var run = GameRun.InWorld();
            // The controller event puts the hero at x 5 with 王五 as its controller id under key 5.
            run.Server.Push(ServerEvent.Sub(SubEventCode.MmoSetControllerId, new Dictionary<byte, object>
            {
                { 1, new MmoClientItem { Id = HeroManager.Id, Name = "李逍遥", ModelTypeId = 1 } }, { 2, new MmoClientItem[0] },
                { 3, (byte)1 }, { 4, new Vector(5, 4) }, { 5, Wang }
            }));
            Assert.True(run.RunUntil(() => HeroManager.ControllerId == Wang));
            TapGround(7, 4.5f);
            run.RunFrames(30);
            Assert.DoesNotContain("SetDestination", run.SentNames);
            // After thirty frames with no SetDestination sent, the hero must still stand at x 5.
            Assert.Equal(5, Hero.x, 3);
        }

        [Fact]
        public void TeleportMovesHeroAndCameraAndAnUnknownMapBlocksNoLaterOne()
        {
            using var run = GameRun.InWorld();
            // A local change to map 9, which the game does not know, must not block the server's
            // later change to map 1.
            HeroManager.OnSetTargetMap(9, new Vector(1, 1));
            run.RunFrames(2);
            run.Server.Push((byte)EventCode.HeroSetTargetMap, new Dictionary<byte, object> { { 1, (byte)1 }, { 2, new Vector(12, 8) } });
            // The server's change lands the hero at (12, 8), and the camera is expected exactly
            // there with z 0.
            Assert.True(run.RunUntil(() => HeroManager.Instance.isLevelReady && Hero.x == 12));
            Assert.Equal(new Vector3(12, 8, 0), Camera.main.transform.position);

            // Another map drops the other players and bounds the camera by its size.
            AddMmo(run, Wang, "王五", MmoTypeCode.Player, 8);
            // A count of two means the hero and 王五. Moving to map 2 must drop 王五 and set the
            // camera's right boundary to 10.24.
            Assert.True(run.RunUntil(() => MmoManager.Instance.MmoViewModelList.Count == 2));
            run.Server.Push((byte)EventCode.HeroSetTargetMap, new Dictionary<byte, object> { { 1, (byte)2 }, { 2, new Vector(3, 3) } });
            Assert.True(run.RunUntil(() => Hero.x == 3));
            Assert.DoesNotContain(MmoManager.Instance.MmoViewModelList, p => p.Id == Wang);
            Assert.Equal(10.24f, Object.FindObjectOfType<ProCamera2DNumericBoundaries>().RightBoundary);
            // The teleport flag must be cleared once the second map change has finished.
            Assert.False(HeroManager.IsTeleporting);
        }

        [Fact]
        public void TheMiniMapShowsTheMapAndATapOnItWalksThere()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "小地图");
            run.RunFrames(2);
            var view = 视图_小地图.Instance;
            Assert.Equal("长安城", view.MapName);
            // 15.36 x 10.24 fits 600 x 400; only 村长 is flagged for the minimap.
            Assert.Equal(new Vector2(600, 400), view.MiniMapRect.sizeDelta);
            Assert.Equal(new[] { "村长" }, view.MiniMapRect.GetComponentsInChildren<MiniMapNpcItem>().Select(p => p.name));
            Assert.Equal("至城外", view.MiniMapRect.Find("城外").GetComponent<Text>().text);
            Assert.Equal(-104.6875f, view.HeroTransform.localPosition.x, 3);

            // Inverts that mapping to place the pointer over world point (10.2, 6.2) on the
            // minimap.
            Input.mousePosition = view.MiniMapRect.TransformPoint(new Vector3(10.2f / 15.36f * 600 - 300, 6.2f / 10.24f * 400 - 200));
            view.MiniMapRect.GetComponent<MiniMapDriver>().OnPointerClick(new PointerEventData());
            // The minimap keeps whole-number targets, so (10.2, 6.2) becomes (10, 6), and the hero
            // must then walk past x 10.
            Assert.Equal((10, 6), (view.TargetX, view.TargetY));
            Assert.True(run.RunUntil(() => Hero.x > 10f && view.CurrentX == 10));
        }

        [Fact]
        public void TheMapScreenPlacesNpcsOnTheSizedMapAndWalksToOneTapped()
        {
            using var run = GameRun.InWorld();
            var chief = ObjectId.Parse("65a1b2c3d4e5f60718290201");
            // Pushes the NPC list with one NPC, 村长; the map screen builds one marker for it.
            run.Server.Push(ServerEvent.Sub(SubEventCode.NPC_列表, new Dictionary<byte, object>
            {
                { 1, new[] { new MmoClientItem { Id = chief, Name = "村长", ModelTypeId = 101, MmoType = MmoTypeCode.Npc } } }
            }));
            UIView.ShowView("Level3", "地图");
            run.RunFrames(2);
            var marker = MapUiViewModel.Instance.MiniMapRect.GetComponentsInChildren<MiniMapNpcItem>().Single();
            // 村长 at (4, 5) on the 600 x 400 map, from its centre.
            Assert.Equal(-143.75f, marker.transform.localPosition.x, 3);
            Assert.Equal(-4.6875f, marker.transform.localPosition.y, 3);

            // Clicking the marker name walks to the NPC's (4, 5) and then sends ClientTakeTeleport
            // with its id.
            marker.OnClickNpcName();
            Assert.True(run.RunUntil(() => run.SentNames.Contains("OperationEvent:ClientTakeTeleport")));
            Assert.Equal(chief, run.LastSent("OperationEvent:ClientTakeTeleport").Parameters[1]);
            Assert.Equal(new Vector(4, 5), run.LastSent("SetDestination").Parameters[1]);
        }
    }
}
