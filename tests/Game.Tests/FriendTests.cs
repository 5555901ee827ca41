/*
 * Drives the game client through the friend screens: the list and private chat, unread markers,
 * the friend menu, recommendations, search, the add-friend panel and the request inbox. Each test
 * enters the world through GameRun, often with a Level3 view shown. It pushes server sub events
 * built as byte-keyed dictionaries, reads bound values by path or through the views' singleton
 * instances, and runs commands. Requests the client sends are checked by name and parameters once
 * the server has recorded them. A is the online friend, and B is both the offline friend and the
 * player found, recommended or asking to be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using Hope.Common.Code;
using MongoDB.Bson;
using Peppermint.DataBinding;
using Xunit;

namespace Game.Tests
{
    /// <summary>The friends panel and private chat, the friend menu, recommendations, search, the add-friend panel and the request inbox.</summary>
    public class FriendTests
    {
        private static readonly ObjectId A = ObjectId.Parse("65a1b2c3d4e5f60718290001");
        private static readonly ObjectId B = ObjectId.Parse("65a1b2c3d4e5f60718290002");

        /// <summary>A friend list row: 林月如 (侠女, online) for A, 赵灵儿 (术士, offline) for B.</summary>
        private static void PushFriends(GameRun run)
        {
            // Rows carry the id at 2, model at 3, name at 4, level at 5 and online status at 8;
            // B's status 0 counts as offline, which gives one online friend of two.
            run.PushSub(SubEventCode.好友_好友列表, new Dictionary<byte, object> { { 1, new[]
            {
                new Dictionary<byte, object> { { 2, A }, { 3, (byte)2 }, { 4, "林月如" }, { 5, 20 }, { 8, (byte)PlayerOnlineStatus.在线 } },
                new Dictionary<byte, object> { { 2, B }, { 3, (byte)3 }, { 4, "赵灵儿" }, { 5, 18 }, { 8, (byte)0 } },
            } } });
        }

        private static Dictionary<byte, object> Line(string content, byte type)
        {
            // Content is at 3, line type at 4 and time at 5; a type 0 line is shown under the
            // hero's own name.
            return new Dictionary<byte, object> { { 3, content }, { 4, type }, { 5, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) } };
        }

        /// <summary>A search, recommendation (keys 1-4) or request row (keys 0, 3-5) for 阿奴 (灵女).</summary>
        private static Dictionary<byte, object> Found(bool request = false)
        {
            // Requests use a different key layout, with the id at 0 and model 1, so the same
            // player B reads as 剑客 in the inbox and as 灵女, model 4, elsewhere.
            return request
                ? new Dictionary<byte, object> { { 0, B }, { 3, (byte)1 }, { 4, "酒剑仙" }, { 5, 40 } }
                : new Dictionary<byte, object> { { 1, B }, { 2, (byte)4 }, { 3, "阿奴" }, { 4, 15 } };
        }

        [Fact]
        public void TheFriendListCountsOnlineFriendsLoadsAChatOnceAndSendsTheTypedText()
        {
            using var run = GameRun.InWorldShowing("好友");
            Assert.Contains("OperationEvent:好友_好友列表", run.SentNames);
            PushFriends(run);
            // The sprite name is built from the model byte, so B's model 3 gives avatar_3.
            Assert.Equal((2, 1, "avatar_3"), ((int)run.Get("视图_好友", "TotalFriends"), (int)run.Get("视图_好友", "OnlineFriends"), (string)run.Get("视图_好友", "ViewModelList[1].Sprite")));

            GameRun.Do("视图_好友", "ViewModelList[0].ClickCommand");
            // Choosing a friend asks for that friend's chat history by id.
            Assert.Equal(A, run.LastSent("OperationEvent:好友_聊天记录").Parameters[1]);
            run.PushSub(SubEventCode.好友_聊天记录, new Dictionary<byte, object> { { 1, A }, { 2, new[] { Line("你好", 0) } } });
            // The reply carries the friend id at 1 and the lines at 2, and fills the active chat.
            Assert.Equal(("你好", "李逍遥"), ((string)run.Get("ActiveChatViewModel", "ChatList[0].Content"), (string)run.Get("ActiveChatViewModel", "ChatList[0].Name")));

            GameRun.Do("视图_好友", "ViewModelList[0].ClickCommand");
            // The text is set through the binding path to the input field, as typing would.
            BindingUtility.SetValue(视图_好友.Instance, "inputField.text", "在吗");
            视图_好友.Instance.发送消息();
            var send = run.LastSent("OperationEvent:好友_发消息").Parameters;
            Assert.Equal((A, "在吗"), ((ObjectId)send[1], (string)send[2]));
            // Clicking the same friend again sent no second history request, so a loaded chat is
            // kept.
            Assert.Single(run.SentNames, "OperationEvent:好友_聊天记录");
        }

        [Fact]
        public void UnreadMessagesAndNewRequestsRaiseTheRedDotAndOpeningTheChatClearsIt()
        {
            using var run = GameRun.InWorldShowing("好友");
            PushFriends(run);
            GameRun.Do("视图_好友", "ViewModelList[0].ClickCommand");
            // A line in the open chat while the panel shows stays read; one from B does not.
            run.PushSub(SubEventCode.好友_私聊消息通知, new Dictionary<byte, object> { { 1, A }, { 2, Line("在", 1) } });
            Assert.False((bool)run.Get("视图_好友", "HasNew"));
            run.PushSub(SubEventCode.好友_私聊消息通知, new Dictionary<byte, object> { { 1, B }, { 2, Line("来了", 1) } });
            // B's line marks B's row unread and raises the panel's dot; opening B's chat below
            // clears it again.
            Assert.Equal((true, true), ((bool)run.Get("视图_好友", "ViewModelList[1].HasUnread"), (bool)run.Get("视图_好友", "HasNew")));
            GameRun.Do("视图_好友", "ViewModelList[1].ClickCommand");
            Assert.False((bool)run.Get("视图_好友", "HasNew"));

            // A friend request raises the same HasNew flag.
            run.PushSub(SubEventCode.CM_AddFriendResult, Found(true));
            Assert.True((bool)run.Get("视图_好友", "HasNew"));
        }

        [Fact]
        public void OnlyListedFriendsChangeAndSendingNeedsTextAndAChosenFriend()
        {
            using var run = GameRun.InWorldShowing("好友");
            PushFriends(run);
            // A status change for an id not in the list is ignored, and the list keeps two rows,
            // while B's change turns B online.
            run.PushSub(SubEventCode.好友_上线, new Dictionary<byte, object> { { 1, ObjectId.GenerateNewId() }, { 2, (byte)PlayerOnlineStatus.在线 } });
            run.PushSub(SubEventCode.好友_上线, new Dictionary<byte, object> { { 1, B }, { 2, (byte)PlayerOnlineStatus.在线 } });
            Assert.Equal(2, 视图_好友.Instance.ViewModelList.Count);
            Assert.Equal(PlayerOnlineStatus.在线, 视图_好友.Instance.ViewModelList[1].OnlineStatus);
            run.PushSub(SubEventCode.好友_删除好友, new Dictionary<byte, object> { { 1, A } });
            Assert.Equal("赵灵儿", 视图_好友.Instance.ViewModelList.Single().Name);

            // With empty text, the send stops at the empty-message bubble. With text but no friend
            // chosen, since nothing was clicked here, it stops at the choose-a-friend bubble, and
            // neither attempt reaches the server.
            视图_好友.Instance.发送消息();
            视图_好友.Instance.inputField.text = "在吗";
            视图_好友.Instance.发送消息();
            Assert.Equal(new[] { "不能发送空消息", "请选择聊天对象" }, 视图_冒泡消息.Instance.ItemViewModel.Select(p => p.Content).TakeLast(2));
            Assert.DoesNotContain("OperationEvent:好友_发消息", run.SentNames);
        }

        [Fact]
        public void TheFriendMenuShowsTheServersProfileSkipsUnknownCodesAndSendsThePickedOneForTheFriend()
        {
            using var run = GameRun.InWorld();
            // This is the same menu check as for guild members, keyed here by ParameterCode names;
            // 999 must be dropped and picking 255 sent for A.
            run.PicksFromPlayerMenu("好友详情", SubEventCode.CM_FriendMenu, new Dictionary<byte, object>
            {
                { ParameterCode.Id, A }, { ParameterCode.Id2, 10086 }, { ParameterCode.Kind, (byte)2 }, { ParameterCode.Name, "林月如" },
                { ParameterCode.Name2, "逍遥派" }, { ParameterCode.List, new short[] { 254, 999, 255 } }
            }, A);
        }

        [Fact]
        public void RecommendationsListTheServersPlayersAndAskToAddThePickedOne()
        {
            using var run = GameRun.InWorldShowing("好友_推荐");
            Assert.Contains("OperationEvent:好友_备选推荐", run.SentNames);
            run.PushSub(SubEventCode.好友_推荐, new Dictionary<byte, object> { { 1, new[] { Found() } } });
            GameRun.Do("视图_好友_推荐", "ViewModelList[0].ClickCommand");
            // The picked row's model 4 gives both the model name and the avatar_4 sprite.
            Assert.Equal(("阿奴", "灵女", "avatar_4"), ((string)run.Get("视图_好友_推荐", "SelectedName"), (string)run.Get("视图_好友_推荐", "ModelName"), (string)run.Get("视图_好友_推荐", "SelectedSprite")));
            视图_好友_推荐.Instance.申请添加好友();
            // Applying from recommendations uses a different operation from the search panel's add
            // below.
            Assert.Equal(B, run.LastSent("OperationEvent:好友_申请添加").Parameters[1]);
        }

        [Fact]
        public void ASearchSendsTheTypedNameListsThePlayersFoundAndAddsThePickedOne()
        {
            using var run = GameRun.InWorldShowing("好友_搜索玩家");
            视图_好友_搜索玩家.Instance.searchString.text = "阿奴";
            视图_好友_搜索玩家.Instance.搜索();
            // The typed name goes as parameter 1.
            Assert.Equal("阿奴", run.LastSent("OperationEvent:CM_SearchFriend").Parameters[1]);
            run.PushSub(SubEventCode.CM_AddFriendFinded, new Dictionary<byte, object> { { 1, new[] { Found() } } });
            GameRun.Do("视图_好友_搜索玩家", "ViewModelList[0].ClickCommand");
            Assert.Equal(("阿奴", "灵女"), ((string)run.Get("视图_好友_搜索玩家", "SelectedName"), (string)run.Get("视图_好友_搜索玩家", "ModelName")));
            视图_好友_搜索玩家.Instance.申请添加好友();
            Assert.Equal(B, run.LastSent("OperationEvent:添加好友").Parameters[1]);
        }

        [Fact]
        public void TheAddFriendPanelShowsTheSearchedPlayerAndAddsItOnConfirm()
        {
            using var run = GameRun.InWorldShowing("好友_搜索玩家");
            run.PushSub(SubEventCode.CM_AddFriendFinded, new Dictionary<byte, object> { { 1, new[] { Found() } } });
            GameRun.Do("视图_好友_搜索玩家", "ViewModelList[0].ClickCommand");
            // The add panel takes the player selected in the search list, so a row is clicked
            // first.
            视图_好友_搜索玩家.Instance.ShowAddFriend();
            Assert.True(GameRun.Visible("Level3", "好友_添加好友"));
            Assert.Equal(("阿奴", 15, "avatar_4"), ((string)run.Get("FriendAddViewModel", "PlayerName"), (int)run.Get("FriendAddViewModel", "Level"), (string)run.Get("FriendAddViewModel", "Sprite")));
            视图_好友_添加好友.Instance.Add();
            Assert.Equal(B, run.LastSent("OperationEvent:添加好友").Parameters[1]);
            // Add sends the id, then hides the panel.
            Assert.False(GameRun.Visible("Level3", "好友_添加好友"));
        }

        [Fact]
        public void TheInboxClearsTheBadgeListsRequestsAndDropsTheOneAccepted()
        {
            using var run = GameRun.InWorld();
            // This request arrives while the inbox is closed and sets the badge that the inbox
            // clears when opened.
            run.PushSub(SubEventCode.CM_AddFriendResult, Found(true));
            UIView.ShowView("Level3", "好友_申请列表");
            run.RunFrames(3);
            // Three frames after showing, the inbox has cleared the friends panel's candidate
            // badge and asked for the request list.
            Assert.False(视图_好友.Instance.HasNewCandidate);
            Assert.Contains("OperationEvent:CM_AddFriendList", run.SentNames);
            run.PushSub(SubEventCode.CM_AddFriendList, new Dictionary<byte, object> { { 1, new[] { Found(true) } } });
            GameRun.Do("视图_好友_申请列表", "ViewModelList[0].ClickCommand");
            Assert.Equal(("酒剑仙", "剑客"), ((string)run.Get("视图_好友_申请列表", "SelectedName"), (string)run.Get("视图_好友_申请列表", "ModelName")));
            视图_好友_申请列表.Instance.同意();
            var answer = run.LastSent("OperationEvent:处理好友申请").Parameters;
            // Agreeing sends the requester B with answer 1.
            Assert.Equal((B, (byte)1), ((ObjectId)answer[1], (byte)answer[2]));
            run.PushSub(SubEventCode.CM_ProcessFriendApplication, new Dictionary<byte, object> { { 1, B } });
            // The row goes once the server's reply names B.
            Assert.Empty(视图_好友_申请列表.Instance.ViewModelList);
        }
    }
}
