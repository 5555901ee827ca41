/*
 * Checks the chat views in a game run that starts in the world. Server sub-events fill the channel
 * lists, and calls or bound commands on the view singletons send operations that are read back
 * with LastSent or SentNames. A PushSub is checked straight after, so it is handled before it
 * returns. Lines queued with run.Server.Push, the preview bar, the recorded file and the banner
 * change only as frames run, so those tests wait with RunUntil or RunFrames.
 */
using System.Collections.Generic;
using System.Linq;
using Components.CommonUi.Scripts;
using GameServer;
using Hope.Common.Code;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The chat channels and preview bar, voice messages, the other-player menu and the broadcast screens.</summary>
    public class ChatTests
    {
        private static readonly ObjectId Sender = ObjectId.Parse("65a1b2c3d4e5f60718293a4c");

        /// <summary>
        /// Payload of one broadcast chat line: key 1 the sender id, 2 the name, 3 a byte that shows
        /// as the sprite (2 gives avatar_2 below) and 4 the text.
        /// </summary>
        private static Dictionary<byte, object> Line(string content)
        {
            return new Dictionary<byte, object> { { 1, Sender }, { 2, "张飞" }, { 3, (byte)2 }, { 4, content } };
        }

        [Fact]
        public void AWorldLineFillsItsChannelAndTheCombinedOneAndTheInputGoesToTheActiveChannel()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.广播世界, Line("大家好"));
            Assert.Equal(("大家好", "大家好", "avatar_2"), ((string)run.Get("视图_聊天频道", "世界消息列表[0].Content"),
                (string)run.Get("视图_聊天频道", "综合消息列表[0].Content"), (string)run.Get("视图_聊天频道", "世界消息列表[0].Sprite")));
            // Tapping the line's icon sends 共享位置 with the sender id from key 1, which is why
            // Sender is a fixed id.
            GameRun.Do("视图_聊天频道", "世界消息列表[0].ClickIconCommand");
            Assert.Equal(Sender, run.LastSent("OperationEvent:共享位置").Parameters[1]);

            // In a fresh world the active channel is 当前, so the typed text goes there, and the
            // field is emptied after sending.
            视图_聊天频道.Instance._InputField.text = "你好";
            视图_聊天频道.Instance.SendMessage();
            var sent = run.LastSent("OperationEvent:发送聊天").Parameters;
            Assert.Equal(((byte)ChatChannelTypeCode.当前, "你好", ""), ((byte)sent[1], (string)sent[2], 视图_聊天频道.Instance._InputField.text));
        }

        [Fact]
        public void AHiddenKindStaysOutOfTheCombinedListAListKeepsItsLast50AndEmptyTextIsNotSent()
        {
            using var run = GameRun.InWorld();
            视图_聊天频道.Instance.显示队伍频道 = false;
            // Pushes 第0句 to 第50句, one over the cap: keeping the last 50 drops 第0句, so index 0
            // holds 第1句 and the last is 第50句.
            for (var i = 0; i < 51; i++)
            {
                run.Server.Push(ServerEvent.Sub(SubEventCode.广播队伍, Line("第" + i + "句")));
            }
            Assert.True(run.RunUntil(() => 视图_聊天频道.Instance.队伍消息列表.Count == 50 && 视图_聊天频道.Instance.队伍消息列表.Last().Content == "第50句"));
            // The combined list stays at 0 because the team kind was hidden before any line
            // arrived.
            Assert.Equal(("第1句", 0), (视图_聊天频道.Instance.队伍消息列表[0].Content, 视图_聊天频道.Instance.综合消息列表.Count));

            // The input is still empty here, so the view only shows a bubble, and even after three
            // frames nothing is sent.
            视图_聊天频道.Instance.SendMessage();
            Assert.Equal("不能发送空消息", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            run.RunFrames(3);
            Assert.DoesNotContain("OperationEvent:发送聊天", run.SentNames);
        }

        [Fact]
        public void ThePreviewBarTakesOneLineEveryHalfSecondKeepsFiveAndAClickOpensThatChannel()
        {
            using var run = GameRun.InWorld();
            for (var i = 0; i < 6; i++)
            {
                run.Server.Push(ServerEvent.Sub(SubEventCode.广播系统, new Dictionary<byte, object> { { 1, "公告" + i } }));
            }
            // Right after all six notices land, the preview bar holds at most one line; fifteen
            // more frames add at most one more, the half-second pace at 30 frames a second.
            Assert.True(run.RunUntil(() => 视图_聊天频道.Instance.系统消息列表.Count == 6));
            Assert.True(视图_聊天面板.Instance.ViewModelList.Count <= 1);
            run.RunFrames(15);
            Assert.InRange(视图_聊天面板.Instance.ViewModelList.Count, 1, 2);
            Assert.True(run.RunUntil(() => 视图_聊天面板.Instance.ViewModelList.LastOrDefault()?.Content.EndsWith("公告5") == true));
            // Six lines through a bar that keeps five drop 公告0, so row 0 ends with 公告1.
            Assert.Equal((5, "         <color=#00FFF8FF></color> 公告1"), (视图_聊天面板.Instance.ViewModelList.Count, 视图_聊天面板.Instance.ViewModelList[0].Content));

            GameRun.Do("视图_聊天面板", "ViewModelList[0].ClickCommand");
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "聊天频道"));
            Assert.Equal(ChatChannelTypeCode.系统, 视图_聊天频道.Instance.ActiveChannel);
        }

        [Fact]
        public void TheMicRecordsTheTextComesBackOnThePollAndIsSentToThePickedChannel()
        {
            using var run = GameRun.InWorld();
            视图_聊天面板.Instance.按下话筒();
            Assert.True(GameRun.Visible("Level3", "语音消息") && 视图_语音消息.Instance.Recording);
            // Releasing does not set the file at once; its path ends in .silk only after a frame,
            // with the text still empty.
            视图_聊天面板.Instance.松开话筒();
            Assert.Null(视图_语音消息.Instance.FilePath);
            run.RunFrames(1);
            Assert.EndsWith(".silk", 视图_语音消息.Instance.FilePath);
            Assert.Equal("", 视图_语音消息.Instance.Content);

            视图_语音消息.Instance.Content = "集合";
            // The channel picked on the voice view, 世界 here, decides where the text goes; it is
            // sent as 发送聊天消息_v100 with the channel byte and the text.
            视图_语音消息.Instance.OnClickChannelType("世界");
            视图_语音消息.Instance.发送录音();
            var sent = run.LastSent("OperationEvent:发送聊天消息_v100").Parameters;
            Assert.Equal(((byte)ChatChannelTypeCode.世界, "集合"), ((byte)sent[1], (string)sent[2]));
            Assert.False(GameRun.Visible("Level3", "语音消息"));
            Assert.Equal("发送成功", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
        }

        [Fact]
        public void PressingWhileRecordingFailsAndHidesThePanelAndSilenceIsNotSent()
        {
            using var run = GameRun.InWorld();
            视图_语音消息.Instance.OnClickChannelType("私聊");
            视图_聊天面板.Instance.按下话筒();
            视图_聊天面板.Instance.按下话筒();
            Assert.Equal("录制失败:流式正在录制中", 视图_冒泡消息.Instance.ItemViewModel.Last().Content);
            Assert.False(GameRun.Visible("Level3", "语音消息"));
            视图_聊天面板.Instance.松开话筒();
            run.RunFrames(1);
            // Content is still empty, so sending only shows a bubble and no message goes out in
            // the next three frames.
            视图_语音消息.Instance.发送录音();
            Assert.Equal(("不能发送空消息", ChatChannelTypeCode.小队), (视图_冒泡消息.Instance.ItemViewModel.Last().Content, 视图_语音消息.Instance.PageTab));
            run.RunFrames(3);
            Assert.DoesNotContain("OperationEvent:发送聊天消息_v100", run.SentNames);
        }

        [Fact]
        public void ThePlayerMenuListsTheKnownActionsAndSendsThePickedOneWithThePlayersId()
        {
            using var run = GameRun.InWorld();
            // Event 2500 opens the player menu. Key 6 lists the action codes 254, 7 and 255, but
            // only two get rows. The second row's click sends operation 255, so 7 is the one
            // without a row.
            run.PushSub((SubEventCode)2500, new Dictionary<byte, object>
            {
                { 1, Sender }, { 2, 1002 }, { 3, (byte)2 }, { 4, "张飞" }, { 5, "蜀" }, { 6, new short[] { 254, 7, 255 } }
            });
            Assert.True(GameRun.Visible("Level3", "玩家详情"));
            Assert.Equal(("avatar_2", "1002", "张飞", "蜀"), ((string)run.Get("视图_玩家详情", "Sprite"), (string)run.Get("视图_玩家详情", "PlayerId"),
                (string)run.Get("视图_玩家详情", "PlayerName"), (string)run.Get("视图_玩家详情", "FactionName")));
            Assert.Equal(new[] { "使用", "删除" }, 视图_玩家详情.Instance.ItemList.Select(p => p.Title));
            GameRun.Do("视图_玩家详情", "ItemList[1].ClickCommand");
            Assert.Equal(Sender, run.LastSent("OperationEvent:255").Parameters[1]);
            Assert.False(GameRun.Visible("Level3", "玩家详情"));
        }

        [Fact]
        public void TheBroadcastScreenSendsTheTypedText()
        {
            using var run = GameRun.InWorld();
            视图_铃铛发送界面.Instance.Content = "全服喜讯";
            视图_铃铛发送界面.Instance.点击确定发送();
            Assert.Equal("全服喜讯", run.LastSent("OperationEvent:千里传音").Parameters[1]);
        }

        [Fact]
        public void TheBannerShowsNameAndTextRestartsOnANewOneAndHidesAfterOnePass()
        {
            using var run = GameRun.InWorld();
            var banner = 视图_铃铛滚动界面.Instance;
            // After 30 frames, about one second, the banner is visible and has scrolled to between
            // 0.2 and 0.35 of its range.
            run.PushSub(SubEventCode.千里传音_显示消息, new Dictionary<byte, object> { { 1, "张飞" }, { 2, "全服喜讯" } });
            run.RunFrames(30);
            Assert.True(GameRun.Visible("Level3", "铃铛滚动界面"));
            Assert.InRange(banner.rect.horizontalNormalizedPosition, 0.2f, 0.35f);
            // A new message replaces the text with name, colon and text, and restarts the scroll
            // near 0.
            run.PushSub(SubEventCode.千里传音_显示消息, new Dictionary<byte, object> { { 1, "关羽" }, { 2, "过五关" } });
            Assert.Equal("关羽:过五关", banner.Text.text);
            Assert.InRange(banner.rect.horizontalNormalizedPosition, 0f, 0.1f);
            // 900 wide with 300 blank at each side and 2 s per blank: one pass takes 4 s (120 frames).
            run.RunFrames(110);
            Assert.True(GameRun.Visible("Level3", "铃铛滚动界面"));
            // The 110 frames keep it shown, and 15 more (125 in all) go past the 120-frame pass,
            // so it hides.
            run.RunFrames(15);
            Assert.False(GameRun.Visible("Level3", "铃铛滚动界面"));
        }
    }
}
