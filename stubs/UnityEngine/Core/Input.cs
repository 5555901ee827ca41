// Stand-in for Unity's UnityEngine.Input (engine stand-in): no device; the pointer rests where it was last put (the screen's corner at first).
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        // There is no keyboard, so no key is ever held.
        public static bool GetKey(KeyCode key)
        {
            return false;
        }
    }
}
