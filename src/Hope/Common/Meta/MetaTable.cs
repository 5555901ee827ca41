using System.Collections.Generic;

namespace Hope.Common.Meta
{
    /// <summary>
    /// The rows of one config table, filled by MetaFactory.LoadStream. Empty until loaded.
    /// </summary>
    public static class MetaTable<T>
    {
        public static List<T> ItemList = new List<T>();
    }
}
