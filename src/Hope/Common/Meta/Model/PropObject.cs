namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A kind of prop (table PropObject); a PropEntity names its row by type id.
    /// </summary>
    public class PropObject
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }

        /// <summary>
        /// Name of the item's icon sprite.
        /// </summary>
        public string Icon { get; set; }
    }
}
