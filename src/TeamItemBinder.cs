using UnityEngine;

/// <summary>
/// Team member object on the map.
/// </summary>
public class TeamItemBinder : MonoBehaviour
{
}
