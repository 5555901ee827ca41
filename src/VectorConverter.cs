using Hope.Common.Model;
using UnityEngine;

/// <summary>
/// Converts between the protocol's map vector and the scene position; the map lies in the X/Y
/// plane, so Z is always 0.
/// </summary>
public static class VectorConverter
{
    public static Vector3 VectorToVector2(this Vector vector)
    {
        return new Vector3(vector.X, vector.Y, 0);
    }

    public static Vector Vector2ToVector(this Vector3 position)
    {
        return new Vector(position.x, position.y);
    }
}
