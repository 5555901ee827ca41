/*
 * Checks how server events shape other players, NPCs and overlays in the world. Each test opens a
 * GameRun in the world, pushes sub events through run.Server and waits with RunUntil for their
 * effect in later frames. Player and Team build the payloads, and Shown waits until a player's
 * view model has a loaded model. The overlay tests bind name, text and flag view models to
 * transforms and check that they track them and go away on unbind.
 */
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Scripts;
using Assets.Scripts.视图;
using Components.Mmo.Scripts;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldMmoTests
    {
        /// <summary>
        /// Ids are the 22 hex digits shown plus n as two hex digits, giving a 24-digit ObjectId; n
        /// = 11 gives the suffix 0b. Equal n gives equal Ids, so a fresh Player(1, ...) can name
        /// the same player in later events.
        /// </summary>
        private static MmoClientItem Player(int n, string name, int model = 2, string title = "")
        {
            return new MmoClientItem { Id = ObjectId.Parse("65a1b2c3d4e5f607182930" + n.ToString("x2")), Name = name, Title = title, ModelTypeId = model };
        }

        private static Dictionary<byte, object> Team(MmoClientItem leader, params MmoClientItem[] members)
        {
            // Add-event payload: key 1 the leader, key 2 the followers in order, key 3 a byte, key
            // 4 the position (7, 4) where the tests later find the leader.
            return new Dictionary<byte, object> { { 1, leader }, { 2, members }, { 3, (byte)1 }, { 4, new Vector(7, 4) } };
        }

        private static MmoItemViewModel Shown(GameRun run, MmoClientItem item)
        {
            MmoItemViewModel vm = null;
            // The lambda stores the match in vm on each poll, and the null-conditional chain keeps
            // the check false until the view model, its binder and its model all exist.
            Assert.True(run.RunUntil(() => (vm = MmoManager.Instance.MmoViewModelList.FirstOrDefault(p => p.Id == item.Id))?.MyBinder?.ModelBox.Model != null));
            return vm;
        }

        [Fact]
        public void AnotherPlayerIsShownWithItsModelNameAndColours()
        {
            using var run = GameRun.InWorld();
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_添加, Team(Player(1, "林月如"))));
            var vm = Shown(run, Player(1, "林月如"));

            // Reads the same name by path; the pushed player sits at index 1 of the list.
            Assert.Equal("林月如", run.Get("MmoManager", "MmoViewModelList[1].MmoName"));
            Assert.False(vm.ShowTitle);
            Assert.Equal(new Color(0, 1, 6 / 255f, 1), vm.NameColor);
            Assert.Equal(new Vector3(7, 4, 0), vm.MyBinder.transform.position);
            // Unity appends "(Clone)" to instantiated objects, so it is stripped before comparing
            // with the prefab name for model type 2.
            Assert.Equal("侠女", vm.MyBinder.ModelBox.Model.gameObject.name.Replace("(Clone)", ""));
            Assert.Equal(GenderTypeCode.Famale, vm.MyBinder.ModelBox.Model.ModelMeta.Gender);
        }

        [Fact]
        public void AMovedPlayerWalksFacingItsWayAndStandsOnArrival()
        {
            using var run = GameRun.InWorld();
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_添加, Team(Player(1, "林月如"))));
            var model = Shown(run, Player(1, "林月如")).MyBinder.ModelBox.Model;

            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_移动, new Dictionary<byte, object> { { 1, Player(1, "").Id }, { 2, new Vector(10, 6) } }));
            Assert.True(run.RunUntil(() => model.IsWalking));
            // (3, 2) from (7, 4): 56.3 degrees clockwise from up.
            Assert.Equal(56.31f, model.transform.rotation.eulerAngles.y, 2);
            Assert.True(run.RunUntil(() => !model.IsWalking));
            // On arrival the model's parent, not the model itself, stands on the target (10, 6).
            Assert.Equal(new Vector3(10, 6, 0), model.transform.parent.position);
        }

        [Fact]
        public void TeamMembersFollowTheirLeaderUntilTheServerTakesThemAway()
        {
            using var run = GameRun.InWorld();
            MmoClientItem leader = Player(1, "林月如"), a = Player(2, "赵灵儿", 4), b = Player(3, "阿奴", 4);
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_添加, Team(leader, a, b)));
            var leaderVm = Shown(run, leader);
            var aVm = Shown(run, a);
            var bVm = Shown(run, b);
            // Orders follow the member array: a, first, gets 1 and b, second, gets 2.
            Assert.Equal(new byte[] { 1, 2 }, new[] { aVm.FollowUpTarget.Order, bVm.FollowUpTarget.Order });
            // Following is carried out by the pathfinding AIDestinationSetter, whose target
            // becomes the leader's transform once it is set.
            Assert.True(run.RunUntil(() => aVm.MyBinder.GetComponent<AIDestinationSetter>()?.target == leaderVm.MyBinder.transform));

            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_跟随者_删除, new Dictionary<byte, object> { { 1, leader.Id }, { 2, a.Id } }));
            Assert.True(run.RunUntil(() => aVm.Leader == null));
            // Removing a follower also clears its pathfinding target, while b keeps the same
            // leader.
            Assert.Null(aVm.MyBinder.GetComponent<AIDestinationSetter>().target);
            Assert.Same(leaderVm, bVm.Leader);

            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_跟随者_添加, new Dictionary<byte, object> { { 1, leader.Id }, { 2, Team(leader, b, a) } }));
            // Re-adding with members (b, a) puts a second, so its order becomes 2.
            Assert.True(run.RunUntil(() => aVm.Leader == leaderVm && aVm.FollowUpTarget.Order == 2));

            // The leader leaves with the followers of its team (none named: the empty team).
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_删除, new Dictionary<byte, object> { { 1, leader.Id } }));
            // With the leader, a and b shown before, the list held at least three entries and
            // falls to one after the leader's removal.
            Assert.True(run.RunUntil(() => MmoManager.Instance.MmoViewModelList.Count == 1));
        }

        [Fact]
        public void ServerUpdatesChangeAShownPlayersTitleBattleFlagAndBubble()
        {
            using var run = GameRun.InWorld();
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_实例_添加, Team(Player(1, "林月如"))));
            var vm = Shown(run, Player(1, "林月如"));

            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_外观刷新, new Dictionary<byte, object> { { 1, Player(1, "林月如", 2, "女侠") } }));
            // The three updates are pushed together and only the bubble text is awaited; the title
            // and battle flag are then checked as already applied.
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_显示战斗, new Dictionary<byte, object> { { 1, vm.Id }, { 2, true } }));
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_普通喊话, new Dictionary<byte, object> { { 1, vm.Id }, { 2, "看剑" } }));
            Assert.True(run.RunUntil(() => vm.MyBinder.MessageText.text == "看剑"));
            Assert.True(vm.ShowTitle);
            Assert.Equal("女侠", vm.MmoTitle);
            Assert.True(vm.IsInBattle);
        }

        [Fact]
        public void MapNpcsComeFromTheTableAndTheServerListIsKeptByMap()
        {
            using var run = GameRun.InWorld();
            // The map loader places the table's NPCs of map 1, then of map 2.
            Assert.Equal(new[] { "村长", "商人" }, MmoManager.Instance.NpcViewModelList.Select(p => p.MmoName));
            var chief = MmoManager.Instance.NpcViewModelList[0];
            Assert.True(run.RunUntil(() => chief.MyBinder?.ModelBox.Model != null));
            // The position and title are in place before any server NPC event, so they come from
            // the table.
            Assert.Equal(new Vector3(4, 5, 0), chief.MyBinder.transform.position);
            Assert.Equal("电脑", chief.MmoTitle);
            run.LoadWorld(2, new Vector(2, 3));
            // After map 2 loads, only its NPC is listed, so the list is rebuilt for each map.
            Assert.Equal(new[] { "山贼" }, MmoManager.Instance.NpcViewModelList.Select(p => p.MmoName));

            // Each key is a map id; the sub code at 255 names no map.
            run.Server.Push(ServerEvent.Sub(SubEventCode.NPC_列表, new Dictionary<byte, object>
            {
                { 1, new[] { Player(11, "村长", 101) } }, { 2, new[] { Player(12, "山贼", 201) } }
            }));
            // NpcList maps each pushed NPC item to its map, and the wait ends once the map 2 entry
            // is in.
            Assert.True(run.RunUntil(() => MmoManager.NpcList.Keys.Any(p => p.Name == "山贼")));
            Assert.Equal("城外", MmoManager.NpcList.Last().Value.Name);
            // Player(11, "") matches by Id only, so a nameless copy finds the chief's entry.
            Assert.Equal("长安城", MmoManager.NpcList.Single(p => p.Key.Id == Player(11, "").Id).Value.Name);
        }

        [Fact]
        public void TheNameOverlayPinsALabelToItsMountPointUntilUnbound()
        {
            using var run = GameRun.InWorld();
            var hero = HeroManager.Instance.ViewModel.MyBinder.transform;
            var vm = MmoNameViewModel.Bind(hero, new Vector3(0, 1, 0));
            vm.SetName("李逍遥", Color.green);
            run.RunFrames(1);
            var label = vm.WorldTargetBinder;
            Assert.Same(hero, label.TargetTransform);
            Assert.Equal("李逍遥", label.gameObject.name);
            Assert.Equal("李逍遥", run.Get("MmoNameViewModel", "ViewModelList[0].MmoName"));
            var y = vm.Transform.anchoredPosition.y;
            // Dropping the offset from (0, 1, 0) to zero lowers the label after one frame, so the
            // offset is applied again on each frame.
            vm.WorldTargetBinder.Offset = Vector3.zero;
            run.RunFrames(1);
            Assert.True(vm.Transform.anchoredPosition.y < y);

            MmoNameViewModel.OnTargetDisable(hero);
            // OnTargetDisable only hides the label; UnBind then removes it.
            Assert.False(label.gameObject.activeSelf);
            MmoNameViewModel.UnBind(hero);
            // A destroyed Unity object compares equal to null only after the frame in which
            // Destroy ran, hence the extra frame.
            run.RunFrames(1);
            Assert.Empty(MmoNameViewModel.Instance.ViewModelList);
            Assert.True(label == null);
        }

        [Fact]
        public void FloatingTextFadesAndIsDropped()
        {
            using var run = GameRun.InWorld();
            var vm = MmoTextViewModel.Bind(HeroManager.Instance.ViewModel.MyBinder.transform, Vector3.zero);
            vm.SetMessage("+100", Color.yellow);
            run.RunFrames(1);
            var text = vm.Text;
            Assert.Equal("+100", run.Get("MmoTextViewModel", "ViewModelList[0].Message"));
            Assert.True(run.RunUntil(() => MmoTextViewModel.Instance.ViewModelList.Count == 0, 120));
            run.RunFrames(1);
            // The text drops out of the list once it has faded, and one more frame lets its
            // destroyed object compare equal to null.
            Assert.True(text == null);
        }

        [Fact]
        public void TheTeamFlagFollowsItsCharacterUntilUnbound()
        {
            using var run = GameRun.InWorld();
            var post = new GameObject("post").transform;
            var vm = TeamFlagViewModel.Bind(post, Vector3.zero);
            run.RunFrames(1);
            var x = vm.Transform.anchoredPosition.x;
            post.position += new Vector3(1, 0, 0);
            run.RunFrames(1);
            // Moving the post by 1 in x raises the label's anchored x on the next frame, so the
            // flag follows the transform.
            Assert.True(vm.Transform.anchoredPosition.x > x);
            TeamFlagViewModel.UnBind(post);
            // No frame is run after UnBind, so the list entry is removed at once.
            Assert.Empty(TeamFlagViewModel.Instance.ViewModelList);
        }
    }
}
