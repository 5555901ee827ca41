namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// One help-centre entry (table HelpItemObject): its category, title and text.
    /// </summary>
    public class HelpItemObject
    {
        public int Id { get; set; }

        public string Category { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }
    }
}
