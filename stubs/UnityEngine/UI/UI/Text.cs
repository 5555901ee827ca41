// Stand-in for Unity's UnityEngine.UI.Text (engine stand-in).
namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the label's string; nothing is drawn.
    /// </summary>
    public class Text : MaskableGraphic
    {
        private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set
            {
                if (_text == (value ?? "")) return;
                _text = value ?? "";
                SetVerticesDirty();
            }
        }
    }
}
