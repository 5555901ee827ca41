using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Hope.Common.Meta
{
    /// <summary>
    /// Loads config tables. A table is a JSON array of rows; its name is the row class name
    /// (CharacterObject), with or without an extension (CharacterObject.json). The row class is any
    /// class of that name in a Hope.Common.Meta namespace.
    /// </summary>
    public static class MetaFactory
    {
        public static MetaConfig config = new MetaConfig();

        private static readonly Dictionary<string, Type> rowTypes = FindRowTypes();

        private static readonly MethodInfo loadRowsMethod =
            typeof(MetaFactory).GetMethod(nameof(LoadRows), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Reads the whole stream from its start and replaces MetaTable&lt;row class&gt;.ItemList with
        /// its rows. An unknown name is reported to log and skipped; malformed JSON throws.
        /// </summary>
        public static void LoadStream(string name, Stream stream, Action<string> log)
        {
            var tableName = Path.GetFileNameWithoutExtension(name);
            if (!rowTypes.TryGetValue(tableName, out var rowType))
            {
                log?.Invoke(string.Format("no table class for {0}, skipped", name));
                return;
            }

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            string json;
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, true))
            {
                json = reader.ReadToEnd();
            }

            var count = (int)loadRowsMethod.MakeGenericMethod(rowType).Invoke(null, new object[] { json });
            log?.Invoke(string.Format("table {0} loaded, {1} rows", tableName, count));
        }

        private static int LoadRows<T>(string json)
        {
            var rows = JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
            MetaTable<T>.ItemList = rows;
            return rows.Count;
        }

        private static Dictionary<string, Type> FindRowTypes()
        {
            var table = new Dictionary<string, Type>();
            var types = typeof(MetaFactory).Assembly.GetTypes().Where(t =>
                t.IsClass && !t.IsAbstract && !t.IsGenericType && !t.IsNested && t.Namespace != null &&
                t.Namespace.StartsWith("Hope.Common.Meta", StringComparison.Ordinal));
            foreach (var type in types)
            {
                table[type.Name] = type;
            }

            return table;
        }
    }
}
