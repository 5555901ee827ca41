using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DuloGames.UI
{
	[AddComponentMenu("UI/Raycast Filters/Rectangular Raycast Filter")]
	[RequireComponent(typeof(RectTransform))]
	public class UIRectangularRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
	{
		[SerializeField]
		private Vector2 m_Offset = Vector2.zero;
		
		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		/// <value>The offset.</value>
		public Vector2 offset { get { return this.m_Offset; } set { this.m_Offset = value; } }


		[SerializeField]
		private RectOffset m_Borders = new RectOffset();
		
		/// <summary>
		/// Gets or sets the borders.
		/// </summary>
		/// <value>The borders.</value>
		public RectOffset borders { get { return this.m_Borders; } set { this.m_Borders = value; } }


		/// <summary>
		/// The range only limits the inspector; the scaleX setter does not clamp.
		/// </summary>
		[Range(0f, 1f)]
		[SerializeField]
		private float m_ScaleX = 1f;
		
		/// <summary>
		/// Gets or sets the width scale.
		/// </summary>
		/// <value>The width scale.</value>
		public float scaleX { get { return this.m_ScaleX; } set { this.m_ScaleX = value; } }


		[Range(0f, 1f)]
		[SerializeField]
		private float m_ScaleY = 1f;
		
		/// <summary>
		/// Gets or sets the height scale.
		/// </summary>
		/// <value>The height scale.</value>
		public float scaleY { get { return this.m_ScaleY; } set { this.m_ScaleY = value; } }

		/// <summary>
		/// Gets the scaled rectangle.
		/// </summary>
		/// <value>The scaled rectangle.</value>
		public Rect scaledRect
		{
			get
			{
				RectTransform rectTransform = (RectTransform)this.transform;

				// The scaled size is centred in the rect, then borders are cut and the offset
				// added. For example, x -100, width 200, scaleX 0.5 gives width 100 at x -50; left
				// and right borders of 10 give x -40, width 80.
				return new Rect(
					this.offset.x + this.borders.left + (rectTransform.rect.x + (rectTransform.rect.width - (rectTransform.rect.width * this.m_ScaleX)) / 2),
					this.offset.y + this.borders.bottom + (rectTransform.rect.y + (rectTransform.rect.height - (rectTransform.rect.height * this.m_ScaleY)) / 2),
					(rectTransform.rect.width * this.m_ScaleX) - this.borders.left - this.borders.right,
					(rectTransform.rect.height * this.m_ScaleY) - this.borders.top - this.borders.bottom);
			}
		}

		/// <summary>
		/// Determines if the location as rectangle.
		/// </summary>
		/// <returns><c>true</c>, if raycast location is valid was ised, <c>false</c> otherwise.</returns>
		/// <param name="screenPoint">Screen point.</param>
		/// <param name="eventCamera">Event camera.</param>
		public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
		{
			// A disabled filter accepts every point, so the graphic receives raycasts as usual.
			if (!this.enabled)
				return true;

			Vector2 localPosition;
			// The point is converted to pivot-relative local space, the same space rect.x and
			// rect.y use.
			RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)this.transform, screenPoint, eventCamera, out localPosition);

			return this.scaledRect.Contains(localPosition);
		}
	}
}
