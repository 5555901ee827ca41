// Stand-in for the A* Pathfinding Project's AstarPath and Pathfinding.AstarData (path-finding library stand-in).
using Pathfinding;
using UnityEngine;

/// <summary>
/// The scene's path-finding hub; the one last awoken is AstarPath.active.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();

    private void Awake()
    {
        active = this;
    }

    private void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }
}

namespace Pathfinding
{
    /// <summary>
    /// Holds the graph data loaded for the current map. Paths are straight lines in the stand-in,
    /// so the graph bytes are kept as loaded and not searched.
    /// </summary>
    public class AstarData
    {
        private byte[] graphBytes;

        public void DeserializeGraphs(byte[] bytes)
        {
            graphBytes = bytes;
        }
    }
}
