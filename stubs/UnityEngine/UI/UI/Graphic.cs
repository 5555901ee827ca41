// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (engine stand-in).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element with a colour; nothing is drawn.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        private UnityAction _dirtyVertices;

        public void RegisterDirtyVerticesCallback(UnityAction action)
        {
            _dirtyVertices += action;
        }

        // Nothing is redrawn; the registered callbacks run.
        public virtual void SetVerticesDirty()
        {
            _dirtyVertices?.Invoke();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
