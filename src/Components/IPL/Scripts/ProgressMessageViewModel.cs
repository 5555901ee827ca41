/*
 * Shows and hides a progress message in the HomeScene view. Awake stores the instance, clears the
 * message and registers it for binding. The static Show and Hide then set the text and toggle the
 * view through that instance. Both dereference Instance without a check, so they need Awake to
 * have run first.
 */
using Doozy.Engine.UI;
using Peppermint.DataBinding;

namespace Components.IPL.Scripts
{
    public class ProgressMessageViewModel : BindableMonoBehaviour
    {
        public static ProgressMessageViewModel Instance;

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
            BindingHelper.AddSource("ProgressMessageViewModel", this);
        }

        public static void Show(string message)
        {
            Instance.Message = message;
            // The text is set before the view is shown, so it appears with the new message already
            // in place.
            UIView.ShowView("HomeScene", "progress message");
        }

        public static void Hide()
        {
            Instance.Message = "";
            UIView.HideView("HomeScene", "progress message");
        }
    }
}
