/*
 * Holds distance and angle settings for a character camera. It computes vertical boundary values
 * from a height, an angle in degrees and the camera's orthographic size.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System;
using UnityEngine;

public class CharacterCamera : MonoBehaviour
{
    public static CharacterCamera Instance;


    ProCamera2DNumericBoundaries Boundaries;

    Camera _Camera;

    public float yOffset = 10;

    public float Distance;

    [UnityEngine.Range(25, 90)]
    public float Angle;

    private float tmpDistance;
    private float tmpAngle;


    void Awake()
    {
        Instance = this;

        Boundaries = this.GetComponent<ProCamera2DNumericBoundaries>();


        _Camera = GetComponent<Camera>();
    }



    /// <summary>
    /// Arguments of zero or less keep the current value, so SetCameraValue(0, 40) changes only
    /// Angle. The log shows the values from before the change, and Angle is not clamped to the
    /// 25-90 inspector range.
    /// </summary>
    public void SetCameraValue(float distance = 0, float angle = 0)
    {
        Debug.LogFormat("...SetCameraValue {0},{1},{2}", Distance, Angle, _Camera.orthographicSize);
        if (distance > 0)
        {
            this.Distance = distance;
        }
        if (angle > 0)
        {
            this.Angle = angle;
        }
    }

    /// <summary>
    /// Example with height 10, angle 45 and orthographic size 5: height / tan = 10, size / sin ≈
    /// 7.071, result -(10 - 7.071 + 5) ≈ -7.929. At 90 degrees the first term is near 0, so the
    /// result is near 0.
    /// </summary>
    private float GetBottomBoundary(float height, float angle)
    {
        double _bottomHeight = height / Math.Tan(angle * Math.PI / 180);
        double _cameraLength = _Camera.orthographicSize / Math.Sin(angle * Math.PI / 180);

        var bottom = -(float)(_bottomHeight - _cameraLength + _Camera.orthographicSize);

        Debug.LogFormat("GetBottomBoundary a={0},b={1},c={2}", _bottomHeight, _cameraLength, bottom);
        return bottom;
    }
    /// <summary>
    /// Uses the same terms but adds the length: 10 + 7.071 - 5 ≈ 12.071 for the example above, and
    /// the result is depth minus that, e.g. depth 20 gives ≈ 7.929.
    /// </summary>
    private float GetTopBoundary(float height, float angle, float depth)
    {
        double _topHeight = height / Math.Tan(angle * Math.PI / 180);
        double _cameraLength = _Camera.orthographicSize / Math.Sin(angle * Math.PI / 180);

        float top = (float)(_topHeight + _cameraLength - _Camera.orthographicSize);
        return depth - top;
    }
}
