/*
 * Binds the path set in the inspector to the color of a UI Graphic on the same object; the binding
 * is added in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Peppermint.DataBinding
{
    [Binder]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/Color Binder")]
    public class ColorBinder : MonoBehaviour
    {
        public string path;
        private IBinding binding;
        private IDataContext dataContext;

        // Use this for initialization
        private void Start()
        {
            CreateBinding();
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(binding, dataContext);
        }

        private void CreateBinding()
        {
            var g = GetComponent<Graphic>();
            // No RequireComponent guards this, so a missing Graphic is caught here: an error is
            // logged and no binding is created.
            if (g == null)
            {
                Debug.LogError("Require UI.Graphic Component", gameObject);
                return;
            }

            binding = new Binding(path, g, "color");

            BindingUtility.AddBinding(binding, transform, out dataContext);
        }
    }
}
