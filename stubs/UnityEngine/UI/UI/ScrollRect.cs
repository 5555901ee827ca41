// Stand-in for Unity's UnityEngine.UI.ScrollRect (engine stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the scroll position; nothing scrolls.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// 0 is the bottom, 1 the top.
        /// </summary>
        public float verticalNormalizedPosition { get; set; }
    }
}
