using UnityEngine;

/// <summary>
/// Animation controller that a 3D unit model carries.
/// </summary>
public class UnitAnimation3DController : MonoBehaviour
{
}
