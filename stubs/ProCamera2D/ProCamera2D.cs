// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2D, CameraTarget and ProCamera2DNumericBoundaries (2D camera library stand-in).
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class CameraTarget
    {
        public Transform TargetTransform;
    }

    /// <summary>
    /// Moves its object (the camera) in x and y, keeping z. After every frame's updates it centres
    /// on the average position of its targets at once (no smoothing), then a
    /// ProCamera2DNumericBoundaries on the same object keeps the centre inside the bounds it uses.
    /// </summary>
    public class ProCamera2D : MonoBehaviour
    {
        private readonly List<CameraTarget> targets = new List<CameraTarget>();

        public CameraTarget AddCameraTarget(Transform targetTransform)
        {
            CameraTarget target = new CameraTarget { TargetTransform = targetTransform };
            targets.Add(target);
            return target;
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            targets.Clear();
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            MoveTo(cameraPos);
        }

        // With centerOnTargets the camera jumps to its targets; the size and extensions have no
        // state in the stand-in to reset.
        public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true)
        {
            if (centerOnTargets)
            {
                FollowTargets();
            }
        }

        private void LateUpdate()
        {
            FollowTargets();
        }

        private void FollowTargets()
        {
            Vector2 sum = Vector2.zero;
            int count = 0;
            foreach (CameraTarget t in targets)
            {
                if (t.TargetTransform != null)
                {
                    Vector3 p = t.TargetTransform.position;
                    sum += new Vector2(p.x, p.y);
                    count++;
                }
            }
            if (count > 0)
            {
                MoveTo(sum / count);
            }
        }

        private void MoveTo(Vector2 p)
        {
            ProCamera2DNumericBoundaries bounds = GetComponent<ProCamera2DNumericBoundaries>();
            if (bounds != null)
            {
                p = bounds.Clamp(p);
            }
            Vector3 current = transform.position;
            transform.position = new Vector3(p.x, p.y, current.z);
        }
    }

    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        public bool UseTopBoundary;
        public float TopBoundary;
        public bool UseBottomBoundary;
        public float BottomBoundary;
        public bool UseLeftBoundary;
        public float LeftBoundary;
        public bool UseRightBoundary;
        public float RightBoundary;

        internal Vector2 Clamp(Vector2 p)
        {
            if (UseLeftBoundary && p.x < LeftBoundary)
            {
                p.x = LeftBoundary;
            }
            if (UseRightBoundary && p.x > RightBoundary)
            {
                p.x = RightBoundary;
            }
            if (UseBottomBoundary && p.y < BottomBoundary)
            {
                p.y = BottomBoundary;
            }
            if (UseTopBoundary && p.y > TopBoundary)
            {
                p.y = TopBoundary;
            }
            return p;
        }
    }
}
