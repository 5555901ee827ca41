/*
 * Scrolls a one-line broadcast message across the screen. While enabled, each 千里传音_显示消息 sub-event
 * sets the text to name:comment, restarts the view, resets the scroll to the left and computes a
 * speed. Update then moves horizontalNormalizedPosition each frame until it passes 1, and the view
 * hides.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using UnityEngine;
using UnityEngine.UI;

namespace Components.CommonUi.Scripts
{
    public class 视图_铃铛滚动界面 : BaseViewModel<视图_铃铛滚动界面>
    {
        public ScrollRect rect;
        public Text Text;
        public RectTransform ContentRect;
        public float BlankWidth;
        public float Second;
        /// <summary>
        /// Static, so it is shared by every instance of this view.
        /// </summary>
        private static float speed;

        private bool show;

        private void OnEnable()
        {
            NetworkFactory.AddSubEventListener(SubEventCode.千里传音_显示消息,On千里传音_显示消息);
        }

        private void OnDisable()
        {
            NetworkFactory.RemoveSubEventListener(SubEventCode.千里传音_显示消息,On千里传音_显示消息);
        }

        private void On千里传音_显示消息(EventData response)
        {
            GameUtils.TryReadDic(response.Parameters, 1, out string name);
            GameUtils.TryReadDic(response.Parameters, 2, out string commnet);
            var content = name +":"+ commnet;

            Text.text = content;
            // Hiding and then showing restarts the view even when a message is already scrolling,
            // so a new message replaces the current one.
            View.Hide(true);
            View.Show(true);
            rect.horizontalNormalizedPosition = 0f;
            // This is the total scroll time in seconds. For example, a width of 1000 with
            // BlankWidth 200 and Second 2 gives (1000 - 400) / 200 * 2 + 2 = 8 seconds, so speed
            // is 0.125 per second and the position goes from 0 to 1 in about 8 seconds.
            float v = (ContentRect.rect.width - BlankWidth * 2) / BlankWidth * Second + Second;
            speed = 1 / v;
            show = true;
        }

        private string _playerName;
        private string _content;

        public string PlayerName
        {
            get => _playerName;
            set { SetProperty(ref _playerName, value); }
        }

        public string Content
        {
            get => _content;
            set { SetProperty(ref _content, value); }
        }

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

        private void ScrollValue()
        {
            // The check comes before the step, so scrolling stops on the frame after the position
            // first passes 1.
            if (rect.horizontalNormalizedPosition > 1)
            {
                show = false;
                View.Hide(true);
            }
            rect.horizontalNormalizedPosition += speed * Time.deltaTime;
        }

        private void Update()
        {
            if (!show)
            {
                return;
            }
            ScrollValue();
        }
    }
}
