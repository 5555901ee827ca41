/*
 * Checks the mailbox and the server-driven dialogs in a game run started in the world. The mail
 * tests share OpenAndRead, which shows the mailbox, answers its list request with two mails and
 * reads the unread one, so each later step starts from one read mail with known counters. The
 * dialog tests push an event, check the bound values the view shows, act on it and read the reply
 * with LastSent, then check that the view hides. The share test waits on two web requests in turn,
 * the second made with a ticket.
 */
using System.Collections.Generic;
using System.Linq;
using Components.CommonUi.Scripts;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using Xunit;

namespace Game.Tests
{
    /// <summary>The mailbox and the server's dialogs: confirm, quiz, story, share and bubble messages.</summary>
    public class DialogTests
    {
        private static readonly ObjectId Gift = ObjectId.Parse("65a1b2c3d4e5f60718290101");

        /// <summary>
        /// One mail row: key 0 the id, 2 the title, and keys 5 and 6 both take the read flag.
        /// </summary>
        private static Dictionary<byte, object> Mail(ObjectId id, string title, bool read)
        {
            return new Dictionary<byte, object> { { 0, id }, { 2, title }, { 5, read }, { 6, read } };
        }

        /// <summary>Opens the mailbox on two mails, one unread, and reads the unread one with the given attachments.</summary>
        private static 视图_邮件 OpenAndRead(GameRun run, params IntIntItem[] attachments)
        {
            Doozy.Engine.UI.UIView.ShowView("Level3", "邮件");
            run.LastSent("OperationEvent:邮件_邮件列表");
            // Key 2 is the total and key 3 the unread count; the first mail is the unread one, so
            // row 0 is the one read below.
            run.PushSub(SubEventCode.邮件_邮件列表, new Dictionary<byte, object>
            {
                { 1, new[] { Mail(Gift, "开服礼包", false), Mail(ObjectId.GenerateNewId(), "公告", true) } }, { 2, 2 }, { 3, 1 }
            });
            var mail = 视图_邮件.Instance;
            mail.ViewModelList[0].ClickCommand.Execute();
            Assert.Equal(Gift, run.LastSent("OperationEvent:邮件_读取邮件").Parameters[1]);
            // Key 3 carries the attachments passed in and key 4 is false here.
            run.PushSub(SubEventCode.邮件_读取邮件, new Dictionary<byte, object> { { 1, Gift }, { 2, "送你金创药" }, { 3, attachments }, { 4, false } });
            return mail;
        }

        [Fact]
        public void TheMailboxListsReadsClaimsAndDeletesMail()
        {
            using var run = GameRun.InWorld();
            var mail = OpenAndRead(run, new IntIntItem { Id = 3001, V = 5 });
            // The total stays 2 while unread drops from 1 to 0 once the unread mail is read.
            Assert.Equal(("开服礼包", "送你金创药", 2, 0), (mail.Title, mail.Content, mail.TotalAmount, mail.UnreadAmount));
            Assert.Equal(("道具/金创药", 5), (mail.PropList.Single().Sprite, mail.PropList[0].Amount));
            mail.PropList[0].ClickCommand.Execute();
            Assert.True(GameRun.Visible("Level3", "道具静态详情"));

            // Claiming sends the open mail's id, and the pushed reply with that id marks it
            // claimed.
            mail.ReceiveCommand.Execute();
            Assert.Equal(Gift, run.LastSent("OperationEvent:邮件_领取道具").Parameters[1]);
            run.PushSub(SubEventCode.邮件_领取道具, new Dictionary<byte, object> { { 1, Gift } });
            // The open detail and its attachments show the claim too, not only the row.
            Assert.Equal((true, true, true), (mail.ViewModelList[0].IsReceived, mail.IsReceived, mail.PropList[0].IsReceived));

            mail.DeleteCommand.Execute();
            Assert.Equal(Gift, run.LastSent("OperationEvent:邮件_删除邮件").Parameters[1]);
            run.PushSub(SubEventCode.邮件_删除邮件, new Dictionary<byte, object> { { 1, Gift } });
            // Deleting the open mail removes its row, drops the total to 1 and closes the detail.
            Assert.Equal(("公告", 1, false), (mail.ViewModelList.Single().Title, mail.TotalAmount, mail.ShowDetail));
        }

