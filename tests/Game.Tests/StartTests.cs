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
            NetworkFactory.StatusCode = ExitGames.Client.Photon.StatusCode.Disconnect;
            var start = Path.Combine(FrameDriver.FindContentRoot(), "..", "..", "examples", "Start");
            var input = Console.In;
            var output = Console.Out;
            var printed = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(File.ReadAllText(Path.Combine(start, "login.txt"))));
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
        }
    }
}
