/*
 * Exercises the hero catalogue, the recruitment, the new-hero popup and the camp-bonus view
 * through GameRun, pushing server sub-events and checking bound values and sent operations.
 * PushInfo feeds the recruitment its info and waits until RemainCount is 8 and IsShowing is false.
 * Later draws depend on that wait, because a draw made before it is expected to send nothing. The
 * popup test checks the queue order, and the camp test checks how a reply's bonus rows land on
 * each faction's list.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hero catalogue, the recruitment, the new-hero popup and the camp bonus.</summary>
    public class HeroRecruitTests
    {
        /// <summary>
        /// Builds the recruitment info: country 乱 under key 1, prop amount 5 under key 3, the
        /// countdown seconds under key 4 and the remaining count 8 under key 6. Keys 2 and 5 are
        /// not checked directly.
        /// </summary>
        private static Dictionary<byte, object> RecruitInfo(short seconds)
        {
            return new Dictionary<byte, object>
            {
                { 1, CountryTypeCode.乱 }, { 2, false }, { 3, 5 }, { 4, seconds }, { 5, 100 }, { 6, (byte)8 }
            };
        }

        /// <summary>Pushes the recruitment's info and runs until it has cleared the busy flag.</summary>
        private static void PushInfo(GameRun run, short seconds)
        {
            // Pushes through the server object directly and then runs frames until the view has
            // handled it.
            run.Server.Push(ServerEvent.Sub(SubEventCode.animal_招募_基本信息, RecruitInfo(seconds)));
            // A draw sent while IsShowing is still true is expected to be dropped.
            Assert.True(run.RunUntil(() => 视图_武将招募.Instance.RemainCount == 8 && !视图_武将招募.Instance.IsShowing));
        }

        /// <summary>
        /// Builds a bonus row with the hero id under key 1, the star under 2 and the amount under
        /// 3. Id 2 lands on 曹操 and id 3 on 刘备.
        /// </summary>
        private static Dictionary<byte, object> Bonus(byte id, byte star, int amount)
        {
            return new Dictionary<byte, object> { { 1, id }, { 2, star }, { 3, amount } };
        }

        [Fact]
        public void TheCatalogueOpensOnWeiAndListsAStarsSpellsOpeningTheirCard()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "武将图鉴");
            run.RunFrames(2);
            // The catalogue opens on the WeiGuo tab with 曹操 selected.
            Assert.Equal(CountryTypeCode.WeiGuo, run.Get("视图_武将图鉴", "PageTab"));
            Assert.Equal("曹操", run.Get("SelectedSampleAnimal", "AnimalName"));
            // The range is shown as sent, and its low end 12500 reads as 1.25.
            Assert.Equal(("12500~15000", 1.25f), ((string)run.Get("视图_武将图鉴", "Growth"), (float)run.Get("视图_武将图鉴", "GrowthMin")));

            // Picking the second star lists that star's spells, and the first spell opens its card
            // for 龙啸九天.
            GameRun.Do("视图_武将图鉴", "StarItemList[1].ClickCommand");
            GameRun.Do("视图_武将图鉴", "SpellList[0].ClickCommand");
            Assert.True(GameRun.Visible("Level3", "武将技能介绍"));
            Assert.Equal("龙啸九天", run.Get("视图_武将技能介绍", "SpellName"));
        }

        [Fact]
        public void AnEmptyFactionTabKeepsTheLastHeroAndAnUnknownTabFallsBackToWei()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "武将图鉴");
            run.RunFrames(2);
            // JIN selects a tab whose hero is 刘备.
            视图_武将图鉴.Instance.ClickPageTab("JIN");
            Assert.Equal("刘备", run.Get("视图_武将图鉴", "AnimalName"));

            // 乱 lists no heroes, so the list is empty and the selection stays on 刘备.
            视图_武将图鉴.Instance.ClickPageTab("乱");
            Assert.Empty(视图_武将图鉴.Instance.ViewModelList);
            Assert.Equal("刘备", run.Get("SelectedSampleAnimal", "AnimalName"));

            // 蜀 is not a tab key the view maps, so it falls back to Wei and 曹操.
            视图_武将图鉴.Instance.ClickPageTab("蜀");
            Assert.Equal("曹操", run.Get("视图_武将图鉴", "AnimalName"));
        }

        [Fact]
        public void TheRecruitmentCountsDownFromTheServersSecondsAndSendsTheChosenDraw()
        {
            using var run = GameRun.InWorld();
            // Opens the recruitment through the HUD button's click handler.
            UIView.GetViews("Level3", "HUD")[0].transform.Find("武将招募").GetComponent<Button>().onClick.Invoke();
            Assert.True(GameRun.Visible("Level3", "武将招募"));
            // At 61 seconds the clock reads 00:01:00 once one second has passed.
            PushInfo(run, 61);
            Assert.Equal((true, false, 5, 8), ((bool)run.Get("视图_武将招募", "Free"), (bool)run.Get("视图_武将招募", "HasCountry"),
                (int)run.Get("视图_武将招募", "PropAmount"), (int)run.Get("视图_武将招募", "RemainCount")));
            Assert.True(run.RunUntil(() => "00:01:00".Equals(run.Get("视图_武将招募", "TimeString"))));

            // WEI goes out as country 3, and the 消耗10个元宝 choice as true in key 2.
            视图_武将招募.Instance.选择阵营("WEI");
            视图_武将招募.Instance.点击招募类型按钮("消耗10个元宝");
            视图_武将招募.Instance.TestAdd();
            var draw = run.LastSent("OperationEvent:animal_招募").Parameters;
            Assert.Equal(((byte)3, true), ((byte)draw[1], (bool)draw[2]));

            // The new-hero notice arrives before the draw's own reply and opens the popup.
            run.PushSub(SubEventCode.提示_获得武将, new Dictionary<byte, object> { { 1, (short)2 }, { 2, true } });
            run.PushSub(SubEventCode.animal_招募, new Dictionary<byte, object>());
            Assert.True(GameRun.Visible("Level3", "获得武将提示"));
            // CloseButton hides the recruitment while the popup stays open.
            视图_武将招募.Instance.CloseButton();
            Assert.False(GameRun.Visible("Level3", "武将招募"));

            // At 0 the countdown asks for the info each second, until the view is destroyed.
            PushInfo(run, 0);
            UnityEngine.Object.Destroy(视图_武将招募.Instance.gameObject);
            // Destroy takes effect at the end of a frame, so two frames pass before the count.
            run.RunFrames(2);
            var asked = run.SentNames.Count(p => p == "OperationEvent:animal_招募_基本信息");
            run.RunFrames(120);
            // 120 more frames add no request.
            Assert.Equal(asked, run.SentNames.Count(p => p == "OperationEvent:animal_招募_基本信息"));
        }

        [Fact]
        public void TheFactionTogglesBackToAllAndADrawWaitsForTheServersAnswer()
        {
            using var run = GameRun.InWorld();
            // 600 seconds keeps the countdown far from 0, so no info requests interfere.
            PushInfo(run, 600);
            var recruitment = 视图_武将招募.Instance;
            // Choosing a faction sets its range name.
            recruitment.选择阵营("QUN");
            Assert.Equal("群雄阵营", recruitment.RangeName);
            // Choosing the same faction again returns to 乱 and 全部阵营.
            recruitment.选择阵营("QUN");
            Assert.Equal((CountryTypeCode.乱, "全部阵营"), (recruitment.Country, recruitment.RangeName));

            recruitment.点击招募类型按钮("连续10次招募");
            // The first draw sends country 乱 as 4. The second comes before the answer and sends
            // nothing.
            recruitment.TestAdd();
            recruitment.TestAdd();
            // The info answer clears the busy flag so the next draw can go out.
            PushInfo(run, 600);
            recruitment.选择阵营("WEI");
            recruitment.TestAdd();
            // Sent is a copy taken when read.
            IEnumerable<byte> Draws() => run.Server.Sent.Where(p => p.Name == "OperationEvent:animal_招募_满10次").Select(p => (byte)p.Parameters[1]);
            Assert.True(run.RunUntil(() => Draws().Contains((byte)3)));
            // Exactly two draws went out, 4 and then 3, so the second TestAdd was dropped.
            Assert.Equal(new byte[] { 4, 3 }, Draws());
        }

        [Fact]
        public void NewHeroesQueueLatestFirstAndTheLastOkCloses()
        {
            using var run = GameRun.InWorld();
            run.PushSub(SubEventCode.提示_获得武将, new Dictionary<byte, object> { { 1, (short)2 }, { 2, true } });
            Assert.True(GameRun.Visible("Level3", "获得武将提示"));
            Assert.Equal(("曹操", "传说", "天雷怒火"), ((string)run.Get("视图_获得武将提示", "AnimalName"),
                (string)run.Get("视图_获得武将提示", "AnimalDesc"), (string)run.Get("视图_获得武将提示", "FixSpellList[0].SpellName")));

            // Kinds 3 and 4 arrive while 曹操 is shown; they queue and the shown hero stays the
            // same.
            run.PushSub(SubEventCode.提示_获得武将, new Dictionary<byte, object> { { 1, (short)3 }, { 2, false } });
            run.PushSub(SubEventCode.提示_获得武将, new Dictionary<byte, object> { { 1, (short)4 }, { 2, false } });
            Assert.Equal("曹操", run.Get("视图_获得武将提示", "AnimalName"));
            // OK shows the latest queued hero first, kind 4 孙权, with 刘备 still waiting.
            GameRun.Do("视图_获得武将提示", "ClickCommand");
            Assert.Equal(("孙权", true), ((string)run.Get("视图_获得武将提示", "AnimalName"), (bool)run.Get("视图_获得武将提示", "HasNext")));
            GameRun.Do("视图_获得武将提示", "ClickCommand");
            Assert.Equal(("刘备", false), ((string)run.Get("视图_获得武将提示", "AnimalName"), (bool)run.Get("视图_获得武将提示", "HasNext")));
            // The last OK closes the popup.
            GameRun.Do("视图_获得武将提示", "ClickCommand");
            run.RunFrames(2);
            Assert.False(GameRun.Visible("Level3", "获得武将提示"));

            // The first-recruit milestone sets RealAnimal.
            run.PushSub(SubEventCode.里程碑_招募第一个武将, new Dictionary<byte, object>());
            Assert.True((bool)run.Get("视图_获得武将提示", "RealAnimal"));
        }

        [Fact]
        public void TheCampBonusFillsEachFactionsHeroesAndClearsThoseAReplyLeavesOut()
        {
            using var run = GameRun.InWorld();
            UIView.ShowView("Level3", "武将_阵营加成");
            // Showing the view requests the bonus from the server.
            run.LastSent("OperationEvent:JiangXingZhuanGetCampBonus");
            var view = 视图_武将_阵营加成.Instance;
            // Each faction's list is filled before any reply, headed by 曹操, 刘备, 孙权 and 山贼.
            Assert.Equal(("曹操", "刘备", "孙权", "山贼"), (view.魏国列表[0].Meta.AnimalName, view.蜀国列表[0].Meta.AnimalName,
                view.吴国列表[0].Meta.AnimalName, view.群雄列表[0].Meta.AnimalName));
            // The 蜀 colour is taken from GameManager.
            Assert.Equal(GameManager.Instance.蜀国颜色, view.蜀颜色);

            run.PushSub(SubEventCode.JiangXingZhuanGetCampBonus, new Dictionary<byte, object>
            {
                { 1, 250 }, { 2, 100 }, { 3, 0 }, { 4, 50 }, { 5, new object[] { Bonus(2, 6, 1250), Bonus(9, 7, 100) } }
            });
            // Keys 1 and 4 show as a hundredth of the sent value: 250 gives 2.5 and 50 gives 0.5.
            Assert.Equal((2.5f, 0.5f), (view.魏加成, view.群加成));
            // Hero 2 gets star 6 and amount 1250 / 100 = 12.5, with the star amount shown.
            Assert.Equal((6, 12.5f, true), (view.魏国列表[0].Star, view.魏国列表[0].Amount, view.魏国列表[0].ShowStarAmount));

            // A reply whose only row is hero 3 clears hero 2's star and hides its amount.
            run.PushSub(SubEventCode.JiangXingZhuanGetCampBonus, new Dictionary<byte, object> { { 5, new object[] { Bonus(3, 5, 300) } } });
            Assert.Equal((0, false), (view.魏国列表[0].Star, view.魏国列表[0].ShowStarAmount));
            // Hero 3 at star 5 shows 300 / 100 = 3, but not the star amount.
            Assert.Equal((5, 3f, false), (view.蜀国列表[0].Star, view.蜀国列表[0].Amount, view.蜀国列表[0].ShowStarAmount));
        }
    }
}
