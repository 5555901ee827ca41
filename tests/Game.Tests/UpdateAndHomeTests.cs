/*
 * Drives the game through scene 0's update screen into the home scene and checks what each step
 * leaves behind. Each case builds a fresh GameRun and disposes it at the end of its using scope.
 * The cases cover a full start, a patch server without its marker, a newer app version with its
 * download, and a home scene loaded before the patch is ready. They also check server-list
 * filtering and selection, the announcement and logout, the version screen, and the message
 * overlays. Most checks read bound view-model values by source name through run.Get, or test
 * whether a named view is visible in a named scene.
 */
using System.Linq;
using Components.IPL.Scripts;
using Doozy.Engine.UI;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Scene 0's update screen and the home scene it hands over to.</summary>
    public class UpdateAndHomeTests
    {
        [Fact]
        public void UpdateLoadsSettingsTablesAndSpritesThenTheHomeScene()
        {
            using var run = new GameRun();
            // The shared character table is emptied first, so the count of 4 below can only come
            // from this run's load and not from rows left by an earlier case.
            MetaTable<CharacterObject>.ItemList.Clear();
            run.StartToHome();

            Assert.True(视图_更新进度.PatchReady);
            // Settings are read from the update step; the other cases expect Settings to stay null
            // when the update stops early.
            Assert.Equal("http://127.0.0.1:8089", GameManager.Settings.ApiServer);
            Assert.Equal(4, MetaTable<CharacterObject>.ItemList.Count);
            Assert.Equal(7, IconConverter.SpriteSet.spriteList.Count);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            // Level1_IPL: the announcement is fetched, and its event opens the home screen.
            Assert.Equal("开服公告", 视图_公告.Announcement.title);
            Assert.True(GameRun.Visible("HomeScene", "主页默认界面"));
            // By the time the home screen is up, the loading overlay's message is back to its
            // default text.
            Assert.Equal("请稍后", run.Get("LoadingViewModel", "Message"));
            // No user yet, so the home screen opens the login form.
            Assert.True(GameRun.Visible("HomeScene", "用户登录"));
        }

        [Fact]
        public void UpdateStopsWhenThePatchServerLacksItsMarker()
        {
            using var run = new GameRun();
            // The update marker file is answered with plain text that lacks the marker, so the
            // update must halt and never reach the home scene.
            run.Server.Web("/dev/update.txt", "maintenance", 200, "text/plain");
            SceneManager.LoadScene(0);
            // Sixty frames gives the update time to fail; the asserts then show it stayed in
            // Level0 and never set PatchReady or Settings.
            run.RunFrames(60);

            Assert.False(视图_更新进度.PatchReady);
            Assert.Equal("Level0", SceneManager.GetActiveScene().name);
            Assert.Null(GameManager.Settings);
        }

        [Fact]
        public void ANewerAppVersionOpensTheClientUpdateWithItsDownload()
        {
            using var run = new GameRun();
            run.Server.Web("/download/android.apk", "apk-bytes", 200, "application/octet-stream");
            SceneManager.LoadScene(0);
            // Setting the local AppVersion to 0 right after the load makes any server version
            // newer, so the client-update view must open.
            视图_更新进度.Instance.LocalGameSettings.AppVersion = 0;
            Assert.True(run.RunUntil(() => GameRun.Visible("Level0", "客户端更新")));
            // A few more frames let the view fill in its versions and send its HEAD request for
            // the package size.
            run.RunFrames(3);

            Assert.False(视图_更新进度.PatchReady);
            Assert.Equal("0.1.0", run.Get("视图_客户端更新", "OldVersion"));
            Assert.Equal("1.1.1", run.Get("视图_客户端更新", "NewVersion"));
            Assert.Contains(run.Server.WebRequests, p => p.Method == "HEAD" && p.Path == "/download/android.apk");

            视图_客户端更新.Instance.下载安卓版();
            // Waits up to 30 frames for Downloading to fall back to false, then checks that the
            // served bytes were written under persistentDataPath.
            Assert.True(run.RunUntil(() => !(bool)run.Get("视图_客户端更新", "Downloading"), 30));
            Assert.Equal("apk-bytes", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "android.apk")));
        }

        [Fact]
        public void TheHomeSceneWithoutAPatchGoesBackToSceneZero()
        {
            using var run = new GameRun();
            // With PatchReady false, loading HomeScene directly must send the game back to scene 0
            // within three frames.
            视图_更新进度.PatchReady = false;
            SceneManager.LoadScene("HomeScene");
            run.RunFrames(3);

            Assert.Equal("Level0", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ServerListKeepsAdminServersFromPlayersAndSelectsOnClick()
        {
            using var run = new GameRun();
            // Splices a fourth server into the canned JSON just before its closing "]}". It lands
            // in category 推荐 with recommend true, so it is listed under 推荐 and 推荐登录.
            run.Server.Web("/servers", GameRun.Servers.Replace("]}", ",{\"type\":\"servers\",\"id\":\"4\",\"attributes\":" +
                "{\"id\":4,\"name\":\"二区\",\"url\":\"127.0.0.1:5055\",\"status\":1,\"category\":\"推荐\",\"recommend\":true}}]}"));
            // A second character on 一区: the server is still listed once under 已有角色.
            run.Server.Web("/players", GameRun.Players.Replace("}}]}", "}},{\"type\":\"players\",\"id\":\"8\",\"attributes\":" +
                "{\"server_id\":1,\"name\":\"赵灵儿\",\"level\":3,\"character_id\":2,\"updated_at\":\"2026-11-01T10:00:00Z\"}}]}"));
            run.StartToHome();
            var list = 视图_服务器列表.Instance;
            // The home screen's server button moves the home graph to the list.
            Doozy.Engine.GameEventMessage.SendEvent("服务器列表");
            Assert.False(GameRun.Visible("HomeScene", "主页默认界面"));

            Assert.DoesNotContain(list.CategoryModelList, p => p.CategoryName == "管理员专用");
            // Categories come out in the order 已有角色, 推荐登录, 推荐, and none of them is the admin-only
            // category.
            Assert.Equal(new[] { "已有角色", "推荐登录", "推荐" }, list.CategoryModelList.Select(p => p.CategoryName));
            list.CategoryModelList[0].ClickCommand.Execute();
            Assert.Equal("李逍遥", list.ViewModelList.Single().PlayerName);

            list.CategoryModelList[1].ClickCommand.Execute();
            // The stopped server (status -1) is never listed.
            Assert.Equal(new[] { "一区", "二区" }, list.ViewModelList.Select(p => p.ServerObject.name));
            var item = list.ViewModelList[1];
            // Clicking a server stores it as SelectedServer, closes the list, and puts its name on
            // the home screen's server label.
            item.ClickCommand.Execute();
            Assert.Same(item.ServerObject, 视图_服务器列表.SelectedServer);
            Assert.False(GameRun.Visible("HomeScene", "服务器列表"));
            Assert.Equal("二区", run.Get("视图_主页默认界面", "ServerName"));
        }

        [Fact]
        public void HomeInitOpensTheFetchedAnnouncementAndLogoutLogsOut()
        {
            using var run = new GameRun();
            run.StartToHome();
            run.LogIn();
            // Init is called after LogIn; with a user logged in, it opens the announcement view
            // with the fetched title and content instead of the login form.
            HomeMainViewModel.Instance.Init();

            Assert.True(GameRun.Visible("HomeScene", "公告"));
            Assert.Equal("开服公告", run.Get("视图_公告", "Title"));
            Assert.Equal("欢迎", run.Get("视图_公告", "Content"));

            HomeMainViewModel.Instance.Logout();
            Assert.Equal("账号成功退出", run.Get("TopMessageViewModel", "Message"));
            // Logout clears the user id to 0 and the login flag as well as posting its top
            // message.
            Assert.Equal(0, GameManager.UserId);
            Assert.False(HomeMainViewModel.Instance.IsLogin);
        }

        [Fact]
        public void GameVersionViewShowsBothVersions()
        {
            using var run = new GameRun();
            run.StartToHome();
            UIView.ShowView("HomeScene", "游戏基本信息");

            Assert.Equal("1.1.0", run.Get("视图_游戏基本信息", "EngineVersion"));
            Assert.Equal("1.1.1", run.Get("视图_游戏基本信息", "AssetVersion"));
        }

        [Fact]
        public void MessageOverlaysShowAndHideTheirViews()
        {
            using var run = new GameRun();
            run.StartToHome();

            ProgressMessageViewModel.Show("正在连接");
            Assert.Equal("正在连接", run.Get("ProgressMessageViewModel", "Message"));
            Assert.True(GameRun.Visible("HomeScene", "progress message"));
            ProgressMessageViewModel.Hide();
            Assert.False(GameRun.Visible("HomeScene", "progress message"));

            TopMessageViewModel.Show("你好");
            // The top message lives in the GamePanel scene, not HomeScene.
            Assert.True(GameRun.Visible("GamePanel", "top message"));
            TopMessageViewModel.Hide();
            // Hiding the top message empties its text; hiding the loading overlay below restores
            // its default text instead.
            Assert.Equal("", run.Get("TopMessageViewModel", "Message"));

            // ShowMessage formats its arguments into the pattern, so "第{0}步" with 2 becomes "第2步".
            LoadingViewModel.ShowMessage("第{0}步", 2);
            Assert.Equal("第2步", run.Get("LoadingViewModel", "Message"));
            LoadingViewModel.Hide();
            Assert.Equal("请稍后", run.Get("LoadingViewModel", "Message"));

            ((AnnouncementViewModel)Peppermint.DataBinding.BindingManager.Instance.GetSource("AnnouncementViewModel")).Load("标题", "内容");
            Assert.Equal("标题", run.Get("AnnouncementViewModel", "Title"));
        }
    }
}
