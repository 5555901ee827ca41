using System.Collections.Generic;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A divine weapon (神兵) of one level (table SBObject), worn on an equipment part; its prop is PropTypeId.
    /// </summary>
    public class SBObject
    {
        public short PropTypeId { get; set; }
        public byte Level { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        public string Style { get; set; }
        public List<GainRange> GainRanges { get; set; } = new List<GainRange>();
    }
}
