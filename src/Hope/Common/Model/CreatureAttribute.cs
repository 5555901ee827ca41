namespace Hope.Common.Model
{
    /// <summary>
    /// Attributes of a creature (hero or companion). Sent as custom type CreatureAttribute.
    /// </summary>
    public class CreatureAttribute
    {
    }
}
