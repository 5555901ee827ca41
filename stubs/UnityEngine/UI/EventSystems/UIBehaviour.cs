// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (engine stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
