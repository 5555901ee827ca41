using Hope.Common.Code;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A model that draws a character (table ModelObject).
    /// </summary>
    public class ModelObject
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Address of the model prefab.
        /// </summary>
        public string ModelPrefab { get; set; }

        /// <summary>
        /// Name of the icon sprite.
        /// </summary>
        public string IconPrefab { get; set; }

        public string BodySprite { get; set; }

        /// <summary>
        /// Degrees added to the facing angle, for models drawn turned.
        /// </summary>
        public float RotationFix { get; set; }

        public GenderTypeCode Gender { get; set; }
    }
}
