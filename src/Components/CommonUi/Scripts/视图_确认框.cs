/*
 * Shows a server-driven confirmation box and returns the player's choice. While enabled, each
 * ShowCheckPanel event puts its parameter 1 into Message and shows the view. Accept and Refuse
 * both hide the view and then send ConfirmPanelResponse, with true for accept and false for
 * refuse.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Protocol;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;

namespace Components.CommonUi.Scripts
{
    public class 视图_确认框 : BaseViewModel<视图_确认框>
    {
        private void OnEnable()
        {
            NetworkFactory.AddEventListener(EventCode.ShowCheckPanel,OnOpenConfirmPanelEvent);
        }

        private void OnDisable()
        {
            NetworkFactory.RemoveEventListener(EventCode.ShowCheckPanel,OnOpenConfirmPanelEvent);
        }

        /// <summary>
        /// This default text is shown only until the first ShowCheckPanel event replaces it.
        /// </summary>
        private string _message="确认吗?";

        public void Accept()
        {
            // Hides first, so the box closes even before the server replies. The same order
            // applies in Refuse.
            View.Hide(true);
            Debug.LogFormat("你点击了接受按钮");
            NetworkFactory.SendOperation(OperationCode.ConfirmPanelResponse, new object[]{true});
        }
        
        public void Refuse()
        {
            View.Hide(true);
            Debug.LogFormat("你点击了拒绝按钮");
            NetworkFactory.SendOperation(OperationCode.ConfirmPanelResponse, new object[]{false});
        }
        
        protected void OnOpenConfirmPanelEvent(EventData e)
        {
            // The message text arrives under key 1 of the event parameters.
            GameUtils.TryReadDic(e.Parameters,1,out string v);
            Message = v;
            View.Show(false);
        }

        public string Message
        {
            get => _message;
            set { SetProperty(ref _message, value); }
        }

        public ICommand AcceptCommand
        {
            get => _acceptCommand;
            set { SetProperty(ref _acceptCommand, value); }
        }

        public ICommand RefuseCommand
        {
            get => _refuseCommand;
            set { SetProperty(ref _refuseCommand, value); }
        }

        private ICommand _acceptCommand;
        private ICommand _refuseCommand;
        protected override void OnStart()
        {
            
        }

        protected override void OnShowStart()
        {
        }

        protected override void OnShowFinished()
        {
            
        }

        protected override void OnHideStart()
        {
        }

        protected override void OnHideFinished()
        {
        }
    }
}
