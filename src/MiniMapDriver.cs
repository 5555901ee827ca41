/*
 * Converts a click on the minimap rectangle into map coordinates and raises OnClickMiniMap with
 * them.
 */
using System;
using Assets.Other.Components.Map.Scripts;
using Hope.Common.Model;
using UnityEngine;
using UnityEngine.EventSystems;

public class MiniMapDriver : MonoBehaviour, IPointerClickHandler
{
    private Camera uiCamera;
    private RectTransform MiniMapRect;

    public static event Action<Vector> OnClickMiniMap;

    void Awake()
    {
        uiCamera = Camera.main;
        MiniMapRect = GetComponent<RectTransform>();
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        var mapWidth = MapManager.Meta.Size.X;
        var mapHeight = MapManager.Meta.Size.Y;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(MiniMapRect, Input.mousePosition, null, out var pos);
        // Adding half the size moves the origin from a centred pivot to the bottom-left corner.
        // For example, on a 200×100 rect over a 1000×500 map, local (50, 0) becomes (150, 50) and
        // maps to (750, 250).
        pos = pos + new Vector2(MiniMapRect.rect.width / 2, MiniMapRect.rect.height / 2);
        var actionPos = new Vector(pos.x / MiniMapRect.rect.width * mapWidth,
            pos.y / MiniMapRect.rect.height * mapHeight);
        
        OnClickMiniMap?.Invoke(actionPos);
    }
}
