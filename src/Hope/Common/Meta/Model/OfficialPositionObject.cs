namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A position at the king's court (table OfficialPositionObject).
    /// </summary>
    public class OfficialPositionObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public OfficialPositionType Type { get; set; }
    }
}
