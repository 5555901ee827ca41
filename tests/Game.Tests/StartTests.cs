/*
 * Runs the whole program once from the Start example. Console input comes from its login script
 * with extra leaderboard steps spliced in, and console output is captured. The test then checks
 * the printed log for the home screen user, the scene load, the world entry and exactly two
 * leaderboard requests. Frame-driver and network state are static, so both are reset before the
 * run and the console and frame driver are restored in finally, even when Main throws.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartsLoginScriptGoesFromTheUpdateScreenIntoTheWorld()
        {
            FrameDriver.Reset();
            // The static network status starts as Disconnect, so the run begins from the
            // unconnected state.
            NetworkFactory.StatusCode = ExitGames.Client.Photon.StatusCode.Disconnect;
            // The example folder lies two levels above the content root.
            var start = Path.Combine(FrameDriver.FindContentRoot(), "..", "..", "examples", "Start");
            var input = Console.In;
            var output = Console.Out;
            var printed = new StringWriter();
            try
            {
                // The leaderboard opens through graph 其他, and the back button's Back closes it, so it opens again.
                var back = "show Level3 通天塔\nframes 5\ndo 视图_通天塔 查看通天塔排行\nframes 5\nevent Back\nframes 5\ndo 视图_通天塔 查看通天塔排行\nframes 5\n";
                // The leaderboard steps go in front of each "sent\n" line of the script, so they
                // run before those checks.
                Console.SetIn(new StringReader(File.ReadAllText(Path.Combine(start, "login.txt")).Replace("sent\n", back + "sent\n")));
                Console.SetOut(printed);
                Assert.Equal(0, Program.Main(new[] { Path.Combine(start, "server.json") }));
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                FrameDriver.Reset();
            }

            var text = printed.ToString();
            Assert.Contains("视图_主页默认界面 UserId = 42", text);
            Assert.Contains("[Log] 场景资源加载完毕", text);
            Assert.Contains("sent OperationEvent:Level3EnterGame", text);
            // Splitting on the marker gives one more piece than there are matches, so subtracting
            // one counts the sends: two openings give two.
            Assert.Equal(2, text.Split("sent OperationEvent:RankList5").Length - 1);
        }
    }
}
