// Stand-in for the A* Pathfinding Project's Pathfinding.Seeker (path-finding library stand-in).
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Takes path requests for its object; each completes at once (see Path) and goes to
    /// pathCallback, which the movement script on the object listens on, then to the request's own
    /// callback.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;

        public Path StartPath(Vector3 start, Vector3 end)
        {
            return StartPath(start, end, null);
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            ABPath p = new ABPath(start, end);
            pathCallback?.Invoke(p);
            callback?.Invoke(p);
            return p;
        }
    }

    /// <summary>
    /// Smooths the paths of its object's Seeker. A straight line from start to end is already
    /// smooth, so it leaves paths as they are.
    /// </summary>
    public class SimpleSmoothModifier : MonoBehaviour
    {
    }
}
