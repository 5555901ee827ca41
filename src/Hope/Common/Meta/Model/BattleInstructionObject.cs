namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A battle command a player can give (table BattleInstructionObject).
    /// </summary>
    public class BattleInstructionObject
    {
        public int Id { get; set; }
        public string SkillName { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Name of the effect prefab under 特效/.
        /// </summary>
        public string Effect { get; set; }

        /// <summary>
        /// True for a skill that hits a whole camp; its effect stands at the camp's centre.
        /// </summary>
        public bool IsAOE { get; set; }

        /// <summary>
        /// True for a skill that helps its own camp.
        /// </summary>
        public bool IsGain { get; set; }
    }
}
