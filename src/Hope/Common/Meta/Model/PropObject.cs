using System.Collections.Generic;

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

        public string DisplayName { get; set; }
        public string Category1 { get; set; }
        public string Category2 { get; set; }

        /// <summary>
        /// Whether the prop may be traded on the market.
        /// </summary>
        public bool MarketSupport { get; set; }

        /// <summary>
        /// What the prop is used as: 神兵, 仙器, 普通装备 or another kind.
        /// </summary>
        public string FunctionTypeName { get; set; }

        /// <summary>
        /// How many fit in one bag slot.
        /// </summary>
        public int Stack { get; set; }

        public List<PropMenuCode> ActionCodes { get; set; } = new List<PropMenuCode>();
        public List<PropFromItem> FromItems { get; set; } = new List<PropFromItem>();
    }
}
