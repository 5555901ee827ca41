/*
 * Runs the shared plumbing inside a loaded level. DB events from the server fill DBManager's
 * tables and are raised again as DBListEvent, DBAddEvent, DBDeleteEvent and DBUpdateEvent
 * messages. Server events and editor-style buttons open graph nodes and views. The help centre
 * opens at chosen entries, and AudioManager outlives a reload of scene 0. Listeners added for the
 * DB messages are removed in finally so later cases in the same process get no stray messages.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.Nody;
using GameServer;
using Hope.Common.Code;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The common plumbing as the level runs it: tables fed by server events, replies, graph and view opening.</summary>
    public class PlumbingTests
    {
        private static readonly ObjectId Sword = ObjectId.Parse("65a1b2c3d4e5f60718290001");

        /// <summary>
        /// Keys the id at 0 and, when given, a second value at 1, which prop rows use for their
        /// prop type.
        /// </summary>
        private static Dictionary<byte, object> Row(ObjectId id, object second = null)
        {
            var row = new Dictionary<byte, object> { { 0, id } };
            if (second != null) row[1] = second;
            return row;
        }

        [Fact]
        public void DbEventsFeedTheTablesAndTellTheViews()
        {
            using var run = GameRun.InLevel();
            var messages = new List<Message>();
            System.Action<Message> add = messages.Add;
            Message.AddListener<DBListEvent>(add);
            Message.AddListener<DBAddEvent>(add);
            Message.AddListener<DBDeleteEvent>(add);
            Message.AddListener<DBUpdateEvent>(add);
            try
            {
                // A row of an unknown prop type is refused with a bubble message; the rest are kept.
                run.PushDb(TableTypeCode.Prop, TableOperationCode.List, new[] { Row(Sword, 1001), Row(ObjectId.GenerateNewId(), 9999) });
                var list = Assert.IsType<DBListEvent>(messages.Single());
                // The list event hands on the table's own list instance, not a copy of it.
                Assert.Equal(Sword, Assert.Single(DBManager._PropTable.ItemList).Id);
                Assert.Same(DBManager._PropTable.ItemList, list.ItemList);
                Assert.Equal("错误的道具类型9999", 视图_冒泡消息.Instance.ItemViewModel.Single().Content);
                Assert.True(GameRun.Visible("Level3", "冒泡消息"));

                // A known id is not added twice; a delete is told even for an id the table lacks.
                run.PushDb(TableTypeCode.Prop, TableOperationCode.Add, Row(Sword, 1001));
                run.PushDb(TableTypeCode.Prop, TableOperationCode.Delete, Sword);
                run.PushDb(TableTypeCode.Prop, TableOperationCode.Delete, Sword);
                // The repeated add raises no DBAddEvent, while both deletes raise one each.
                Assert.Equal(new[] { "DBListEvent", "DBDeleteEvent", "DBDeleteEvent" }, messages.Select(p => p.GetType().Name));
                Assert.Empty(DBManager._PropTable.ItemList);

                // The player's row is updated in place, under either of its table names.
                var player = DBManager.Player;
                // Keys 1 and 2 carry the level and a CreatureAttribute.
                run.PushDb(TableTypeCode.Player, TableOperationCode.Update, new Dictionary<byte, object> { { 1, 30 }, { 2, new Hope.Common.Model.CreatureAttribute { HpMax = 1, MpMax = 1 } } });
                // The update changes the existing Player object rather than replacing it.
                Assert.Same(player, ((DBUpdateEvent)messages.Last()).Item);
                Assert.Equal(30, DBManager.Player.Level);

                // An activity is found again by the id it was added under.
                var activity = ObjectId.GenerateNewId();
                run.PushDb(TableTypeCode.Activity, TableOperationCode.Add, Row(activity));
                run.PushDb(TableTypeCode.Activity, TableOperationCode.Update, Row(activity));
                // Skip(4) passes the list event, the two deletes and the player update.
                Assert.Equal(new[] { "DBAddEvent", "DBUpdateEvent" }, messages.Skip(4).Select(p => p.GetType().Name));
            }
            finally
            {
                Message.RemoveListener<DBListEvent>(add);
                Message.RemoveListener<DBAddEvent>(add);
                Message.RemoveListener<DBDeleteEvent>(add);
                Message.RemoveListener<DBUpdateEvent>(add);
            }
        }

        [Fact]
        public void ServerEventsAndButtonsOpenNodesAndViews()
        {
            using var run = GameRun.InLevel();
            // The enter-game reply found its reply class by the operation's name and ran it.
            Assert.Contains("EnterGame - EnterGame success", run.Log);
            var level3 = GraphController.Database.Single(p => p.ControllerName == "Level3");

            // Keys 1 and 2 name the graph controller and the node to open.
            run.Server.Push((byte)EventCode.打开节点, new Dictionary<byte, object> { { 1, "Level3" }, { 2, "帮助中心" } });
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "帮助中心"), 10));
            run.Server.Push(ServerEvent.Sub(SubEventCode.客户端_Event_打开视图, new Dictionary<byte, object> { { 1, "Level3" }, { 2, "冒泡消息" } }));
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "冒泡消息"), 10));
            run.Server.Push(ServerEvent.Sub(SubEventCode.客户端_Event_界面_关闭全部));
            // Closing all returns the Level3 graph to its default node, which hides the view
            // opened before.
            Assert.True(run.RunUntil(() => level3.Graph.ActiveNode.Name == "default", 10));
            Assert.False(GameRun.Visible("Level3", "帮助中心"));

            // A graph button and a view button, as the editor sets them up.
            var graphButton = new GameObject("graph button");
            graphButton.AddComponent<Button>();
            // The loader hooks its target controller and node to the button's click.
            var loader = graphButton.AddComponent<GraphNodeLoader>();
            loader.ControllerName = "Level3";
            loader.NodeName = "帮助中心";
            graphButton.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("帮助中心", level3.Graph.ActiveNode.Name);
            GameObject.FindObjectOfType<GraphHelper>().GoToLevel3GraphNode("default");
            Assert.Equal("default", level3.Graph.ActiveNode.Name);

            // Hidden first so that the view button's opening can be seen.
            视图_冒泡消息.Instance.View.Hide(true);
            var viewButton = new GameObject("view button");
            viewButton.AddComponent<Button>();
            var viewLoader = viewButton.AddComponent<UiViewLoader>();
            viewLoader.CategoryName = "Level3";
            viewLoader.ViewName = "冒泡消息";
            viewButton.GetComponent<Button>().onClick.Invoke();
            // The view shows only after a frame has run.
            run.RunFrames(1);
            Assert.True(GameRun.Visible("Level3", "冒泡消息"));
        }

        [Fact]
        public void TheHelpButtonOpensTheHelpCentreAtItsEntry()
        {
            using var run = GameRun.InLevel();
            var help = 视图_帮助中心.Instance;
            // Opened at start on the first category and its first title.
            Assert.Equal(new[] { "新手", "帮派" }, help.CategoryList.Select(p => p.Category));
            // At start the help centre shows the first title of the first category.
            Assert.Equal("点击地面即可移动到该处。", help.Content);

            GameObject.Find("帮助").GetComponent<Button>().onClick.Invoke();
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "帮助中心"));
            // The help button opens a different entry, selecting the second title instead of the
            // first.
            Assert.Equal("每回合为角色和武将选择指令。", help.Content);
            Assert.True(help.TitleList[1].Selected && !help.TitleList[0].Selected);

            help.CategoryList[1].ClickCommand.Execute();
            // Choosing the second category selects it alone and lists its single title.
            Assert.Equal(new[] { false, true }, help.CategoryList.Select(p => p.Selected));
            Assert.Equal("捐献", help.TitleList.Single().Title);
            Assert.Equal("捐献银两可提升帮派经验。", help.Content);

            // An unknown entry leaves the help centre as it is.
            视图_帮助中心.Show(99);
            Assert.Equal("捐献银两可提升帮派经验。", help.Content);
        }

        [Fact]
        public void TheAudioHolderOutlivesAReloadOfSceneZero()
        {
            using var run = new GameRun();
            run.StartToHome();
            var first = AudioManager.Instance;
            Assert.NotNull(first.audioMixer);

            SceneManager.LoadScene(0);
            // Three frames let the reload finish; the first AudioManager is still the one and only
            // instance.
            run.RunFrames(3);
            Assert.Same(first, Assert.Single(Object.FindObjectsOfType<AudioManager>()));
        }
    }
}