        [Fact]
        public void MailCountersMoveOncePerMailAndUnknownAttachmentsAreDropped()
        {
            using var run = GameRun.InWorld();
            var mail = OpenAndRead(run, new IntIntItem { Id = 9999, V = 1 });
            // Type 9999 is unknown, so the attachment is dropped and the mail shows none.
            Assert.False(mail.HasProp);
            // Reading the same mail again leaves the unread count alone.
            run.PushSub(SubEventCode.邮件_读取邮件, new Dictionary<byte, object> { { 1, Gift }, { 2, "x" }, { 3, new IntIntItem[0] }, { 4, true } });
            Assert.Equal(0, mail.UnreadAmount);

            // A hidden and shown again mailbox adds a pushed mail once.
            mail.gameObject.SetActive(false);
            mail.gameObject.SetActive(true);
            run.PushSub(SubEventCode.测试添加邮件, new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() }, { 2, "新邮件" } });
            // Two listed mails plus the pushed one make 3 rows and a total of 3. Unread goes from
            // 0 to 1, not 2, despite the reactivation.
            Assert.Equal((3, 3, 1), (mail.ViewModelList.Count, mail.TotalAmount, mail.UnreadAmount));
        }

        [Fact]
        public void TheConfirmDialogAsksAndSendsTheAnswer()
        {
            using var run = GameRun.InWorld();
            // Raw event codes go through Server.Push and arrive over frames, so the check waits
            // with RunUntil.
            run.Server.Push((byte)EventCode.ShowCheckPanel, new Dictionary<byte, object> { { 1, "确定退出帮派吗?" } });
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "确认框"), 10));
            Assert.Equal("确定退出帮派吗?", run.Get("视图_确认框", "Message"));

            视图_确认框.Instance.Refuse();
            Assert.Equal(false, run.LastSent("ConfirmPanelResponse").Parameters[1]);
            Assert.False(GameRun.Visible("Level3", "确认框"));
        }

        [Fact]
        public void TheQuizShowsTheGivenOptionsAndSendsThePickedFlag()
        {
            using var run = GameRun.InWorld();
            // Key 2 becomes the npc sprite (101 gives avatar_101). Keys 101 and 103 are the
            // offered options, and key 102 is absent, so only two flags show.
            run.PushSub(SubEventCode.On任务答题, new Dictionary<byte, object>
            {
                { 1, (byte)3 }, { 2, (short)101 }, { 3, "村长" }, { 4, "长安城在哪?" }, { 101, "关中" }, { 103, "江南" }
            });
            var quiz = 视图_答题界面.Instance;
            Assert.True(GameRun.Visible("Level3", "答题界面"));
            Assert.Equal(("村长", "avatar_101", "长安城在哪?"), (quiz.NpcName, quiz.NpcSprite, quiz.Question));
            Assert.Equal(new[] { QuestionFlag.Q101, QuestionFlag.Q103 }, quiz.ItemList.Select(p => p.Flag));

            quiz.ItemList[1].ClickCommand.Execute();
            var sent = run.LastSent("OperationEvent:任务答题").Parameters;
            // The reply carries key 1's byte 3 and the picked option's flag 103.
            Assert.Equal(((byte)3, (byte)103), (sent[1], sent[2]));
            Assert.False(GameRun.Visible("Level3", "答题界面"));
        }

        [Fact]
        public void TheStoryShowsItsLinesInTurnAndReportsTheEnd()
        {
            using var run = GameRun.InWorld();
            var lines = new[]
            {
                new Dictionary<byte, object> { { 1, "少侠留步" }, { 2, false } }, new Dictionary<byte, object> { { 1, "何事?" }, { 2, true } }
            };
            // Event 4100 starts a story with the lines under key 4, each with its text and a self
            // flag; the self side shows the hero's name and sprite.
            run.PushSub((SubEventCode)4100, new Dictionary<byte, object> { { 1, (byte)2 }, { 2, (short)101 }, { 3, "村长" }, { 4, lines }, { 5, (byte)7 } });
            var story = 视图_剧情对话.Instance;
            Assert.Equal(("李逍遥", "avatar_1", "村长", "avatar_101"), (story.SelfName, story.SelfSprite, story.TargetName, story.TargetSprite));
            Assert.Equal(("少侠留步", false), (story.Content, story.IsSelf));
            Assert.True(GameRun.Visible("Level3", "剧情对话"));

            story.NextCommand.Execute();
            Assert.Equal(("何事?", true), (story.Content, story.IsSelf));
            story.NextCommand.Execute();
            // Next on the last line ends the story and sends operation 3401 with the bytes from
            // keys 1 and 5.
            var sent = run.LastSent("OperationEvent:3401").Parameters;
            Assert.Equal(((byte)2, (byte)7), (sent[1], sent[2]));
            Assert.False(GameRun.Visible("Level3", "剧情对话"));
        }

        [Fact]
        public void TheShareScreenShowsTheQrCodeAndSharesACapture()
        {
            using var run = GameRun.InWorld();
            // The QR sprite arrives only after both web requests, so the check waits, printing the
            // run log on failure.
            Assert.True(run.RunUntil(() => 视图_分享界面.Instance?.QrImage2.sprite != null), string.Join("\n", run.Log));
            var share = 视图_分享界面.Instance;
            Assert.Same(share.QrImage1.sprite, share.QrImage2.sprite);
            Assert.Contains(run.Server.WebRequests, p => p.Url == "/wechat/qr/ticket?user_id=42");
            Assert.Contains(run.Server.WebRequests, p => p.Url == "/cgi-bin/showqrcode?ticket=ticket-42");

            // Short of stamina, the server opens the screen.
            run.Server.Push(ServerEvent.Sub(SubEventCode.提示体力不足));
            Assert.True(run.RunUntil(() => GameRun.Visible("Level3", "分享界面"), 10));
            Assert.Equal("42", share.RefCode);
            share.ShareWxCircleCommand.Execute();
            // Sharing captures the screen to y110share.jpg and logs the share with scene 1; the
            // capture flag is cleared afterwards.
            Assert.True(run.RunUntil(() => run.Log.Any(p => p.StartsWith("WeixinShareImage ") && p.Contains("y110share.jpg") && p.EndsWith("scene 1")), 10));
            Assert.False(share.Capturing);
        }

        [Fact]
        public void TheServerShowsABubbleMessage()
        {
            using var run = GameRun.InWorld();
            // A pop event shows its text as a bubble and brings up the bubble view.
            run.Server.Push((byte)EventCode.ShowPop, new Dictionary<byte, object> { { 1, "背包已满" } });
            Assert.True(run.RunUntil(() => 视图_冒泡消息.Instance.ItemViewModel.Any(p => p.Content == "背包已满"), 10));
            Assert.True(GameRun.Visible("Level3", "冒泡消息"));
        }
    }
}
