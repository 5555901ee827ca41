// Stand-in for Unity's UnityEngine.Input (engine stand-in): no device; the pointer rests at the screen's corner.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
    }
}
