using System;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// A character of the signed-in account on one server, as the web API lists it at /players.
    /// </summary>
    public class GamePlayerObject
    {
        public int server_id;
        public string name;
        public int level;

        /// <summary>
        /// Id of the CharacterObject row.
        /// </summary>
        public int character_id;

        public DateTime updated_at;
    }
}
