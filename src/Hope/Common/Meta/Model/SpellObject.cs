namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A skill (table SpellObject).
    /// </summary>
    public class SpellObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Description of the skill at level 1.
        /// </summary>
        public string Level1 { get; set; }
        public string Level2 { get; set; }
        public string Level3 { get; set; }
    }
}
