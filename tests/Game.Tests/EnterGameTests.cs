/*
 * Covers the path from the home screen into the level. Each test first sets the server's Auth,
 * EnterGame and CreatePlayer replies. Enter then taps the home view's enter action and runs four
 * frames, and the test reads scenes, visible views, bound values and recorded operations. The
 * cases are creating a character after an AssetsReq reply, refused auth, a failed enter, an
 * unreachable server, the level's loading bar and a second enter, and a lost connection inside the
 * level. Every run starts from GameRun.LoggedIn or GameRun.InLevel and is disposed through using.
 */
using System.Collections.Generic;
using System.Linq;
using Components.IPL.Scripts;
using Components.Player.Scripts;
using Doozy.Engine.UI;
using ExitGames.Client.Photon;
using GameServer;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Connect, auth and enter game from the home screen, and what follows in the level.</summary>
    public class EnterGameTests
    {
        private static void Enter(GameRun run)
        {
            视图_主页默认界面.Instance.EnterGame();
            // Four frames only start the exchange; tests that need its outcome still run until a
            // condition holds.
            run.RunFrames(4);
        }

        [Fact]
        public void WithoutACharacterTheCreateScreenCreatesOneAndEntersTheGame()
        {
            using var run = GameRun.LoggedIn();
            // As a server script answers: the first EnterGame finds no character, the second enters.
            run.Server.ApplyScript("{\"operations\":{\"Auth\":{\"returnCode\":\"OK\"},\"CreatePlayer\":{\"returnCode\":\"OK\"}," +
                "\"EnterGame\":[{\"returnCode\":\"AssetsReq\"},{\"returnCode\":\"OK\",\"parameters\":{\"1\":{\"ObjectId\":\"65a1b2c3d4e5f60718293a4b\"}," +
                "\"2\":{\"byte\":2},\"3\":\"李逍遥\",\"4\":{\"int\":7},\"5\":{\"int\":1},\"6\":false}}]}}");
            // The EnterGame entry is a list answered in order. The first answer, AssetsReq, opens
            // character creation. The second, OK, carries parameters 1 to 6 shaped as in
            // GameRun.AnswerEnterGame, with character id 2 under key 2.
            Enter(run);
            // The create screen fills its list only after its scene loads, so frames run until the
            // list is non-empty.
            Assert.True(run.RunUntil(() => CreateCharacterViewModel.Instance != null && CreateCharacterViewModel.Instance.ViewModelList.Count > 0));
            run.RunFrames(2);

            var create = CreateCharacterViewModel.Instance;
            // Rows follow the character meta table's order, and the first row starts selected with
            // its skills and race texts shown.
            Assert.Equal(MetaTable<CharacterObject>.ItemList.Select(p => p.CharacterName), create.ViewModelList.Select(p => p.Name));
            Assert.True(create.ViewModelList[0].Selected);
            var first = MetaTable<CharacterObject>.ItemList[0];
            Assert.Equal(new[] { first.Skill1.Name, first.Skill2.Name, first.RaceDesc1, first.RaceDesc4 },
                new[] { create.Spell1Name, create.Spell2Name, create.RaceDesc1, create.RaceDesc4 });
            // One CharacterModel in the container means only the selected character's model is
            // present.
            Assert.Single(create.ModelContainer.GetComponentsInChildren<CharacterModel>());
            // Next moves the selection from row 0 to row 1, and the description follows the
            // selection.
            create.NextCommand.Execute();
            Assert.True(create.ViewModelList[1].Selected);
            Assert.Equal(MetaTable<CharacterObject>.ItemList[1].Desc, create.CharacterDesc);
            // Back and forth before the models load: only the last one stays.
            create.LastCommand.Execute();
            create.NextCommand.Execute();
            run.RunFrames(3);
            // Even after a quick Last then Next, only one model remains once loading ends.
            Assert.Single(create.ModelContainer.GetComponentsInChildren<CharacterModel>());

            // An empty name stops the create with a top message; the later Single on CreatePlayer
            // shows that no operation went out for this attempt.
            create.OnClickCreateCharacter();
            Assert.Equal("名字不能为空", run.Get("TopMessageViewModel", "Message"));
            create.PlayerName = "小龙女";
            create.OnClickCreateCharacter();
            // Once CreatePlayer succeeds, the second scripted EnterGame answer (OK) carries the
            // game into the level.
            Assert.True(run.RunUntil(() => Level3_IPL.Instance != null && Level3_IPL.Instance.Ready));

            var sent = run.Server.Sent.Single(p => p.Code == (byte)OperationCode.CreatePlayer).Parameters;
            // Parameter 1 is the selected row's character id, 2 for row 1 here, and parameter 2 is
            // the typed name.
            Assert.Equal((byte)2, sent[1]);
            Assert.Equal("小龙女", sent[2]);
            // HeroManager's character meta follows key 2 of the EnterGame reply, which is 2 in the
            // script.
            Assert.Equal(2, HeroManager.CharacterMeta.Id);
        }

        [Fact]
        public void ARejectedCreateLetsThePlayerTryAgain()
        {
            using var run = GameRun.LoggedIn();
            run.Server.OnOperation((byte)OperationCode.Auth, new Answer(ErrorCodes.OK));
            run.Server.OnOperation((byte)OperationCode.EnterGame, new Answer(ErrorCodes.AssetsReq));
            // Return code 5 is not OK, and its debug message is expected on screen unchanged.
            run.Server.OnOperation((byte)OperationCode.CreatePlayer, new Answer(5, null, "名字已被占用"));
            Enter(run);
            Assert.True(run.RunUntil(() => CreateCharacterViewModel.Instance != null && CreateCharacterViewModel.Instance.ViewModelList.Count > 0));
            var create = CreateCharacterViewModel.Instance;
            create.PlayerName = "李逍遥";
            create.OnClickCreateCharacter();
            run.RunFrames(2);

            Assert.Equal("名字已被占用", run.Get("TopMessageViewModel", "Message"));
            // After a refusal the create button is enabled again and the scene stays
            // CreateCharacter, so the player can try another name.
            Assert.True(create.CreateButton.interactable);
            Assert.Equal("CreateCharacter", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AnOutdatedClientOpensTheUpdateViewInsteadOfEntering()
        {
            using var run = GameRun.LoggedIn();
            run.Server.OnOperation((byte)OperationCode.Auth, new Answer(ErrorCodes.VersionInvalid));
            Enter(run);

            // VersionInvalid marks the version invalid and shows the update view in HomeScene, and
            // EnterGame is never sent.
            Assert.False(GameManager.VersionValid);
            Assert.True(GameRun.Visible("HomeScene", "客户端更新"));
            Assert.DoesNotContain("EnterGame", run.SentNames);
        }

        [Theory]
        [InlineData("ban_user", "账号被禁用")]
        [InlineData("token expired", "token expired")]
        public void ARefusedAuthShowsWhyAndReenablesEnter(string debugMessage, string shown)
        {
            using var run = GameRun.LoggedIn();
            run.Server.OnOperation((byte)OperationCode.Auth, new Answer(ErrorCodes.AuthInvalid, null, debugMessage));
            Enter(run);

            Assert.Equal(shown, run.Get("TopMessageViewModel", "Message"));
            // After a refusal the button, its label and the connection state return to how they
            // were before the tap.
            Assert.True(视图_主页默认界面.Instance.EnterGameButton.interactable);
            Assert.Equal("进入\n游戏", run.Get("视图_主页默认界面", "EnterText"));
            Assert.NotEqual(StatusCode.Connect, NetworkFactory.StatusCode);
        }

        [Fact]
        public void AFailedEnterShowsTheServersMessage()
        {
            using var run = GameRun.LoggedIn();
            run.Server.OnOperation((byte)OperationCode.Auth, new Answer(ErrorCodes.OK));
            // Code 9 is not OK; its debug message is shown and the scene stays HomeScene.
            run.Server.OnOperation((byte)OperationCode.EnterGame, new Answer(9, null, "服务器维护中"));
            Enter(run);

            Assert.Equal("服务器维护中", run.Get("TopMessageViewModel", "Message"));
            Assert.Equal("HomeScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AConnectionRefusedReenablesEnter()
        {
            using var run = GameRun.LoggedIn();
            // With the server stopped the connect fails, and the enter button must still come back
            // enabled with its label.
            run.Server.Stop();
            Enter(run);

            Assert.True(视图_主页默认界面.Instance.EnterGameButton.interactable);
            Assert.Equal("进入\n游戏", run.Get("视图_主页默认界面", "EnterText"));
        }

        [Fact]
        public void TheLevelLoadsItsInterfaceAndRerunsOnASecondEnter()
        {
            using var run = GameRun.InLevel();
            // The interface prefabs fill 0.7 of the bar, the shrunk ones another 0.1.
            Assert.Equal(0.8f, LevelLoadingScreen.Instance._Image.fillAmount, 3);
            Assert.NotNull(视图_小地图HUD.Instance);
            Assert.NotNull(视图_战斗_自动指令.Instance);
            // Clearing the record lets the next assert see only what the second enter sends.
            run.Server.ClearSent();

            GameManager.Instance.EnterGame();
            run.RunFrames(3);

            Assert.Equal("Level3", SceneManager.GetActiveScene().name);
            // The second enter stays in Level3 and sends EnterGame, then the Level3EnterGame and
            // ReloadProp events in that order; Take(3) ignores anything later.
            Assert.Equal(new[] { "EnterGame", "OperationEvent:Level3EnterGame", "OperationEvent:ReloadProp" }, run.WaitForSent(3).Take(3));
            Assert.False(LevelLoadingScreen.Instance.isLoading);
        }

        [Fact]
        public void LosingTheConnectionInTheLevelPromptsAndReconnects()
        {
            using var run = GameRun.InLevel();
            // The prompt waits for a few checks of the connection after the level starts.
            run.RunFrames(60);
            run.Server.ClearSent();
            // The disconnect is made on the client side, so only the level's own connection checks
            // can raise the prompt.
            NetworkFactory.Instance.Disconnect();
            var prompt = UIView.GetViews("Level3", "网络异常").Single();
            // Up to 200 frames are allowed for a check to show the prompt, and the prompt must be
            // in reconnect mode.
            Assert.True(run.RunUntil(() => prompt.IsVisible, 200));
            Assert.True((bool)run.Get("视图_网络异常", "IsReconnect"));

            // Reconnecting hides the prompt, restores the Connect status and sends Auth again.
            视图_网络异常.Instance.立即重连();
            Assert.True(run.RunUntil(() => !prompt.IsVisible, 60));
            Assert.Equal(StatusCode.Connect, NetworkFactory.StatusCode);
            Assert.Contains("Auth", run.WaitForSent(1));
        }

        [Fact]
        public void AStoppedReconnectReturnsToTheHomeSceneOnTheNextStatusChange()
        {
            using var run = GameRun.InLevel();
            // With StopReconnect set, the status change from the disconnect leads to HomeScene
            // instead of the prompt.
            视图_网络异常.Instance.StopReconnect = true;
            NetworkFactory.Instance.Disconnect();

            Assert.True(run.RunUntil(() => SceneManager.GetActiveScene().name == "HomeScene", 30));
        }

        [Fact]
        public void TheServerEndingTheSessionSendsThePlayerHome()
        {
            using var run = GameRun.InLevel();
            // Stopping the server ends the session from the far side, and the game falls back to
            // Level0.
            run.Server.Stop();

            Assert.True(run.RunUntil(() => SceneManager.GetActiveScene().name == "Level0", 30));
            // Scene 0's own hub destroys itself in Awake, as the kept one exists, and never starts.
            run.RunFrames(2);
            // Two further frames pass, and no log line may start with ADD SOURCE ERROR.
            Assert.DoesNotContain(run.Log, p => p.StartsWith("ADD SOURCE ERROR"));
        }

        [Fact]
        public void LoadingBarClampsItsProgress()
        {
            using var run = GameRun.InLevel();
            // Progress is clamped: -1 becomes 0, and 0.4 plus 0.7 gives 1.1, which is held at 1.
            LevelLoadingScreen.SetProgress(-1);
            Assert.Equal(0f, LevelLoadingScreen.Instance._Image.fillAmount);
            LevelLoadingScreen.AddProgress(0.4f);
            LevelLoadingScreen.AddProgress(0.7f);
            Assert.Equal(1f, LevelLoadingScreen.Instance._Image.fillAmount);
            // Hide ends the loading state.
            LevelLoadingScreen.Hide();
            Assert.False(LevelLoadingScreen.Instance.isLoading);
        }
    }
}
