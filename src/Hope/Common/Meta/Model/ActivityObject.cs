namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// One activity (table ActivityObject): its name, description, icon, list order and reward text.
    /// </summary>
    public class ActivityObject
    {
        public byte Id { get; set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public string Icon { get; set; }

        public int Order { get; set; }

        public string RewardString { get; set; }
    }
}
