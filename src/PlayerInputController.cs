/*
 * Turns clicks into ground actions. A pointer click on this object raycasts at the mouse point,
 * collects every 2D collider hit there, and raises OnClickGroundAction with the world position and
 * those objects. A minimap click raises the same event with an empty list. Outside battle, a click
 * also moves MouseFocus to that point and replays its particle effects.
 */
using System;
using System.Collections.Generic;
using Components.Battle.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using Vector = Hope.Common.Model.Vector;

public class PlayerInputController : MonoBehaviour, IPointerClickHandler
{
    public GameObject MouseFocus;
    public static event Action<Vector3, List<GameObject>> OnClickGroundAction;

    private void OnEnable()
    {
        MiniMapDriver.OnClickMiniMap += OnClickMiniMap;
    }

    private void OnDisable()
    {
        MiniMapDriver.OnClickMiniMap -= OnClickMiniMap;
    }

    private void OnClickMiniMap(Vector p)
    {
        var objList = new List<GameObject>();
        // OnClickGroundAction needs a subscriber here, since Invoke on a null event throws.
        OnClickGroundAction.Invoke(VectorConverter.VectorToVector2(p), objList);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A zero direction makes RaycastAll a point query at the mouse's world position.
        RaycastHit2D[] array = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        var objList = new List<GameObject>();
        foreach (var hit in array)
        {
            objList.Add(hit.collider.gameObject);
        }

        var mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition= new Vector3(mousePosition.x,mousePosition.y,GameManager.MmoZOrder);
        OnClickGroundAction.Invoke(mousePosition, objList);


        if (!BattleManager.IsBattleActive)
        {
            MouseFocus.transform.position = mousePosition;
            foreach (var effect in MouseFocus.GetComponentsInChildren<ParticleSystem>())
            {
                effect.Play();
            }
        }
    }
}
