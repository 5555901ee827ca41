namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A kind of stat gain (table GainObject). Percentage gains (ShowType 百分比) hold the value
    /// scaled by 100.
    /// </summary>
    public class GainObject
    {
        public byte Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ShowType { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// The signed value as a panel shows it: 250 of a percentage gain as "+2.5%", 7 of another as "+7".
        /// </summary>
        public string ToPanelString(int v)
        {
            string text = ShowType == "百分比" ? v / 100f + "%" : v.ToString();
            return v >= 0 ? "+" + text : text;
        }
    }
}
