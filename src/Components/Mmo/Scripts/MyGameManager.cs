/*
 * Singleton holding references to the main camera, the UI camera and the UI canvas.
 */
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Components.Mmo.Scripts
{
	public class MyGameManager : Singleton<MyGameManager>
	{
		public Camera mainCamera;
		public Camera uiCamera;
		public RectTransform uiCanvas;
	}
}
