/*
 * Keeps a UI element over a world object: each LateUpdate projects the target's position plus
 * Offset through the main camera and places the element at that point in its parent's local space.
 */
using System.Linq;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
	public class WorldTargetBinder : MonoBehaviour 
	{
		private RectTransform _uiRectTransform;
		public Vector3 Offset;
		private RectTransform _parent;
		public Transform TargetTransform;
		private Camera _mainCamera;

		private  void Awake()
		{
			_mainCamera = Camera.main;
			
		}

		private void Start()
		{
			_uiRectTransform = GetComponent<RectTransform>();
			_parent = transform.parent.GetComponent<RectTransform>();
		}

		/// <summary>
		/// The view that the list binder under views made for item, pinned to target at offset.
		/// </summary>
		public static WorldTargetBinder Pin(Transform views, object item, Transform target, Vector3 offset)
		{
			// Takes the first active child whose source is item by reference; First throws if no
			// view has it.
			var binder = views.GetComponentsInChildren<DataContext>().First(p => p.Source == item).GetComponent<WorldTargetBinder>();
			binder.TargetTransform = target;
			binder.Offset = offset;
			return binder;
		}

		Vector3 lastPosition = Vector3.zero;

		private void LateUpdate()
		{
			lastPosition = TargetTransform.position;

			var pos = _mainCamera.WorldToScreenPoint(TargetTransform.position + Offset);
			// A null camera converts the screen point as for an overlay canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, pos, null, out var pos2);
			_uiRectTransform.anchoredPosition = pos2;
		}
	}
}
