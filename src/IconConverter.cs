using Peppermint.DataBinding;

/// <summary>
/// Holds the preloaded avatar sprite set.
/// </summary>
public static class IconConverter
{
    public static SpriteSet SpriteSet;

    public static void SetSpriteSet(SpriteSet spriteSet)
    {
        SpriteSet = spriteSet;
    }
}
