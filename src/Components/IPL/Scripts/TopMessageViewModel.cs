/*
 * Shows short notices in the "top message" view of GamePanel. Awake stores the instance, clears
 * the text and registers the binding source. The static Show and Hide use that instance to set the
 * text and toggle the view. Before any instance has awoken, both calls do nothing.
 */
using Doozy.Engine.UI;
using Peppermint.DataBinding;
using UnityEngine;

namespace Components.IPL.Scripts
{
    public class TopMessageViewModel : BindableMonoBehaviour
    {
        public static TopMessageViewModel Instance;

        private string _message;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private void Awake()
        {
            Instance = this;
            Message = "";
            BindingHelper.AddSource("TopMessageViewModel", this);
        }

        public static void Show(string message)
        {
            // Without an instance the message is dropped silently rather than throwing.
            if (Instance == null)
            {
                return;
            }
            Instance.Message = message;
            UIView.ShowView("GamePanel", "top message");
        }

        public static void Hide()
        {
            if (Instance == null)
            {
                return;
            }
            Instance.Message = "";
            UIView.HideView("GamePanel", "top message");
        }
    }
}
