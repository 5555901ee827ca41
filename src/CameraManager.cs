/*
 * Caches scene cameras in static fields at Awake: MainCamera and BattleCamera both get
 * Camera.main, and UiCamera needs an object tagged UI Camera that carries a Camera component.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static Camera MainCamera;
    public static Camera BattleCamera;
    public static Camera UiCamera;

    private void Awake()
    {
        MainCamera = Camera.main;
        BattleCamera = Camera.main;
        UiCamera = GameObject.FindGameObjectWithTag("UI Camera").GetComponent<Camera>();
    }
}
