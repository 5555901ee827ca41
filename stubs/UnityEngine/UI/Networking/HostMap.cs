// Stand-in for the address resolution of Unity's UnityWebRequest (engine stand-in): the catalog's host map.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The "hosts" object of src/Content/catalog.json: a request to a listed host goes to the mapped
    /// base (scheme, host and port replaced; path and query kept).
    /// </summary>
    internal static class HostMap
    {
        private static Dictionary<string, string> _hosts;
        private static string _hostsRoot;

        public static Uri Resolve(Uri uri)
        {
            if (!Hosts.TryGetValue(uri.Host, out var mappedBase))
            {
                return uri;
            }
            return new Uri(mappedBase.TrimEnd('/') + uri.PathAndQuery);
        }

        private static Dictionary<string, string> Hosts
        {
            get
            {
                // Read again when the frame driver is pointed at another content folder.
                var root = FrameDriver.ContentRoot;
                if (_hosts == null || _hostsRoot != root)
                {
                    _hosts = Load(root);
                    _hostsRoot = root;
                }
                return _hosts;
            }
        }

        private static Dictionary<string, string> Load(string root)
        {
            var hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var path = string.IsNullOrEmpty(root) ? null : Path.Combine(root, "catalog.json");
            if (path == null || !File.Exists(path))
            {
                return hosts;
            }
            var catalog = JObject.Parse(File.ReadAllText(path));
            if (catalog["hosts"] is JObject map)
            {
                foreach (var pair in map)
                {
                    hosts[pair.Key] = (string)pair.Value;
                }
            }
            return hosts;
        }
    }
}
