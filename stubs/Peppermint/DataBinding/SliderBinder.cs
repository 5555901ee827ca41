// Stand-in for Peppermint DataBinding's slider binder (data-binding stand-in).
using UnityEngine;
using UnityEngine.UI;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Binds the sources at minValuePath, maxValuePath and path to this Slider's minValue, maxValue
    /// and value, in that order.
    /// </summary>
    public class SliderBinder : MonoBehaviour
    {
        public string path;
        public string minValuePath;
        public string maxValuePath;
        private IBinding[] bindings;
        private IDataContext dataContext;

        private void Start()
        {
            var slider = GetComponent<Slider>();
            bindings = new IBinding[] { new Binding(minValuePath, slider, "minValue"), new Binding(maxValuePath, slider, "maxValue"), new Binding(path, slider, "value") };
            BindingUtility.AddBinding(bindings, transform, out dataContext);
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(bindings, dataContext);
        }
    }
}
