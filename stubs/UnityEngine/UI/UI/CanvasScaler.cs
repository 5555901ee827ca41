// Stand-in for Unity's UnityEngine.UI.CanvasScaler (engine stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Marks a canvas's scaling; there is no screen to scale to.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
    }
}
