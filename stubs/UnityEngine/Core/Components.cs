// Stand-in for Unity's renderer, animator, audio, 2D collider, canvas and particle components (engine stand-in): plain holders of their values.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        // Without a renderer, the size is the sprite's size in world units.
        public Vector2 size
        {
            get { return sprite != null ? new Vector2(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit) : Vector2.zero; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Animator : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public bool mute { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider : Behaviour
    {
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }

        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Canvas : Behaviour
    {
    }

    // Emits nothing; Play is accepted.
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }
}
