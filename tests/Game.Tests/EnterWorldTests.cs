/*
 * Checks the whole path into the world on a fresh run. AnswerEnterGame is set up first, then the
 * game starts to the home screen and logs in. EnterGame is triggered and the run waits for Level3
 * to be ready. It then checks the hero data from the server and the operations sent: Auth and
 * EnterGame first, then the level's requests in any order.
 */
using System.Linq;
using Components.IPL.Scripts;
using Hope.Common.Code;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class EnterWorldTests
    {
        [Fact]
        public void LoginChooseServerAndEnterReachesTheLevel()
        {
            using var run = new GameRun();
            run.AnswerEnterGame();
            run.StartToHome();
            run.LogIn();
            Assert.Equal(42, run.Get("视图_主页默认界面", "UserId"));

            视图_主页默认界面.Instance.EnterGame();
            Assert.True(run.RunUntil(() => Level3_IPL.Instance != null && Level3_IPL.Instance.Ready), string.Join("\n", run.Log));
            run.RunFrames(2);

            Assert.Equal("Level3", SceneManager.GetActiveScene().name);
            Assert.Equal("李逍遥", HeroManager.HeroName);
            Assert.Equal(7, HeroManager.PlayerId);
            var expected = new[] { "OperationEvent:CharAttribute", "OperationEvent:FindNpcPosition", "OperationEvent:Level3EnterGame", "OperationEvent:ReloadProp", "OperationEvent:SLG_申请城内信息", "OperationEvent:请求货币", "OperationEvent:货币_获取首充礼包" };
            Assert.True(run.RunUntil(() => expected.All(run.SentNames.Contains)));
            var sent = run.SentNames.ToList();
            Assert.Equal(new[] { "Auth", "EnterGame" }, sent.Take(2));
            // The level's views ask for their data as they start, in no fixed order; the recruitment
            // polls its countdown on its own clock.
            Assert.Equal(expected, sent.Skip(2).Where(p => p != "OperationEvent:animal_招募_基本信息").OrderBy(p => p, System.StringComparer.Ordinal));
            // Auth carries the user id 42 and its token at parameters 1 and 2.
            var auth = run.Server.Sent[0].Parameters;
            Assert.Equal(42, auth[1]);
            Assert.Equal("token-42", auth[2]);
        }
    }
}
