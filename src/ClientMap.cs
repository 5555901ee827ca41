/*
 * Sizes and places a map sprite on wake: it stores the sprite's size in whole units and moves the
 * object to half that size, which with a centred pivot puts the sprite's lower-left corner at the
 * world origin.
 */
using Components.Player.Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClientMap : MonoBehaviour, IPointerClickHandler
{
    [Header("地图名")]
    public string MapName;
    [Header("地图大小")]
    public Vector2 Size;
    [Header("大地图")]
    public SpriteRenderer SpriteRenderer;

    protected void Awake()
    {
        Init();
    }

    public void Init()
    {
        // Floor then cast truncates, e.g. a 12.7 by 8.2 sprite gives Size (12, 8).
        Size.x = (int)System.Math.Floor(SpriteRenderer.size.x);
        Size.y = (int)System.Math.Floor(SpriteRenderer.size.y);
        var point = new Vector3()
        {
            x = SpriteRenderer.size.x / 2,
            y = SpriteRenderer.size.y / 2,
            z = transform.position.z
        };
        // Only x and y move; the current z is kept.
        transform.position = point;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
}
