// Stand-in for Unity's UnityEngine.UI.Image (engine stand-in).
namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the image's fill; nothing is drawn.
    /// </summary>
    public class Image : MaskableGraphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>
        /// The filled part, kept between 0 and 1.
        /// </summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
        }
    }
}
