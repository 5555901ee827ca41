namespace Hope.Common.Model
{
    /// <summary>
    /// A prop an action needs: how many it needs and how many the player has.
    /// Sent as custom type PropRequirementItem.
    /// </summary>
    public class PropRequirementItem
    {
        public short PropTypeId;
        public int RequirementAmount;
        public int RealAmount;
    }
}
