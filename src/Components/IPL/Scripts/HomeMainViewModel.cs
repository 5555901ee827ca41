/*
 * Backs the home screen: login state, the entry button and navigation within the Doozy graph named
 * "home". Awake stores the instance in a static, wires both commands and looks up the graph. Other
 * views then call RefreshHome, Logout or Init on this instance. Navigation decisions read
 * GameManager.IsLogin, while the bound IsLogin property is recomputed from GameManager.UserId.
 */
using Doozy.Engine.Nody;
using Hope.Common.Meta;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace Components.IPL.Scripts
{
    public class HomeMainViewModel : BindableMonoBehaviour
    {
        public static HomeMainViewModel Instance;
        public GraphController Graph;
        public Button EnterButton;
        public Image UserIcon;

        public ICommand UserCenterCommand
        {
            get { return _userCenterCommand; }
            set { SetProperty(ref _userCenterCommand, value); }
        }

        public bool Entering
        {
            get { return _entering; }
            set { SetProperty(ref _entering, value); }
        }

        public ICommand ServerListCommand
        {
            get { return _serverListCommand; }
            set { SetProperty(ref _serverListCommand, value); }
        }

        private void Awake()
        {
            Instance = this;
            ServerListCommand = new DelegateCommand(OpenServerList);
            UserCenterCommand = new DelegateCommand(OpenUserCenter);
            // FirstOrDefault returns null when no controller is named "home". Every later
            // GoToNodeByName call needs this lookup to have succeeded.
            Graph = GraphController.Database.FirstOrDefault(p => p.ControllerName == "home");

            BindingHelper.AddSource("HomeMainViewModel", this);
        }

        private ICommand _userCenterCommand;
        private bool _entering = false;
        private ICommand _serverListCommand;

        public bool IsLogin
        {
            get { return _isLogin; }
            set { SetProperty(ref _isLogin, value); }
        }

        private bool _isLogin;

        public void RefreshHome()
        {
            // The password is never printed. The log only shows whether it is empty, or a fixed
            // mask when it is set.
            Debug.LogFormat("code is {0}", string.IsNullOrEmpty(MetaFactory.config.Password) ? "<empty>" : "******");
            Debug.Log($"GameManager.UserId is {GameManager.UserId}");
            // A UserId of 0 or below counts as logged out. For example, 0 gives IsLogin false and
            // 7 gives true.
            if (GameManager.UserId > 0)
            {
                IsLogin = true;
            }
            else
            {
                IsLogin = false;
            }
        }

        public void Logout()
        {
            TopMessageViewModel.Show("账号成功退出");
            // Deletes the stored UserId preference before RefreshHome recomputes IsLogin from
            // GameManager.UserId.
            PlayerPrefs.DeleteKey("UserId");
            RefreshHome();
        }

        /// <summary>
        /// Makes the enter button clickable again and moves the graph to the announcement node.
        /// Graph must be non-null by now.
        /// </summary>
        public void Init()
        {
            EnterButton.enabled = true;
            EnterButton.interactable = true;
            Graph.GoToNodeByName("公告");
        }

        /// <summary>
        /// A logged-out user is sent to the login node. A logged-in user only sees a message,
        /// because there is a single server.
        /// </summary>
        private void OpenServerList()
        {
            if (!GameManager.IsLogin)
            {
                Graph.GoToNodeByName("登录");
            }
            else
            {
                TopMessageViewModel.Show("当前只有一个服务器,直接进入游戏即可");
            }
        }

        /// <summary>
        /// Goes through the static Instance rather than this. Logged-in users reach the user-center
        /// node and everyone else reaches the login node.
        /// </summary>
        private void OpenUserCenter()
        {
            if (GameManager.IsLogin)
            {
                Instance.Graph.GoToNodeByName("用户中心");
            }
            else
            {
                Instance.Graph.GoToNodeByName("登录");
            }
        }
    }
}
