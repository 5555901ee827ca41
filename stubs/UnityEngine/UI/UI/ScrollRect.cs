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
        /// 0 is the left, 1 the right.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }

        /// <summary>
        /// Horizontal and vertical position together.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }
}
