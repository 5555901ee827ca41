using Bear.Logger;
using cue.proto;
using DG.Tweening;
using MoreMountains.Tools;
using UI.飘字;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Components.Mmo.Scripts
{
	/// <summary>
	/// A singleton that holds the main camera, UI camera and UI canvas for other scripts to use.
	/// </summary>
	public class MyGameManager : Singleton<MyGameManager>
	{
		public Camera mainCamera;
		public Camera uiCamera;
		public RectTransform uiCanvas;
	}
}
