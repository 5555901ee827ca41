/*
 * Checks NetworkFactory against the run's server. Sends before a connection are dropped with a log
 * line. Operation arguments are keyed from 1, and sub-event operations also carry their code at
 * key 255. Sub-event listeners are added and removed, connecting inside the level announces a
 * reconnect, and CSVManager fills the config tables. Connected starts a run at home, connects and
 * runs two frames so the connection completes. It then clears the sent records so each case sees
 * only its own traffic.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine;
using ExitGames.Client.Photon;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Photon hub: what goes out, how server events come back in, and the config loader.</summary>
    public class NetworkTests
    {
        private static GameRun Connected()
        {
            var run = new GameRun();
            run.StartToHome();
            NetworkFactory.Instance.Connect("127.0.0.1:5055");
            run.RunFrames(2);
            // Without this, entries from starting and connecting would shift the indexes into
            // Sent.
            run.Server.ClearSent();
            return run;
        }

        [Fact]
        public void OperationsAreDroppedUntilConnectedThenKeyedFromOne()
        {
            using var run = new GameRun();
            run.StartToHome();
            // Before Connect the send is refused and only logged.
            NetworkFactory.SendOperation(OperationCode.Logout, 1);
            Assert.Contains("network not ready, can't send Logout", run.Log);

            NetworkFactory.Instance.Connect("127.0.0.1:5055");
            run.RunFrames(2);
            NetworkFactory.SendOperation(OperationCode.Logout, 5, "x");
            NetworkFactory.SendOperationEvent(OperationEventCode.ReloadProp, (byte)3);
            // The two sends below are read at indexes 1 and 2 of the three entries awaited.
            run.WaitForSent(3);
            var sent = run.Server.Sent;

            // The arguments 5 and "x" become keys 1 and 2 in call order.
            Assert.Equal(new Dictionary<byte, object> { { 1, 5 }, { 2, "x" } }, sent[1].Parameters);
            // An operation event goes out under OperationCode.OperationEvent with its code as a
            // short at key 255 and its argument at key 1.
            Assert.Equal((short)OperationEventCode.ReloadProp, sent[2].Parameters[255]);
            Assert.Equal((byte)3, sent[2].Parameters[1]);
            Assert.Equal((byte)OperationCode.OperationEvent, sent[2].Code);
        }

        [Fact]
        public void EntityEventsAreDispatchedBySubCodeAndListenersCanBeRemoved()
        {
            using var run = Connected();
            var received = new List<EventData>();
            NetworkFactory.EventDelegate listener = received.Add;
            NetworkFactory.AddSubEventListener(SubEventCode.客户端_Event_界面_关闭全部, listener);

            // The debug sub-event's keys 1 and 2 end up in the factory's two counters and do not
            // reach the close-all listener.
            run.Server.Push(ServerEvent.Sub(SubEventCode.Mmo_调试信息, new Dictionary<byte, object> { { 1, 3 }, { 2, 4 } }));
            run.Server.Push(ServerEvent.Sub(SubEventCode.客户端_Event_界面_关闭全部));
            // Delivery happens on later frames, so frames are pumped up to the limit of 10.
            Assert.True(run.RunUntil(() => received.Count == 1, 10));
            Assert.Equal(3, NetworkFactory.Instance.SendSubEvent_实例添加数);
            Assert.Equal(4, NetworkFactory.Instance.SendSubEvent_实例删除数);
            Assert.Single(received);

            NetworkFactory.RemoveSubEventListener(SubEventCode.客户端_Event_界面_关闭全部, listener);
            run.Server.Push(ServerEvent.Sub(SubEventCode.客户端_Event_界面_关闭全部));
            // After removal two frames pass with no further delivery.
            run.RunFrames(2);
            Assert.Single(received);
        }

        [Fact]
        public void ConnectingInsideTheLevelAnnouncesAReconnect()
        {
            using var run = new GameRun();
            run.StartToHome();
            run.LogIn();
            run.AnswerEnterGame();
            视图_主页默认界面.Instance.EnterGame();
            // Connecting only counts as a reconnect inside the level, so this waits until the
            // Level3 scene reports ready.
            Assert.True(run.RunUntil(() => Components.IPL.Scripts.Level3_IPL.Instance != null && Components.IPL.Scripts.Level3_IPL.Instance.Ready));
            var events = new List<string>();
            Message.AddListener<GameEventMessage>(m => events.Add(m.EventName));
            NetworkFactory.Instance.Disconnect();
            run.RunFrames(1);

            NetworkFactory.Instance.ReConnect();
            Assert.Contains("reconnect", events);
        }

        [Fact]
        public void ConfigLoaderFillsTheTablesFromThePasswordedArchive()
        {
            using var run = new GameRun();
            // Scene 0 is loaded and both tables cleared, so the counts below come only from
            // LoadAllCsv.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            MetaTable<CharacterObject>.ItemList.Clear();
            MetaTable<ModelObject>.ItemList.Clear();

            CSVManager.Instance.StartCoroutine(CSVManager.Instance.LoadAllCsv());
            // The loader is a coroutine, so frames must run before the tables fill.
            run.RunFrames(3);

            Assert.Contains("csv load success", run.Log);
            Assert.Equal(4, MetaTable<CharacterObject>.ItemList.Count);
            // A character row's ModelMeta resolves into the model table, so both tables must be
            // loaded.
            Assert.Equal("Models/剑客", MetaTable<CharacterObject>.ItemList[0].ModelMeta.ModelPrefab);
        }
    }
}
