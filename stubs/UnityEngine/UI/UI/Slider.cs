// Stand-in for Unity's UnityEngine.UI.Slider (engine stand-in).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds a value between minValue and maxValue; a value that changes raises onValueChanged
    /// with it, as dragging the handle does.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;

        public float minValue { get; set; }

        public float maxValue { get; set; } = 1;

        public float value
        {
            get { return _value; }
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == _value)
                {
                    return;
                }
                _value = clamped;
                onValueChanged.Invoke(_value);
            }
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
    }
}
