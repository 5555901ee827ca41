/*
 * Runs the home-scene login flows against the web requests recorded by run.Server. Tests seed
 * replies per path with Web(path, body, status) before StartToHome. Each test checks what was
 * sent, what ends up in PlayerPrefs and GameManager, and which HomeScene views are visible
 * afterwards. LogIn drives the account form. The phone, WeChat and older-form flows are driven
 * through their view singletons, with frames advanced by RunFrames or RunUntil.
 */
using System.Linq;
using Components.IPL.Scripts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Account, phone and WeChat login through the web API stand-in, and logout.</summary>
    public class LoginTests
    {
        [Fact]
        public void AccountLoginStoresTheTokenAndFetchesTheNickname()
        {
            using var run = new GameRun();
            run.StartToHome();
            run.LogIn();

            // The credentials are posted as JSON under data.attributes. The returned token is
            // saved to PlayerPrefs and also sent as a Bearer header on the follow-up /userwechat
            // request that supplies the nickname.
            var post = run.Server.WebRequests.Single(p => p.Path == "/login");
            Assert.Equal("{\"data\":{\"attributes\":{\"username\":\"player1\",\"password\":\"secret\"}}}", post.Body);
            Assert.Equal("token-42", PlayerPrefs.GetString("Token"));
            Assert.Equal("Bearer token-42", run.Server.WebRequests.Single(p => p.Path == "/userwechat").Authorization);
            Assert.Equal("player1", run.Get("视图_主页默认界面", "NickName"));
            Assert.Equal("欢迎回来:player1", run.Get("TopMessageViewModel", "Message"));
            Assert.False(GameRun.Visible("HomeScene", "用户登录"));
        }

        /// <summary>
        /// Each case maps one error response to the message shown. The 401 and 403 codes get their
        /// own text, an unlisted code is shown as is, the detail text is shown for 422, and a body
        /// that is not JSON falls back to the generic message.
        /// </summary>
        [Theory]
        [InlineData(401, "{\"errors\":[{\"status\":401,\"code\":\"login_failed\"}]}", "用户名或密码错误")]
        [InlineData(403, "{\"errors\":[{\"status\":403,\"code\":\"ban_user\"}]}", "账号被禁用")]
        [InlineData(400, "{\"errors\":[{\"status\":400,\"code\":\"too_many_tries\"}]}", "too_many_tries")]
        [InlineData(422, "{\"errors\":[{\"code\":\"invalid\",\"detail\":[\"密码太短\"]}]}", "密码太短")]
        [InlineData(500, "<html>oops</html>", "登录失败,请检查用户名和密码")]
        public void AFailedLoginShowsTheServersErrorAndStaysLoggedOut(int status, string body, string message)
        {
            using var run = new GameRun();
            run.Server.Web("/login", body, status);
            run.StartToHome();
            run.LogIn();

            Assert.Equal(message, run.Get("TopMessageViewModel", "Message"));
            // A failed login leaves UserId at 0 and the login view visible.
            Assert.Equal(0, GameManager.UserId);
            Assert.True(GameRun.Visible("HomeScene", "用户登录"));
        }

        [Fact]
        public void PhoneRegistrationSendsTheCodeCountsDownAndLogsIn()
        {
            using var run = new GameRun();
            run.Server.Web("/sms/send", "{}");
            run.Server.Web("/sms/verify", GameRun.Login);
            run.StartToHome();
            视图_用户登录.Instance.点击注册按钮();
            Assert.True(GameRun.Visible("HomeScene", "用户注册"));
            var view = 视图_用户注册.Instance;
            view.Phone = "13800000000";

            view.点击获取验证码();
            // The countdown label reads 59 seconds one frame after the send. RunUntil is given up
            // to 60 * 31 frames for the button to become interactable again, after which the label
            // resets.
            run.RunFrames(1);
            Assert.Contains("\"mobile\":\"13800000000\"", run.Server.WebRequests.Single(p => p.Path == "/sms/send").Body);
            Assert.Equal("59秒后重发", view.PhoneCodeText.text);
            Assert.False(view.PhoneCodeButton.interactable);
            Assert.True(run.RunUntil(() => view.PhoneCodeButton.interactable, 60 * 31));
            Assert.Equal("获取验证码", view.PhoneCodeText.text);

            view.PhoneCode = "1234";
            // Registering goes through /sms/verify with register set to "1". Its reply is the
            // shared GameRun.Login body, which yields UserId 42.
            view.点击注册按钮();
            run.RunFrames(2);
            Assert.Contains("\"register\":\"1\"", run.Server.WebRequests.Single(p => p.Path == "/sms/verify").Body);
            Assert.Equal(42, GameManager.UserId);
            Assert.False(GameRun.Visible("HomeScene", "用户注册"));
        }

        [Fact]
        public void CancellingRegistrationReturnsToTheLoginForm()
        {
            using var run = new GameRun();
            run.StartToHome();
            视图_用户登录.Instance.点击注册按钮();
            视图_用户注册.Instance.点击取消按钮();

            Assert.True(GameRun.Visible("HomeScene", "用户登录"));
            Assert.False(GameRun.Visible("HomeScene", "用户注册"));
        }

        [Fact]
        public void WeChatSignInExchangesTheCodeAndLogsIn()
        {
            using var run = new GameRun();
            run.Server.Web("/oauth/wechat/app/user", GameRun.Login);
            run.StartToHome();
            var raised = false;
            // The handler is attached before AndroidLogin so the success event raised after the
            // code exchange is observed.
            LoginController.OnLoginSuccess += () => raised = true;

            LoginController.Instance.AndroidLogin();
            run.RunFrames(3);

            // The code is sent in the query string of the exchange request.
            Assert.StartsWith("/oauth/wechat/app/user?code=", run.Server.WebRequests.Single(p => p.Path == "/oauth/wechat/app/user").Url);
            Assert.Equal(42, GameManager.UserId);
            Assert.True(raised);
            Assert.False(GameRun.Visible("HomeScene", "用户登录"));
        }

        [Fact]
        public void OlderLoginFormPostsAPasswordGrantThenFetchesTheUser()
        {
            using var run = new GameRun();
            run.Server.Web("/oauth/token", "{\"access_token\":\"tok\"}");
            run.Server.Web("/api/user", "{\"id\":42,\"nickname\":\"n\"}");
            run.StartToHome();
            var form = LoginViewModel.Instance;
            form.Username.text = "player1";
            form.Password.text = "secret";

            // The older form posts a grant_type=password body to /oauth/token. It then uses the
            // returned access_token as a Bearer header for /api/user.
            form.LoginCommand.Execute();
            run.RunFrames(3);

            Assert.Contains("grant_type=password", run.Server.WebRequests.Single(p => p.Path == "/oauth/token").Body);
            Assert.Equal("Bearer tok", run.Server.WebRequests.Single(p => p.Path == "/api/user").Authorization);
            // The loading indicator is off again once the user fetch has finished.
            Assert.False(form.Loading.activeSelf);

            // With a stored token the test login does nothing.
            PlayerPrefs.SetString("Token", "tok");
            // With a token stored, TestPost is checked by its log line and by the token request
            // count staying at one.
            form.TestPost();
            run.RunFrames(2);
            Assert.Contains("已经登录了", run.Log);
            Assert.Single(run.Server.WebRequests, p => p.Path == "/oauth/token");
        }

        [Fact]
        public void AccountPanelShowsTheNameAndLogoutClearsTheLogin()
        {
            using var run = new GameRun();
            run.StartToHome();
            run.LogIn();
            var home = HomeMainViewModel.Instance;
            // The user center shows the logged-in username; the server-list command only posts a
            // message.
            home.UserCenterCommand.Execute();
            Assert.True(GameRun.Visible("HomeScene", "用户中心"));
            Assert.Equal("player1", run.Get("UserInfoViewModel", "Username"));

            home.ServerListCommand.Execute();
            Assert.Equal("当前只有一个服务器,直接进入游戏即可", run.Get("TopMessageViewModel", "Message"));

            // Logout clears GameManager's login and brings the login view back. RefreshHome brings
            // home.IsLogin in line, and the user-center command then moves the home graph to its
            // 登录 node instead of opening the user center.
            UserInfoViewModel.Instance.Logout();
            Assert.False(GameManager.IsLogin);
            Assert.True(GameRun.Visible("HomeScene", "用户登录"));
            home.RefreshHome();
            Assert.False(home.IsLogin);
            home.UserCenterCommand.Execute();
            Assert.Equal("登录", home.Graph.Graph.ActiveNode.Name);
        }
    }
}
