// Stand-in for Unity's UnityEngine.UI.Selectable, Button and InputField (engine stand-in).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>
    /// Holds the typed string; there is no keyboard.
    /// </summary>
    public class InputField : Selectable
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        // Without a keyboard the field never takes the focus.
        public bool isFocused
        {
            get { return false; }
        }
    }
}
