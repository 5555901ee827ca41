/*
 * The tests run the settings view, the admin panel and the title view through GameRun, each
 * sending a request, pushing a keyed reply and checking bound values. Mixer reads back what the
 * settings last wrote into AudioManager's mixer, so slider and switch effects can be checked as
 * volumes. AssertDisconnectedBy pushes an empty sub-event and waits for NetworkFactory to report
 * Disconnect. A and B are fixed title ids, shared by PushTitles and by the checks on sent
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    /// <summary>The system settings, the admin panel and the title screen.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// The two ids are fixed so that the ids in sent parameters can be compared with those in
        /// the pushed title list.
        /// </summary>
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718299101");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718299102");

        /// <summary>The volume the settings last gave the audio holder's mixer for that group.</summary>
        private static float Mixer(string name)
        {
            // The mixer keeps its values in a private m_Parameters dictionary, read here by
            // reflection. Indexing it throws KeyNotFoundException if that group was never set.
            var values = typeof(AudioMixer).GetField("m_Parameters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Instance.audioMixer);
            return ((Dictionary<string, float>)values)[name];
        }

        private static void AssertDisconnectedBy(GameRun run, SubEventCode code)
        {
            run.PushSub(code, new Dictionary<byte, object>());
            // The wait is bounded at 30 frames, so a missing disconnect fails the test instead of
            // hanging it.
            Assert.True(run.RunUntil(() => NetworkFactory.StatusCode == StatusCode.Disconnect, 30));
        }

        [Fact]
        public void TheSettingsUnlockTheMapRunTheServerClockSetTheMixerAndGoOfflineWhenTold()
        {
            using var run = GameRun.InWorldShowing("系统设置");
            // Showing the settings sends the map-unlock request before anything else is pushed.
            run.LastSent("OperationEvent:客户端解锁地图服务");
            // The prefab's range is -80..0 dB for both; the sliders start half way.
            Assert.Equal((-40f, -40f), (Mixer("音乐"), Mixer("音效")));

            run.PushSub(SubEventCode.系统_服务器时间, new Dictionary<byte, object> { { 1, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) } });
            // Within 40 frames, the clock shows one second past the pushed UTC time, so the server
            // time drives a running clock.
            Assert.True(run.RunUntil(() => (string)run.Get("视图_系统设置", "RemainString") == "2026年12月01日10:00:01", 40));

            // Setting the bound property through BindingUtility goes through the same path the
            // slider uses, which is what writes the mixer value.
            BindingUtility.SetValue(视图_系统设置.Instance, "MusicBar", -20f);
            Assert.Equal(-20f, Mixer("音乐"));
            AssertDisconnectedBy(run, SubEventCode.强制离线);
        }

        [Fact]
        public void SoundOffOrAtTheMinimumIsSilentAndTheSwitchOutlivesTheStuckFixReload()
        {
            using var run = GameRun.InWorldShowing("系统设置");
            var settings = 视图_系统设置.Instance;
            BindingUtility.SetValue(settings, "SoundBar", -80f);
            // The minimum slider value, -80, mutes the group at -100 instead of passing -80
            // through.
            Assert.Equal(-100f, Mixer("音效"));
            BindingUtility.SetValue(settings, "SoundBar", -30f);
            // Above the minimum, the slider value goes to the mixer as is.
            Assert.Equal(-30f, Mixer("音效"));
            GameRun.Do("视图_系统设置", "ClickSoundCommand");
            // Switching sound off mutes the group and stores 0 under SoundStatus in PlayerPrefs.
            Assert.Equal((-100f, 0), (Mixer("音效"), PlayerPrefs.GetInt("SoundStatus")));

            settings.解决卡机();
            run.LastSent("OperationEvent:解决卡机");
            // 解决卡机 rebuilds the view, so the test waits for a new instance whose slider is back at
            // -40.
            Assert.True(run.RunUntil(() => !ReferenceEquals(视图_系统设置.Instance, settings) && 视图_系统设置.Instance.SoundBar == -40f));
            // The slider resets, but the sound switch and the muted mixer survive the reload.
            Assert.Equal((false, -100f), (视图_系统设置.Instance.EnableSound, Mixer("音效")));
        }

        [Fact]
        public void TheAdminPanelShowsTheOnlineCountsListsKnownBotsActsOnTheChosenOneAndGoesOfflineWhenTold()
        {
            using var run = GameRun.InWorldShowing("管理员面板");
            // Showing the panel starts the online-count poll at once.
            run.LastSent("OperationEvent:管理员_获取在线人数");
            run.PushSub(SubEventCode.管理员_获取在线人数, new Dictionary<byte, object> { { 1, 120 }, { 2, 100 }, { 3, 20 } });
            var panel = 视图_管理员面板.Instance;
            // Keys 1, 2 and 3 of the reply map to the total, online and offline counts.
            Assert.Equal((120, 100, 20), (panel.TotalActor, panel.OnlineActor, panel.OfflineActor));

            panel.ClickPageTab("机器人");
            run.LastSent("OperationEvent:管理员_机器人列表");
            var bot = ObjectId.Parse("65a1b2c3d4e5f60718299003");
            // The middle row has key 2 = 99 and is left out of RobotList. Keys 4, 6 and 7 are
            // optional per row.
            run.PushSub(SubEventCode.管理员_机器人列表, new Dictionary<byte, object> { { 1, new object[] {
                new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() }, { 2, (byte)1 }, { 3, "机器人甲" }, { 4, 30 }, { 6, true } },
                new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() }, { 2, (byte)99 }, { 3, "无名" } },
                new Dictionary<byte, object> { { 1, bot }, { 2, (byte)2 }, { 3, "机器人乙" }, { 4, 12 }, { 7, 9001 } } } } });
            Assert.Equal(new[] { "机器人甲", "机器人乙" }, panel.RobotList.Select(p => p.PlayerName));
            // Sprite is built from key 2, so 1 gives avatar_1.
            Assert.Equal(("avatar_1", 30, true), (panel.RobotList[0].Sprite, panel.RobotList[0].Level, panel.RobotList[0].Online));

            GameRun.Do("视图_管理员面板", "RobotList[0].ClickCommand");
            GameRun.Do("视图_管理员面板", "RobotList[1].ClickCommand");
            // Clicking the second row deselects the first, so at most one bot is chosen.
            Assert.Equal(new[] { false, true }, panel.RobotList.Select(p => p.Selected));
            panel.机器人上线();
            // The command carries the chosen bot's ObjectId as parameter 1.
            Assert.Equal(bot, run.LastSent("OperationEvent:管理员_机器人上线").Parameters[1]);
            AssertDisconnectedBy(run, SubEventCode.强制下线);
        }

        [Fact]
        public void ThePollRepeatsEachSecondUntilHiddenBotActionsWaitForAChoiceAndOtherTabsAskForNothing()
        {
            using var run = GameRun.InWorldShowing("管理员面板");
            int Polls() => run.SentNames.Count(p => p == "OperationEvent:管理员_获取在线人数");
            // Frames alone do not fire the one-second poll, so a real-time SpinWait of up to two
            // seconds follows.
            run.RunFrames(64);
            // Three polls means the request sent on show plus repeats, one per second.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Polls() == 3, 2000));
            Doozy.Engine.UI.UIView.HideView("Level3", "管理员面板");
            // After hiding, 90 more frames must add no poll, which the count of 3 below confirms.
            run.RunFrames(90);

            var panel = 视图_管理员面板.Instance;
            // With no bot chosen, 机器人下线 sends nothing. The single 机器人 request below is the list
            // request.
            panel.机器人下线();
            panel.ClickPageTab("排行");
            // 排行 does not move PageTab off 首页.
            Assert.Equal(视图_管理员面板.AdminPageTab.首页, panel.PageTab);
            panel.ClickPageTab("机器人");
            run.LastSent("OperationEvent:管理员_机器人列表");
            Assert.Equal(3, Polls());
            Assert.Single(run.SentNames, p => p.Contains("机器人"));
        }

        private static void PushTitles(GameRun run)
        {
            // A starts active and B starts inactive, which the tests rely on for IsTitleActive and
            // the Active flags.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_称谓列表, new Dictionary<byte, object> { { 1, new object[] {
                new Dictionary<byte, object> { { 1, A }, { 2, "少侠" }, { 3, true } },
                new Dictionary<byte, object> { { 1, B }, { 2, "剑圣" }, { 3, false } } } } });
        }

        [Fact]
        public void TheTitlesOpenFromTheCharacterPanelAndLoadEquipAndRemoveTheChosenOne()
        {
            using var run = GameRun.InWorld();
            视图_角色.Instance.称谓();
            // Three frames let the title view open from the character view and send its list
            // request.
            run.RunFrames(3);
            run.LastSent("OperationEvent:OPERATION_CODE_角色_称谓列表");
            PushTitles(run);
            var titles = 视图_称谓.Instance;
            Assert.Equal(new[] { "少侠", "剑圣" }, titles.ViewModelList.Select(p => p.Title));

            GameRun.Do("视图_称谓", "ViewModelList[1].ClickCommand");
            // Clicking a title asks for its details with that title's id.
            Assert.Equal(B, run.LastSent("OperationEvent:OPERATION_CODE_角色_称谓详情").Parameters[1]);
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_称谓详情, new Dictionary<byte, object> { { 1, B }, { 2, "攻击+10" } });
            Assert.Equal("攻击+10", titles.Content);

            GameRun.Do("视图_称谓", "UpCommand");
            Assert.Equal(B, run.LastSent("OperationEvent:OPERATION_CODE_角色_装备称谓").Parameters[1]);
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_装备称谓, new Dictionary<byte, object> { { 1, B } });
            // The equip reply makes only the named title active, so A is switched off when B is
            // equipped.
            Assert.Equal((false, true, true), (titles.ViewModelList[0].Active, titles.ViewModelList[1].Active, titles.IsTitleActive));

            GameRun.Do("视图_称谓", "DownCommand");
            Assert.Equal(B, run.LastSent("OperationEvent:OPERATION_CODE_角色_卸下称谓").Parameters[1]);
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_卸下称谓, new Dictionary<byte, object> { { 1, B } });
            // The remove reply clears B, and with no active title IsTitleActive goes false.
            Assert.Equal((false, false), (titles.ViewModelList[1].Active, titles.IsTitleActive));
        }

        [Fact]
        public void TitleButtonsWaitForAChoiceATappedTitleShowsItsKnownTextAndAnUnknownEquipClearsAll()
        {
            using var run = GameRun.InWorldShowing("称谓");
            PushTitles(run);
            // With no title chosen yet, Up and Down send nothing, which the DoesNotContain check
            // below confirms.
            GameRun.Do("视图_称谓", "UpCommand");
            GameRun.Do("视图_称谓", "DownCommand");
            var titles = 视图_称谓.Instance;
            GameRun.Do("视图_称谓", "ViewModelList[0].ClickCommand");
            run.LastSent("OperationEvent:OPERATION_CODE_角色_称谓详情");
            Assert.DoesNotContain(run.SentNames, p => p.EndsWith("装备称谓") || p.EndsWith("卸下称谓"));
            // IsTitleActive follows the chosen title, and A was pushed as active.
            Assert.True(titles.IsTitleActive);
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_称谓详情, new Dictionary<byte, object> { { 1, A }, { 2, "名扬天下" } });
            GameRun.Do("视图_称谓", "ViewModelList[1].ClickCommand");
            // B has no detail text yet, so Content is null rather than A's text.
            Assert.Null(titles.Content);
            GameRun.Do("视图_称谓", "ViewModelList[0].ClickCommand");
            // Clicking A again shows its stored text without a new detail request being answered.
            Assert.Equal("名扬天下", titles.Content);

            // Equipping an id that is in neither row switches every row off.
            run.PushSub(SubEventCode.SUB_EVENT_CODE_角色_装备称谓, new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() } });
            Assert.Equal((false, false, false), (titles.ViewModelList[0].Active, titles.ViewModelList[1].Active, titles.IsTitleActive));
        }
    }
}
