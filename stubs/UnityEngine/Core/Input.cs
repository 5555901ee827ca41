// Stand-in for Unity's UnityEngine.Input (engine stand-in): no device; the pointer rests where it was last put (the screen's corner at first).
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }
}
