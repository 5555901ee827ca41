/*
 * Per-map settings: name, size, camera distance and 25–90 angle.
 */
using UnityEngine;

public class ClientMapInfo : MonoBehaviour
{
    public string MapName;

    public Vector2 MapSize;

    public float CameraDistance = 60;
    [Range(25, 90)]
    public float CameraAngle = 45;
}
