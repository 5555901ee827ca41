namespace Hope.Common.Meta
{
    /// <summary>
    /// Settings of the table loader.
    /// </summary>
    public class MetaConfig
    {
        /// <summary>
        /// Password of the table archive, when the loader is given one; null otherwise.
        /// </summary>
        public string Password { get; set; }
    }
}
