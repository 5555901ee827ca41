namespace Hope.Common.Model
{
    /// <summary>
    /// A member's role in a faction, as the server sends it. No role is named in the client; it is
    /// only shown.
    /// </summary>
    public enum FactionRoleType : byte
    {
    }
}
