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

        /// <summary>
        /// Horizontal and vertical position together; y is verticalNormalizedPosition.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return new Vector2(0f, verticalNormalizedPosition); }
            set { verticalNormalizedPosition = value.y; }
        }
    }
}
