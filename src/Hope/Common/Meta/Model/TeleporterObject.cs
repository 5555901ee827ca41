using Hope.Common.Model;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A portal between two maps (table TeleporterObject), named by map names.
    /// </summary>
    public class TeleporterObject
    {
        public int Id { get; set; }

        /// <summary>
        /// Name of the map the portal stands on.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Name of the map it leads to.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Where it stands on From.
        /// </summary>
        public Vector TeleportPosition { get; set; }
    }
}
