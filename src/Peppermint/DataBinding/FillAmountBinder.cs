/*
 * Binds the path set in the inspector to the fillAmount of the Image on the same object, so the
 * bound value decides how much of the image is drawn; the binding is added in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Peppermint.DataBinding
{
    [Binder]
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/FillAmount Binder")]
    public class FillAmountBinder : MonoBehaviour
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
            var g = GetComponent<Image>();
            // RequireComponent normally provides the Image; if it is absent, an error is logged
            // and no binding is created.
            if (g == null)
            {
                Debug.LogError("Require Image Component", gameObject);
                return;
            }

            binding = new Binding(path, g, "fillAmount");

            BindingUtility.AddBinding(binding, transform, out dataContext);
        }
    }
}
