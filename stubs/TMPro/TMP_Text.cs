// Stand-in for TextMesh Pro's TMPro.TMP_Text (text package stand-in): holds the text; a change dirties the vertices.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private string _text = "";

        public string text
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
