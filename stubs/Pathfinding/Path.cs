// Stand-in for the A* Pathfinding Project's Pathfinding.Path, ABPath and OnPathDelegate (path-finding library stand-in).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>
    /// A path request. The stand-in has no graph search: a request completes at once, and its
    /// vectorPath is the straight line from start to end.
    /// </summary>
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();

        // The path is already calculated when StartPath returns, so there is nothing to wait for.
        public void BlockUntilCalculated()
        {
        }
    }

    public class ABPath : Path
    {
        internal ABPath(Vector3 start, Vector3 end)
        {
            vectorPath.Add(start);
            // The maps' graphs are 2D: A* puts the path on the graph's plane, so it keeps the mover's depth.
            vectorPath.Add(new Vector3(end.x, end.y, start.z));
        }
    }
}
