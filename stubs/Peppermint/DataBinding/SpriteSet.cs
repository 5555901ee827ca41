// Stand-in for Peppermint DataBinding's SpriteSet asset (data-binding stand-in).
using System.Collections.Generic;
using UnityEngine;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// An asset holding a list of sprites looked up by name.
    /// </summary>
    public class SpriteSet : ScriptableObject
    {
        public List<Sprite> spriteList = new List<Sprite>();

        /// <summary>
        /// The first sprite with that name, or null.
        /// </summary>
        public Sprite GetSprite(string spriteName)
        {
            if (spriteList == null)
            {
                return null;
            }

            foreach (var sprite in spriteList)
            {
                if (sprite != null && sprite.name == spriteName)
                {
                    return sprite;
                }
            }

            return null;
        }
    }
}
