/*
 * Binds the path set in the inspector to a write-only Interactable property that passes each value
 * to every Selectable in targets, so one data value enables or disables a group of controls
 * together.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Peppermint.DataBinding
{
    [Binder]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/Interactable Binder")]
    public class InteractableBinder : MonoBehaviour
    {
        public string path;
        public Selectable[] targets;

        private IBinding binding;
        private IDataContext dataContext;

        public bool Interactable
        {
            set
            {
                // Targets are assigned in the inspector; an empty array makes the bound value have
                // no effect.
                foreach (var target in targets)
                {
                    target.interactable = value;
                }
            }
        }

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
            // The binding targets this component rather than a control, so the setter above can
            // pass the value on to every target.
            binding = new Binding(path, this, "Interactable");

            BindingUtility.AddBinding(binding, transform, out dataContext);
        }
    }
}
