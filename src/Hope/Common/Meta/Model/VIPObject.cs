namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// An official rank (table VIPObject): its id is the VIP level and its name the title shown.
    /// </summary>
    public class VIPObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
