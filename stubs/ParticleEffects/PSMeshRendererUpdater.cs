// Stand-in for the particle effect pack's PSMeshRendererUpdater component (effects stand-in).
using UnityEngine;

/// <summary>
/// Fits a particle effect to a mesh. The stand-in renders nothing: it only records the mesh object.
/// </summary>
public class PSMeshRendererUpdater : MonoBehaviour
{
    // The object whose mesh the effect was last fitted to.
    public GameObject MeshObject;

    public void UpdateMeshEffect(GameObject meshObject)
    {
        MeshObject = meshObject;
    }
}
