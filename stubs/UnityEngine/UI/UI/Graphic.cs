// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (engine stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element with a colour; nothing is drawn.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
