// Stand-in for Unity's UnityEngine.Physics2D (engine stand-in): the 2D colliders are boxes; RaycastAll finds the boxes that hold its origin (the point query its callers make), Raycast hits nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }

        public Vector2 point { get; set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    // A box of size (world units, the object's scale not applied) centred at the object's position plus offset.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public Vector2 offset { get; set; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default(RaycastHit2D);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            var hits = new List<RaycastHit2D>();
            foreach (BoxCollider2D box in Object.FindObjectsOfType<BoxCollider2D>())
            {
                Vector2 centre = (Vector2)box.transform.position + box.offset;
                if (box.enabled && Mathf.Abs(origin.x - centre.x) <= box.size.x / 2 && Mathf.Abs(origin.y - centre.y) <= box.size.y / 2)
                {
                    hits.Add(new RaycastHit2D { collider = box, point = origin });
                }
            }
            return hits.ToArray();
        }
    }
}
