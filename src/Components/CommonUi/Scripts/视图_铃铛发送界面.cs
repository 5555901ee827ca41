/*
 * Holds the bound Content text and, when 点击确定发送 runs, sends it as the only argument of the 千里传音
 * operation event. OnOpenConfirmPanelEvent can show the view, but nothing here subscribes it.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Protocol;
using Newtonsoft.Json;

namespace Components.CommonUi.Scripts
{
    public class 视图_铃铛发送界面:BaseViewModel<视图_铃铛发送界面>
    {
        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }
        
        protected void OnOpenConfirmPanelEvent(EventData e)
        {
            GameUtils.TryReadDic(e.Parameters,1,out string v);
            View.Show(false);
        }

        public string Content
        {
            get => _content;
            set { SetProperty(ref _content, value); }
        }

        public void 点击确定发送()
        {
            // Sends the text the binding last wrote. If it was never set, the field default of
            // null is sent.
            NetworkFactory.SendOperationEvent(OperationEventCode.千里传音,new object[]
            {
                _content
            } );
        }

        private string _content;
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
