namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A battle command a player can give (table BattleInstructionObject).
    /// </summary>
    public class BattleInstructionObject
    {
        public int Id { get; set; }
        public string SkillName { get; set; }
    }
}
