/*
 * Pushes server sub-events and table changes into a running world and checks the bound values they
 * produce. The cover the HUD bars and sprites, the currency, dock alerts, the task bar, the quest
 * tracker, the timed progress bar, the NPC menu and the 3D model preview. PushSub runs two frames
 * after each push, so handlers have run before anything is read. Values are read by source name
 * and path through run.Get, or through BindingUtility.GetCommand for commands inside lists. What
 * goes out is checked with run.LastSent.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world's HUD, dock, task bars, NPC menu and 3D preview, as the level loads them.</summary>
    public class WorldHudTests
    {
        /// <summary>
        /// Every sub-event push is followed by two frames, so the asserts that follow see the
        /// handled state.
        /// </summary>
        private static void PushSub(GameRun run, SubEventCode code, Dictionary<byte, object> data)
        {
            run.Server.Push(ServerEvent.Sub(code, data));
            run.RunFrames(2);
        }

        /// <summary>
        /// The maxima are fixed at 120 HP and 80 MP, so the HP bar is hp / 120: 30 gives 0.25 and
        /// 60 gives 0.5.
        /// </summary>
        private static CreatureAttribute Attribute(int hp, int mp)
        {
            return new CreatureAttribute { Hp = hp, HpMax = 120, Mp = mp, MpMax = 80 };
        }

        [Fact]
        public void TheHudShowsTheCharacterAndCompanionFromServerEvents()
        {
            using var run = GameRun.InWorld();
            // The returned operation is not used; the call only looks up the CharAttribute request
            // sent while entering the world.
            run.LastSent("OperationEvent:CharAttribute");

            PushSub(run, SubEventCode.CharAttribute, new Dictionary<byte, object>
            {
                { 1, 12 }, { 2, (byte)2 }, { 3, Attribute(30, 20) }, { 4, 250L }, { 5, 1000L }, { 6, (byte)CountryTypeCode.ShuGuo }
            });
            Assert.Equal(12, run.Get("视图_HUD", "PlayerLevel"));
            // The model byte 2 becomes sprite name "avatar_2", and the country code comes back as
            // its enum name.
            Assert.Equal("avatar_2", run.Get("视图_HUD", "PlayerSprite"));
            Assert.Equal(0.25f, run.Get("视图_HUD", "PlayerHpBar"));
            // The experience bar is 0.25, which matches 250 of 1000 from keys 4 and 5.
            Assert.Equal(0.25f, run.Get("视图_HUD", "PlayerExpBar"));
            Assert.Equal("ShuGuo", run.Get("视图_HUD", "CountryName"));

            // The simple property event sends whole percents and a model id.
            PushSub(run, SubEventCode.CharNotifySimpleProperty, new Dictionary<byte, object> { { 1, (short)3 }, { 2, (short)13 }, { 3, (byte)80 }, { 4, (byte)50 } });
            Assert.Equal(0.8f, run.Get("视图_HUD", "PlayerHpBar"));
            Assert.Equal("avatar_3", run.Get("视图_HUD", "PlayerSprite"));

            // A companion that leaves the fight clears its display.
            PushSub(run, SubEventCode.AnimalNotifySimpleProperty, new Dictionary<byte, object> { { 1, (short)101 }, { 2, (short)5 }, { 3, (byte)40 }, { 4, (byte)40 } });
            Assert.Equal(5, run.Get("视图_HUD", "AnimalLevel"));
            // A false under key 2 clears the companion to level 0 and an empty sprite name.
            PushSub(run, SubEventCode.AnimalActiveNotify, new Dictionary<byte, object> { { 2, false } });
            Assert.Equal(0, run.Get("视图_HUD", "AnimalLevel"));
            Assert.Equal("", run.Get("视图_HUD", "AnimalSprite"));
        }

        [Fact]
        public void ThePlayerHudFollowsThePlayerRowAndTheCurrencyItsEvent()
        {
            using var run = GameRun.InWorld();
            // A Player row update sets the player HUD's level and bar from the row; 60 of 120 HP
            // gives 0.5.
            run.PushDb(TableTypeCode.Player, TableOperationCode.Update, new Dictionary<byte, object> { { 1, 14 }, { 2, Attribute(60, 40) } });
            Assert.Equal(14, run.Get("PlayerHudViewModel", "Level"));
            Assert.Equal(0.5f, run.Get("PlayerHudViewModel", "HpBar"));
            Assert.Equal("avatar_1", run.Get("PlayerHudViewModel", "Sprite"));

            // GoldUpdated puts key 1 into Crystal and key 2 into Gold.
            run.Server.Push((byte)EventCode.GoldUpdated, new Dictionary<byte, object> { { 1, 7 }, { 2, 300 } });
            run.RunFrames(2);
            Assert.Equal(7, run.Get("CurrencyViewModel", "Crystal"));
            Assert.Equal(300, run.Get("CurrencyViewModel", "Gold"));
        }

        [Fact]
        public void TheDockLightsItsAlertsUntilTheyAreClicked()
        {
            using var run = GameRun.InWorld();
            // The dock menu is shown when the world opens. Each of the three pushes below lights
            // one alert flag.
            var dock = (视图_Dock)BindingManager.Instance.GetSource("视图_Dock");
            Assert.True(dock.ShowMenu);
            PushSub(run, SubEventCode.GangMemberApply, new Dictionary<byte, object>());
            PushSub(run, SubEventCode.TeamMemberApply, new Dictionary<byte, object>());
            PushSub(run, SubEventCode.FiliFreeGiftsNotification, new Dictionary<byte, object>());
            Assert.True(dock.FactionAlert && dock.NewTeamMemberAlert && dock.ShowFiliRedPoint);

            dock.FactionAlert_Onclick();
            // Each clear call turns off only its own flag, so the team-member alert, which nothing
            // clears, stays lit.
            dock.ClearRedPoint();
            dock.HideMenuCommand.Execute();
            Assert.False(dock.FactionAlert || dock.ShowFiliRedPoint || dock.ShowMenu);
            Assert.True(dock.NewTeamMemberAlert);
        }

        [Fact]
        public void TheTaskBarMirrorsItsTableAndAsksForARowOnClick()
        {
            using var run = GameRun.InWorld();
            // Rows are pushed with id 3 first and then id 1.
            var rows = new[] { 3, 1 }.Select(id => new Dictionary<byte, object> { { 0, id }, { 1, "任务" + id }, { 2, "内容" } });
            foreach (var row in rows)
            {
                run.PushDb(TableTypeCode.TaskBarEntity, TableOperationCode.Add, row);
            }
            // A second Add for id 3 replaces that row's content instead of adding a row, so the
            // count stays at 2.
            run.PushDb(TableTypeCode.TaskBarEntity, TableOperationCode.Add, new Dictionary<byte, object> { { 0, 3 }, { 1, "任务3" }, { 2, "新内容" } });
            Assert.Equal(2, run.Get("TaskBarViewModel", "ItemList.Count"));
            // The list is not in push order: 任务1 comes first, so ItemList[1] is the id-3 row.
            Assert.Equal("任务1", run.Get("TaskBarViewModel", "ItemList[0].Title"));
            Assert.Equal("新内容", run.Get("TaskBarViewModel", "ItemList[1].Content"));

            BindingUtility.GetCommand(BindingManager.Instance.GetSource("TaskBarViewModel"), "ItemList[1].ClickCommand").Execute();
            // Clicking the id-3 row sends ReloadTaskEntityList with that id as its first
            // parameter.
            Assert.Equal(3, run.LastSent("ReloadTaskEntityList").Parameters.Values.First());

            // A Delete carries just the row id, 1 here, and leaves one row.
            run.PushDb(TableTypeCode.TaskBarEntity, TableOperationCode.Delete, 1);
            Assert.Equal(1, run.Get("TaskBarViewModel", "ItemList.Count"));

            BindingUtility.GetCommand(BindingManager.Instance.GetSource("TaskBarViewModel"), "ToggleCommand").Execute();
            Assert.True(GameRun.Visible("Level3", "mini task panel"));
            // Toggling shows the mini task panel and changes the button's label.
            Assert.Equal("隐\n藏", run.Get("TaskBarViewModel", "ButtonName"));
        }

        [Fact]
        public void TheQuestTrackerAddsTracksAndDeletesRows()
        {
            using var run = GameRun.InWorld();
            PushSub(run, SubEventCode.任务栏新增, new Dictionary<byte, object> { { 1, (byte)5 }, { 2, (byte)1 }, { 3, "送信" }, { 4, "去城外" }, { 5, true } });
            PushSub(run, SubEventCode.任务栏新增, new Dictionary<byte, object> { { 1, (byte)6 }, { 2, (byte)1 }, { 3, "除害" }, { 4, "山贼" }, { 5, false } });
            // Rows are not kept in push order: the later 除害 shows first while nothing is tracked.
            Assert.Equal("除害", run.Get("视图_任务栏", "ItemList[0].Title"));

            // ItemList[1] is 送信 with id 5. Tracking it makes TrackingId 5, moves it to the top and
            // sends the tracking operation.
            BindingUtility.GetCommand(视图_任务栏.Instance, "ItemList[1].ClickCommand").Execute();
            Assert.Equal(5, 视图_任务栏.TrackingId);
            Assert.Equal("送信", run.Get("视图_任务栏", "ItemList[0].Title"));
            run.LastSent("OperationEvent:任务_追踪");

            // The delete event carries the same byte id as the add.
            PushSub(run, SubEventCode.任务栏删除, new Dictionary<byte, object> { { 1, (byte)5 } });
            Assert.Equal(1, run.Get("视图_任务栏", "ItemList.Count"));
        }

        [Fact]
        public void TheTaskProgressBarReportsSuccessWhenItsTimeRunsOutAndFailureWhenStopped()
        {
            using var run = GameRun.InWorld();
            PushSub(run, SubEventCode.任务进度条_开始, new Dictionary<byte, object> { { 1, (byte)1 }, { 2, "采集" } });
            Assert.True(GameRun.Visible("Level3", "任务进度条"));
            Assert.Equal("采集", run.Get("视图_任务进度条", "TaskName"));
            // With value 1 under key 1, the bar is left to run out on its own; it must report
            // success and then hide.
            Assert.True(run.RunUntil(() => run.SentNames.Contains("OperationEvent:任务进度条_成功")));
            Assert.False(GameRun.Visible("Level3", "任务进度条"));

            PushSub(run, SubEventCode.任务进度条_开始, new Dictionary<byte, object> { { 1, (byte)5 }, { 2, "采集" } });
            // Stopping before the bar runs out must report failure instead.
            视图_任务进度条.Instance.StopTask();
            Assert.True(run.RunUntil(() => run.SentNames.Contains("OperationEvent:任务进度条_失败")));
        }

        [Fact]
        public void TheNpcMenuOpensWithItsOptionsAndSendsTheChosenOne()
        {
            using var run = GameRun.InWorld();
            // Each option row is a title under key 0 and two numbers under keys 1 and 2.
            var options = new[] { ("买药", 3, 1), ("闲聊", 0, 2) }
                .Select(p => new Dictionary<byte, object> { { 0, p.Item1 }, { 1, p.Item2 }, { 2, p.Item3 } }).ToArray();
            // Key 1, a short 101, sets the NPC's sprite to "avatar_101"; key 10 holds the option
            // rows.
            run.Server.Push((byte)EventCode.OpenUI, new Dictionary<byte, object> { { 1, (short)101 }, { 2, "村长" }, { 3, "少侠好" }, { 10, options } });
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "NPC交互面板"));
            Assert.Equal("avatar_101", run.Get("视图_NPC交互面板", "Sprite"));
            Assert.Equal("闲聊", run.Get("视图_NPC交互面板", "ItemList[1].Title"));

            // Choosing the first option closes the panel and sends that option's two numbers.
            BindingUtility.GetCommand(视图_NPC交互面板.Instance, "ItemList[0].ClickCommand").Execute();
            Assert.False(GameRun.Visible("Level3", "NPC交互面板"));
            var sent = run.LastSent("OperationEvent:ClickNpcMenuItem").Parameters;
            // Key 255 is left out of the comparison, so only the option's numbers, 3 and 1, are
            // checked in order.
            Assert.Equal("3 1", string.Join(" ", sent.Where(p => p.Key != 255).Select(p => p.Value)));
        }

        /// <summary>
        /// A minimal bindable source whose Model property is the path the RawImageBinder below
        /// binds to.
        /// </summary>
        private class Preview : BindableObject
        {
            public ModelObject Model { get; set; }
        }

        [Fact]
        public void ARawImageBinderShowsItsModelOnTheThreeDStage()
        {
            using var run = GameRun.InWorld();
            var holder = new GameObject("头像", typeof(RectTransform));
            // The model with id 2 is expected to be the one named 侠女.
            holder.AddComponent<DataContext>().Source = new Preview { Model = MetaTable<ModelObject>.ItemList.First(p => p.Id == 2) };
            holder.AddComponent<RawImageBinder>().path = "Model";
            // The binder asks the 3D stage for a preview; the test waits until that preview's
            // model object has been built.
            Assert.True(run.RunUntil(() => 视图_3D模型.Instance.ViewModelList.FirstOrDefault()?.ModelGameObject != null));
            var preview = 视图_3D模型.Instance.ViewModelList.Single();
            Assert.Equal("侠女", preview.Meta.Name);
            Assert.True(preview.Camera.gameObject.activeSelf);
            // The preview's camera is active and its model object carries a CharacterModel.
            Assert.NotNull(preview.ModelGameObject.GetComponent<CharacterModel>());

            // Destroying the binder's holder must remove its preview from the stage within one
            // frame.
            Object.Destroy(holder);
            run.RunFrames(1);
            Assert.Empty(视图_3D模型.Instance.ViewModelList);
        }
    }
}
