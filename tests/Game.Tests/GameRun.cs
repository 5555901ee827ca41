using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the program as the start does: content from src/Content, the game-server stand-in on
    /// the addresses the settings give (scripted in code here), scene 0, then frames.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public const string Servers = "{\"data\":[" +
            "{\"type\":\"servers\",\"id\":\"1\",\"attributes\":{\"id\":1,\"name\":\"一区\",\"url\":\"127.0.0.1:5055\",\"status\":1,\"category\":\"推荐\",\"recommend\":true}}," +
            "{\"type\":\"servers\",\"id\":\"2\",\"attributes\":{\"id\":2,\"name\":\"测试区\",\"url\":\"127.0.0.1:5055\",\"status\":1,\"category\":\"管理员专用\",\"recommend\":false}}," +
            "{\"type\":\"servers\",\"id\":\"3\",\"attributes\":{\"id\":3,\"name\":\"停服区\",\"url\":\"127.0.0.1:5055\",\"status\":-1,\"category\":\"推荐\",\"recommend\":true}}]}";

        public const string Players = "{\"data\":[{\"type\":\"players\",\"id\":\"7\",\"attributes\":" +
            "{\"server_id\":1,\"name\":\"李逍遥\",\"level\":12,\"character_id\":1,\"updated_at\":\"2026-12-01T10:00:00Z\"}}]}";

        public const string Login = "{\"data\":{\"type\":\"users\",\"id\":\"42\",\"attributes\":" +
            "{\"token_type\":\"Bearer\",\"expires_in\":\"3600\",\"access_token\":\"token-42\",\"refresh_token\":\"r\"}}}";

        public readonly GameServerStandIn Server = new GameServerStandIn();
        public readonly List<string> Log = new List<string>();

        public GameRun()
        {
            FrameDriver.Reset();
            FrameDriver.ContentRoot = FrameDriver.FindContentRoot();
            // A fresh process starts disconnected; the static status outlives the destroyed hub.
            NetworkFactory.StatusCode = StatusCode.Disconnect;
            GameManager.Settings = null;
            Application.logMessageReceived += OnLog;
            Server.Log = message => Log.Add("[GameServer] " + message);
            Server.Web("/dev/update.txt", "123456", 200, "text/plain");
            Server.Web("/servers", Servers);
            Server.Web("/players", Players);
            Server.Web("/announcement", "{\"title\":\"开服公告\",\"content\":\"欢迎\"}");
            Server.Web("/login", Login);
            Server.Web("/userwechat", "{\"data\":{\"type\":\"users\",\"id\":\"42\",\"attributes\":{\"username\":\"player1\",\"avatarUrl\":\"\",\"game_manager\":false}}}");
            Server.Web("/wechat/qr/ticket", "ticket-42", 200, "text/plain");
            Server.Web("/cgi-bin/showqrcode", "", 200, "image/jpeg");
            Server.Start();
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            Log.Add(condition);
        }

        /// <summary>Loads scene 0 and runs frames until the home scene has shown its screen.</summary>
        public void StartToHome()
        {
            SceneManager.LoadScene(0);
            Assert.True(FrameDriver.RunUntil(() => SceneManager.GetActiveScene().name == "HomeScene"
                && 视图_服务器列表.SelectedServer != null && Log.Contains("lastPlayer is 李逍遥"), 600), string.Join("\n", Log));
            FrameDriver.RunFrames(10);
        }

        /// <summary>Logs in through the account form, as the player types and taps.</summary>
        public void LogIn()
        {
            BindingUtility.SetValue(视图_用户登录.Instance, "Username", "player1");
            BindingUtility.SetValue(视图_用户登录.Instance, "Password", "secret");
            视图_用户登录.Instance.点击账号登录按钮();
            FrameDriver.RunFrames(5);
        }

        /// <summary>Starts and logs in on the home screen.</summary>
        public static GameRun LoggedIn()
        {
            var run = new GameRun();
            run.StartToHome();
            run.LogIn();
            return run;
        }

        /// <summary>Logs in and enters the game; returns once the level has loaded its interface.</summary>
        public static GameRun InLevel()
        {
            var run = LoggedIn();
            run.AnswerEnterGame();
            视图_主页默认界面.Instance.EnterGame();
            Assert.True(run.RunUntil(() => Components.IPL.Scripts.Level3_IPL.Instance != null && Components.IPL.Scripts.Level3_IPL.Instance.Ready));
            run.RunFrames(2);
            return run;
        }

        /// <summary>Enters the game, then pushes the hero and map 1 at (5, 4) as the server does after Level3EnterGame.</summary>
        public static GameRun InWorld()
        {
            var run = InLevel();
            var hero = new MmoClientItem { Id = ObjectId.Parse("65a1b2c3d4e5f60718293a4b"), Name = "李逍遥", Title = "少侠", ModelTypeId = 1 };
            run.Server.Push(ServerEvent.Sub(SubEventCode.MmoSetControllerId, new Dictionary<byte, object>
            {
                { 1, hero }, { 2, new MmoClientItem[0] }, { 3, (byte)1 }, { 4, new Vector(5, 4) }
            }));
            run.LoadWorld(1, new Vector(5, 4));
            Assert.True(run.RunUntil(() => HeroManager.Instance.ViewModel?.MyBinder != null), string.Join("\n", run.Log));
            return run;
        }

        /// <summary>Enters the world and shows Level3's view NAME, as the UI graph or a menu opens it.</summary>
        public static GameRun InWorldShowing(string name)
        {
            var run = InWorld();
            Doozy.Engine.UI.UIView.ShowView("Level3", name);
            run.RunFrames(3);
            return run;
        }

        /// <summary>
        /// Pushes MENU (player 林月如 of 逍遥派, number 10086, avatar_2, codes 254, 999, 255) as CODE and checks that Level3's
        /// view NAME shows the player with only the known codes 使用 and 删除, and that picking 删除 sends operation 255
        /// for PLAYER and hides the view. The three player menus (friend, guild member, team member) share it.
        /// </summary>
        public void PicksFromPlayerMenu(string name, SubEventCode code, Dictionary<byte, object> menu, ObjectId player)
        {
            var source = "视图_" + name;
            PushSub(code, menu);
            Assert.True(Visible("Level3", name));
            Assert.Equal(("10086", "林月如", "逍遥派", "avatar_2"), ((string)Get(source, "PlayerId"), (string)Get(source, "PlayerName"),
                (string)Get(source, "FactionName"), (string)Get(source, "Sprite")));
            Assert.Equal((2, "使用", "删除"), ((int)Get(source, "ItemList.Count"), (string)Get(source, "ItemList[0].Title"), (string)Get(source, "ItemList[1].Title")));

            Do(source, "ItemList[1].ClickCommand");
            Assert.Equal(player, LastSent("OperationEvent:255").Parameters[1]);
            Assert.False(Visible("Level3", name));
        }

        /// <summary>Pushes LoadWorld and runs frames until the client reports it arrived on the map.</summary>
        public void LoadWorld(byte mapId, Vector position)
        {
            var arrived = SentNames.Count(p => p == "OperationEvent:ArrivesLand");
            Server.Push(ServerEvent.Sub(SubEventCode.LoadWorld, new Dictionary<byte, object>
            {
                { ParameterCode.MapId, mapId }, { ParameterCode.Vector, position }
            }));
            Assert.True(RunUntil(() => SentNames.Count(p => p == "OperationEvent:ArrivesLand") > arrived), string.Join("\n", Log));
        }

        /// <summary>A fighter as the battle start and enter records carry it: model 1 (剑客), HP and MP of 100 and 50 at most.</summary>
        public static Dictionary<byte, object> Fighter(BattleCamp camp, BattleUnitOrder order, string name, int hp = 100, int mp = 50)
        {
            return new Dictionary<byte, object>
            {
                { 1, new BattleUnitId(camp, BattleRow.第一排, order) }, { 2, name }, { 3, 1 }, { 4, hp }, { 5, 100 },
                { 6, mp }, { 7, 50 }, { 15, new Dictionary<byte, byte>() }, { 16, (byte)1 }
            };
        }

        /// <summary>Pushes an EventCode.Fight event with its FightEventCode.</summary>
        public void PushFight(FightEventCode code, Dictionary<byte, object> parameters)
        {
            parameters[ParameterCode.FightEventCode] = (byte)code;
            Server.Push((byte)EventCode.Fight, parameters);
        }

        /// <summary>Starts a battle with the hero's camp as attacker and runs until the client asks for the video.</summary>
        public void StartBattle(params Dictionary<byte, object>[] fighters)
        {
            PushFight(FightEventCode.BattleStart, new Dictionary<byte, object> { { 3, (byte)BattleCamp.Attacker }, { 6, fighters } });
            Assert.True(RunUntil(() => SentNames.Contains("GetFightVideos")), string.Join("\n", Log));
        }

        /// <summary>A castle building as BuildingInfo carries it: id 1, level 2, status 3, seconds 4.</summary>
        public static Dictionary<byte, object> Building(int id, byte level, SLGWorkingStatus status, int seconds)
        {
            return new Dictionary<byte, object> { { 1, id }, { 2, level }, { 3, (byte)status }, { 4, seconds } };
        }

        /// <summary>One gain of that kind and value, as the equipment replies list them.</summary>
        public static IntItem[] Gains(byte id, int v)
        {
            return new[] { new IntItem { Id = id, V = v } };
        }

        /// <summary>Pushes a sub event and runs the frames that deliver it.</summary>
        public void PushSub(SubEventCode code, Dictionary<byte, object> data)
        {
            Server.Push(ServerEvent.Sub(code, data));
            RunFrames(3);
        }

        /// <summary>Runs the command at that path of a binding source, as a tap on its button does.</summary>
        public static void Do(string source, string path)
        {
            BindingUtility.GetCommand(BindingManager.Instance.GetSource(source), path).Execute();
        }

        /// <summary>Pushes a DbEvent on a table and runs the frames that deliver it.</summary>
        public void PushDb(TableTypeCode table, TableOperationCode operation, object data)
        {
            Server.Push((byte)EventCode.DbEvent, new Dictionary<byte, object> { { 0, (byte)table }, { 1, (byte)operation }, { 2, data } });
            RunFrames(2);
        }

        /// <summary>The parameters of the Nth operation of that name, once the server has it.</summary>
        public Dictionary<byte, object> Nth(string name, int n)
        {
            Assert.True(RunUntil(() => SentNames.Count(p => p == name) >= n, 50), name);
            return Server.Sent.Where(p => p.Name == name).ElementAt(n - 1).Parameters;
        }

        /// <summary>The last operation of that name the server recorded, once it has one.</summary>
        public SentOperation LastSent(string name)
        {
            Assert.True(System.Threading.SpinWait.SpinUntil(() => SentNames.Contains(name), 2000), name);
            return Server.Sent.Last(p => p.Name == name);
        }

        public void AnswerEnterGame(byte characterId = 1)
        {
            Server.OnOperation((byte)OperationCode.Auth, new Answer(ErrorCodes.OK));
            Server.OnOperation((byte)OperationCode.EnterGame, new Answer(ErrorCodes.OK, new Dictionary<byte, object>
            {
                { 1, ObjectId.Parse("65a1b2c3d4e5f60718293a4b") }, { 2, characterId }, { 3, "李逍遥" },
                { 4, 7 }, { 5, 1 }, { 6, false }
            }));
        }

        public static bool Visible(string category, string name)
        {
            return Doozy.Engine.UI.UIView.GetViews(category, name).Any(p => p.IsVisible);
        }

        /// <summary>Runs frames until the condition holds; a millisecond a frame lets the server's thread answer.</summary>
        public bool RunUntil(Func<bool> condition, int frames = 300)
        {
            return FrameDriver.RunUntil(() =>
            {
                System.Threading.Thread.Sleep(1);
                return condition();
            }, frames);
        }

        public void RunFrames(int n)
        {
            FrameDriver.RunFrames(n);
        }

        public IEnumerable<string> SentNames => Server.Sent.Select(p => p.Name);

        /// <summary>The server records an operation on its own thread, shortly after the client sent it.</summary>
        public List<string> WaitForSent(int count)
        {
            System.Threading.SpinWait.SpinUntil(() => Server.Sent.Count >= count, 2000);
            return SentNames.ToList();
        }

        public object Get(string source, string path)
        {
            return BindingUtility.GetValue(BindingManager.Instance.GetSource(source), path);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            NetworkFactory.Instance?.Disconnect();
            FrameDriver.RunFrames(1);
            Server.Dispose();
            FrameDriver.Reset();
        }
    }
}
