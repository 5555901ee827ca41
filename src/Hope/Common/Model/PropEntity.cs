namespace Hope.Common.Model
{
    /// <summary>
    /// A prop the player owns. Sent as custom type Property.
    /// </summary>
    public class PropEntity
    {
    }
}
