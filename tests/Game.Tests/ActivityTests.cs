/*
 * Drives the activity screens through a GameRun: server pushes go in with PushSub, commands are
 * fired by path with GameRun.Do or by tapping a component's Button, and the operations sent back
 * are read with LastSent and SentNames. PushList builds the list push and Row builds one activity
 * row, so each test states only the activity types, the score and the received milestone flags.
 * Popups are checked with GameRun.Visible after frames are run with RunFrames. Each test opens its
 * own GameRun in a using declaration, so the run is disposed when the test ends.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The activities list and its milestones, the activity detail popups, the activity buttons and the unlocked-activity popup.</summary>
    public class ActivityTests
    {
        /// <summary>The list push (2700): rows of activity type 1, tags 2 and 3, availability 4, alert 5; score 2; milestones received 81-85.</summary>
        private static void PushList(GameRun run, byte score, Dictionary<byte, object>[] rows, params bool[] received)
        {
            var data = new Dictionary<byte, object> { { 1, rows }, { 2, score } };
            // Flags go to keys 81 onward in the order given, so PushList(run, 65, rows, true,
            // false) sets 81 to true and 82 to false and leaves the later milestones without a
            // flag.
            for (var i = 0; i < received.Length; i++)
            {
                data[(byte)(81 + i)] = received[i];
            }
            run.PushSub((SubEventCode)2700, data);
        }

        private static Dictionary<byte, object> Row(byte type)
        {
            // Every row carries tag 2 as 热 and availability 4 as true, so only the type varies; in
            // these tests type 1 shows as 通天塔, type 2 as 个人联赛 and type 3 as 帮派攻城战.
            return new Dictionary<byte, object> { { 1, type }, { 2, "热" }, { 4, true } };
        }

        private static void Tap<T>() where T : Component
        {
            // FindObjectOfType picks one instance of T, and the click runs its Button's
            // scene-wired calls and then its listeners, so T must sit on an object that also has a
            // Button.
            Object.FindObjectOfType<T>().GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void TheActivityListAsksForActivitiesSortsThemByOrderAndSendsEntryAndMilestoneClaims()
        {
            using var run = GameRun.InWorldShowing("活动");
            // The list query is looked up right after the view opens, before any push has arrived.
            run.LastSent("OperationEvent:查询活动列表");
            PushList(run, 65, new[] { Row(1), Row(2) }, true, false);
            Assert.Equal(new[] { "通天塔", "个人联赛" }, 视图_活动.Instance.ItemList.Select(p => p.Name));
            // Progress is score over 150, so 65 gives 65 / 150f, about 0.433; the tag and the
            // availability come from Row.
            Assert.Equal((65, 65 / 150f, "热", true), ((int)run.Get("视图_活动", "ActivityScore"), (float)run.Get("视图_活动", "ActivityProgress"),
                (string)run.Get("视图_活动", "ItemList[0].Tag1"), (bool)run.Get("视图_活动", "ItemList[0].Available")));
            // Milestone 1 is flagged received, milestone 2 is reached but unclaimed, and milestone
            // 3 is still out of reach at 65.
            Assert.Equal((视图_活动.AwardCode.已领取, 视图_活动.AwardCode.可领取, 视图_活动.AwardCode.未满足),
                (视图_活动.Instance.Reward1Status, 视图_活动.Instance.Reward2Status, 视图_活动.Instance.Reward3Status));

            GameRun.Do("视图_活动", "ItemList[1].ClickCommand");
            // Entering the second row sends 1 as parameter 1, and claiming the second milestone
            // sends its number, 2.
            Assert.Equal((byte)1, run.LastSent("OperationEvent:进入活动").Parameters[1]);
            GameRun.Do("视图_活动", "Reward2Click");
            Assert.Equal((byte)2, run.LastSent("OperationEvent:领取活动积分奖励").Parameters[1]);
        }

        [Fact]
        public void MilestonesBecomeClaimableAtTheirScoresAndANewListReplacesRowsAndResetsThem()
        {
            using var run = GameRun.InWorldShowing("活动");
            PushList(run, 150, new[] { Row(3), Row(1), Row(2) });
            var view = 视图_活动.Instance;
            // At 150 the progress is full (150 / 150), and with no received flags every one of the
            // five milestones is claimable.
            Assert.All(new[] { view.Reward1Status, view.Reward2Status, view.Reward3Status, view.Reward4Status, view.Reward5Status },
                p => Assert.Equal(视图_活动.AwardCode.可领取, p));
            Assert.Equal(1f, view.ActivityProgress);

            // The new push replaces the three rows with one and lowers the score to 60 with
            // milestone 1 received; milestones 3 and 5 fall back to unmet while milestone 2 stays
            // claimable.
            PushList(run, 60, new[] { Row(3) }, true);
            Assert.Equal(("帮派攻城战", 1), (view.ItemList[0].Name, view.ItemList.Count));
            Assert.Equal((视图_活动.AwardCode.已领取, 视图_活动.AwardCode.可领取, 视图_活动.AwardCode.未满足, 视图_活动.AwardCode.未满足),
                (view.Reward1Status, view.Reward2Status, view.Reward3Status, view.Reward5Status));
        }

        [Fact]
        public void AnActivitysDetailButtonShowsItsPopupWhoseUseSendsTheMenuCodeAndHides()
        {
            using var run = GameRun.InWorldShowing("活动");
            PushList(run, 0, new[] { Row(1), Row(2) });
            GameRun.Do("视图_活动", "ItemList[1].ShowDetailCommand");
            // Two frames are run before the popup's visibility is checked, and two more after the
            // use before its hide is checked.
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "活动详情"));
            Assert.Equal(("个人联赛", "与其他玩家一对一比拼积分。", "活动/个人联赛", "银币 金创药"), ((string)run.Get("视图_活动详情", "ItemName"),
                (string)run.Get("视图_活动详情", "ItemDesc"), (string)run.Get("视图_活动详情", "Sprite"), (string)run.Get("视图_活动详情", "PropList")));

            视图_活动详情.Instance.UseProp();
            var use = run.LastSent("道具操作").Parameters;
            // The use goes out with an empty ObjectId and the 使用 menu code.
            Assert.Equal((ObjectId.Empty, (byte)OperationMenuCode.使用), ((ObjectId)use[1], (byte)use[2]));
            run.RunFrames(2);
            Assert.False(GameRun.Visible("Level3", "活动详情"));
        }

        [Fact]
        public void TheDetailModelShowsTheActivityOfTheGivenId()
        {
            using var run = GameRun.InWorld();
            // Id 3 is read back through the detail model's own properties, not through the list
            // view.
            ActivityDetailViewModel.Instance.ShowActivityDetail(3);
            run.RunFrames(2);
            Assert.True(GameRun.Visible("Level3", "活动详情"));
            Assert.Equal(("帮派攻城战", "帮派合力攻打城池。", "活动/帮派攻城战"), ((string)run.Get("ActivityDetailViewModel", "ActivityName"),
                (string)run.Get("ActivityDetailViewModel", "ActivityDesc"), (string)run.Get("ActivityDetailViewModel", "Sprite")));
        }

        [Fact]
        public void TheOpenButtonSendsActivityOpenForItsNamedActivity()
        {
            using var run = GameRun.InWorld();
            // With the activity name the scene gives the button, the open request carries 2.
            Tap<ActivityInvoker>();
            Assert.Equal((byte)2, run.LastSent("OperationEvent:活动打开").Parameters[1]);
        }

        [Fact]
        public void TheMenuButtonSendsItsCodeForItsNamedActivity()
        {
            using var run = GameRun.InWorld();
            Tap<ActivityOperationSender>();
            var menu = run.LastSent("OperationEvent:InvokeActivityMenu").Parameters;
            // The menu button sends its activity as 1 in parameter 1 and the 自动挑战 code in
            // parameter 2.
            Assert.Equal(((byte)1, (byte)ActivityPersonalLeagueMenu.自动挑战), ((byte)menu[1], (byte)menu[2]));
        }

        [Fact]
        public void UnknownActivitiesSendNothingAndTheDetailOnlyBubbles()
        {
            using var run = GameRun.InWorld();
            // Id 2 fills the detail model first; the unknown name 比武大会 then makes each button send
            // nothing and log 未找到活动 once per tap, two lines in all.
            ActivityDetailViewModel.Instance.ShowActivityDetail(2);
            Object.FindObjectOfType<ActivityInvoker>().ActivityName = "比武大会";
            Object.FindObjectOfType<ActivityOperationSender>().ActivityName = "比武大会";
            Tap<ActivityInvoker>();
            Tap<ActivityOperationSender>();
            // Id 9 is unknown, so it only posts the bubble 活动不存在 9 and leaves the name that id 2
            // set, 通天塔.
            ActivityDetailViewModel.Instance.ShowActivityDetail(9);
            Doozy.Engine.UI.UIView.ShowView("Level3", "活动");
            // Three frames are run after the list view is shown again, and its list query is then
            // looked up among the sent operations.
            run.RunFrames(3);
            run.LastSent("OperationEvent:查询活动列表");
            Assert.DoesNotContain(run.SentNames, p => p == "OperationEvent:活动打开" || p == "OperationEvent:InvokeActivityMenu");
            Assert.Equal(2, run.Log.Count(p => p.StartsWith("未找到活动:比武大会")));
            Assert.Equal(("活动不存在 9", "通天塔"), (视图_冒泡消息.Instance.ItemViewModel.Last().Content, ActivityDetailViewModel.Instance.ActivityName));
        }

        [Fact]
        public void AnUnlockedActivitiesPushShowsTheKnownOnes()
        {
            using var run = GameRun.InWorld();
            // Ids 3, 9 and 1 arrive; 9 is unknown and skipped, and the other two keep their order,
            // each with a sprite under 活动/.
            run.PushSub(SubEventCode.提示_获得活动, new Dictionary<byte, object> { { 1, new byte[] { 3, 9, 1 } } });
            Assert.True(GameRun.Visible("Level3", "获得活动提示"));
            Assert.Equal(new[] { ("帮派攻城战", "活动/帮派攻城战"), ("个人联赛", "活动/个人联赛") },
                视图_获得活动提示.Instance.ViewModelList.Select(p => (p.ActivityName, p.Sprite)));
        }
    }
}
