// Stand-in for Unity's UnityEngine.Physics2D (engine stand-in): there is no physics world, so casts hit nothing.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }

        public Vector2 point { get; set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default(RaycastHit2D);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => new RaycastHit2D[0];
    }
}
