namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A kind of prop (table PropObject); a PropEntity names its row by type id.
    /// </summary>
    public class PropObject
    {
        public int Id { get; set; }
    }
}
