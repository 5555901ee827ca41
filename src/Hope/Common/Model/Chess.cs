namespace Hope.Common.Model
{
    /// <summary>
    /// A chess piece of the strategy layer. Sent as custom type Chess.
    /// </summary>
    public class Chess
    {
    }
}
